/*
 * Code-behind for the area editor panel. Its buttons add a rectangular area or remove the selected
 * one through Core.Instance.Area, and edits in the name box refresh the area list.
 */
using System.Windows;
using System.Windows.Controls;
using thrtsMapEditor.CM;

namespace thrtsMapEditor.GUI
{
  /// <summary>
  /// AreaEditor.xaml の相互作用ロジック
  /// </summary>
  public partial class AreaEditor : UserControl
  {
    // --------------------------------------------------

    public AreaEditor()
    {
      InitializeComponent();
    }

    // --------------------------------------------------

    private void btn_addRectangle_Click(object sender, RoutedEventArgs e)
    {
      Core.Instance.Area.AddRectangleArea();
    }

    private void btn_remove_Click(object sender, RoutedEventArgs e)
    {
      // A negative SelectedIndex means nothing is selected, so removal is skipped.
      if(this.lb_area.SelectedIndex >= 0)
      {
        var area = this.lb_area.SelectedItem as thrts.Area;

        Core.Instance.Area.RemoveArea(area);
      }
    }

    private void tb_areaName_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Refresh regenerates the list items so the shown names are read again.
      this.lb_area.Items.Refresh();
    }

    private void tb_areaName_LostFocus(object sender, RoutedEventArgs e)
    {
      this.lb_area.Items.Refresh();
    }
  }
}
