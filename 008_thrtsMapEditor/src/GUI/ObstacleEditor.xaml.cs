/*
 * Fills a list box with the unselectable obstacle parameters from the Core singleton when the
 * add-unselectable tab is selected or focused, and forwards delete clicks to Core.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using thrtsMapEditor.CM;

namespace thrtsMapEditor.GUI
{
  /// <summary>
  /// ObstacleEditor.xaml の相互作用ロジック
  /// </summary>
  public partial class ObstacleEditor : UserControl
  {
    /// <summary>
    /// Once true, UpdateObstacleList returns without rebuilding the list.
    /// </summary>
    private bool updatedObstacles;


    public ObstacleEditor()
    {
      InitializeComponent();
    }

    public void UpdateObstacleList()
    {
      if (updatedObstacles)
      {
        return;
      }

      lb_usObstacles.Items.Clear();
      // If Core is not initialized, the list stays empty and the flag stays false, so a later tab
      // selection retries.
      if (Core.Instance.IsInitialized)
      {
        updatedObstacles = true;
        foreach (UnselectableObstacleParameter param in Core.Instance.ObstacleManager.UnselectableObstacleParameters)
        {
          lb_usObstacles.Items.Add(param);
        }
      }
    }

    private void tab_add_GotFocus(object sender, RoutedEventArgs e)
    {
      // GotFocus bubbles up from child elements, so only the tab item's own event counts.
      if (!e.Source.Equals(tab_addUnselectable))
      {
        return;
      }

      if (tab_control.SelectedValue == tab_addUnselectable)
      {
        UpdateObstacleList();
      }
    }

    private void tab_control_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // SelectionChanged also bubbles from nested selectors such as the list box, so it is ignored
      // here.
      if (!e.Source.Equals(tab_control))
      {
        return;
      }

      if (tab_control.SelectedValue == tab_addUnselectable)
      {
        UpdateObstacleList();
      }
    }

    private void btn_delete_Click(object sender, RoutedEventArgs e)
    {
      Core.Instance.Obstacle.DeleteSelectedObstacles();
    }

  }
}
