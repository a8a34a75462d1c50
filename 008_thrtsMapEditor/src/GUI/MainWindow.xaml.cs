/*
 * Hosts a WinForms panel inside the WPF window as the map drawing surface and connects it to a
 * Core object. The panel's mouse events are wrapped as Rx observables and handed to Core, and
 * Core.Update runs on every WPF render frame. On load the panel's native handle and size go to
 * Core.Initialize, and on close Core.FinalizeCore is called. Menu handlers open dialogs and pass
 * their results to Core.New, Load and Save, showing a message box on failure. The tab handler
 * turns the main and sub-tab selections into Core's tab enums, then calls Core.SetEvents.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Reactive.Linq;
using thrtsMapEditor.CM;
using System.IO;

namespace thrtsMapEditor.GUI
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The editor core that receives input, map file operations and per-frame updates; it is
        /// assigned in the constructor and used by every handler below.
        /// </summary>
        internal Core Core;
        /// <summary>
        /// WinForms panel placed in winFormsHost; its Handle is what Core.Initialize draws into,
        /// and its size is forwarded on every resize.
        /// </summary>
        System.Windows.Forms.Panel viewer;

        public MainWindow()
        {
            InitializeComponent();

            // 描画処理本体を登録
            CompositionTarget.Rendering += CompositionTarget_Rendering;

            // The SizeChanged handler forwards the panel's current integer size to Core.Resize.
            viewer = new System.Windows.Forms.Panel();
            viewer.SizeChanged += viewer_SizeChanged;
            winFormsHost.Child = viewer;

            // The first lambda adapts the Rx callback h, which takes only the event args, into a
            // MouseEventHandler that drops the sender. The other two attach and detach it on the
            // panel, so the panel handler exists only while something subscribes.
            var mouseDownEvent = Observable.FromEvent<System.Windows.Forms.MouseEventHandler, System.Windows.Forms.MouseEventArgs>(
            h => (s, e) => h(e),
            h => viewer.MouseDown += h,
            h => viewer.MouseDown -= h);

            var mouseUpEvent = Observable.FromEvent<System.Windows.Forms.MouseEventHandler, System.Windows.Forms.MouseEventArgs>(
            h => (s, e) => h(e),
            h => viewer.MouseUp += h,
            h => viewer.MouseUp -= h);

            var mouseMoveEvent = Observable.FromEvent<System.Windows.Forms.MouseEventHandler, System.Windows.Forms.MouseEventArgs>(
            h => (s, e) => h(e),
            h => viewer.MouseMove += h,
            h => viewer.MouseMove -= h);

            var mouseWheelEvent = Observable.FromEvent<System.Windows.Forms.MouseEventHandler, System.Windows.Forms.MouseEventArgs>(
            h => (s, e) => h(e),
            h => viewer.MouseWheel += h,
            h => viewer.MouseWheel -= h);

            // Core gets the observables rather than the raw events, so Core decides when to
            // subscribe.
            Core = new Core(mouseDownEvent, mouseMoveEvent, mouseUpEvent, mouseWheelEvent);

            // A WinForms control only receives MouseWheel while it has focus, so the panel takes
            // focus whenever the pointer hovers or moves over it.
            viewer.MouseHover += viewer_MouseHover;
            viewer.MouseMove += viewer_MouseMove;

        }

        void viewer_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            viewer.Focus();
        }

        void viewer_MouseHover(object sender, EventArgs e)
        {
            viewer.Focus();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize gets the panel's native window handle and its size. Only when it returns
            // true are the faction list, DataContext and Core.Instance set up, so after a failed
            // start XAML bindings have no core.
            if (Core.Initialize(viewer.Handle, (int)viewer.Width, (int)viewer.Height))
            {
                editor_faction.SetFactions(Core.SelectableFactions);

                // コアを以下からも参照できるようにしておく
                this.DataContext = Core;
                // Publishes the same Core object through Core.Instance and gives it a back
                // reference to this window, so other code can reach both without a reference to
                // MainWindow.
                Core.Instance = Core;
                Core.Instance.Window = this;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Core.FinalizeCore();
        }

        void viewer_SizeChanged(object sender, EventArgs e)
        {
            Core.Resize((int)viewer.Width, (int)viewer.Height);
        }

        void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // CompositionTarget.Rendering fires once per WPF frame, which gives Core a steady
            // update loop on the UI thread.
            Core.Update();
        }

        private void menu_new_Click(object sender, RoutedEventArgs e)
        {

            // ShowDialog blocks until NewWindow closes. Create is true only when its create button
            // was pressed, and only then are Size and Kind meaningful.
            var new_window = new NewWindow();
            new_window.ShowDialog();

            if (new_window.Create)
            {
                if (Core.New(new_window.Size, new_window.Kind))
                {

                }
                else
                {
                    MessageBox.Show("新規作成に失敗しました。");
                }
            }
        }

        private void menu_load_Click(object sender, RoutedEventArgs e)
        {
            // Limits the picker to .map files and opens it in the process's current working
            // directory. ShowDialog returns a nullable bool, hence the comparison with true.
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.FileName = "";
            dialog.DefaultExt = ".map";
            dialog.InitialDirectory = Directory.GetCurrentDirectory();
            dialog.Filter = "Map Files (.map)|*.map";
            var result = dialog.ShowDialog();

            if(result == true)
            {
                // The trailing backslash makes the startup path a directory URI, so
                // MakeRelativeUri gives a path inside it; for example, a startup folder C:\app and
                // the file C:\app\maps\a.map give "maps/a.map". Load itself receives the absolute
                // LocalPath.
                var path = new Uri(Program.GetStartupPath() + "\\");
                var uri = new Uri(dialog.FileName);
                var name = path.MakeRelativeUri(uri).ToString();

                string error;
                // Load reports success separately from the error text. A successful load can still
                // return a non-empty message, which is shown as a notice, while a false return
                // shows the generic failure message.
                if(Core.Load(uri.LocalPath, out error))
                {
                    if(error != string.Empty)
                    {
                        MessageBox.Show(error);
                    }
                }
                else
                {
                    MessageBox.Show("読込に失敗しました。");
                }
            }
        }

        private void menu_save_Click(object sender, RoutedEventArgs e)
        {

        }

        private void menu_save_as_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.FileName = "";
            dialog.DefaultExt = ".map";
            dialog.Filter = "Map Files (.map)|*.map";
            dialog.InitialDirectory = Directory.GetCurrentDirectory();
            var result = dialog.ShowDialog();

            if (result == true)
            {
                // Same relative-path computation as in loading; Save receives the absolute
                // LocalPath of the chosen file.
                var path = new Uri(Program.GetStartupPath() + "\\");
                var uri = new Uri(dialog.FileName);
                var name = path.MakeRelativeUri(uri);

                if (Core.Save(uri.LocalPath))
                {

                }
                else
                {
                    MessageBox.Show("保存に失敗しました。");
                }
            }
        }

        private void menu_exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes before Core is initialized are ignored. After that, both the main
            // tab and its editor's sub-tab are read afresh each time, so the result depends only
            // on the current selection.
            if (Core.IsInitialized)
            {
                // With no SelectedValuePath set, SelectedValue is the same object as SelectedItem,
                // so this matches the other branches.
                if (tab_control_main.SelectedValue == tab_terrain)
                {
                    Core.SelectedTab = Core.Tab.Terrain;

                    // If no sub-tab matches, Core.Terrain.SelectedTab keeps its previous value;
                    // the other editors' sub-tab checks behave the same way.
                    if(editor_terrain.tab_control.SelectedItem == editor_terrain.tab_layer)
                    {
                        Core.Terrain.SelectedTab = CM.TerrainEditor.Tab.Layer;
                    }
                    else if (editor_terrain.tab_control.SelectedItem == editor_terrain.tab_material)
                    {
                        Core.Terrain.SelectedTab = CM.TerrainEditor.Tab.Material;
                    }
                    else if (editor_terrain.tab_control.SelectedItem == editor_terrain.tab_shallowFog)
                    {
                        Core.Terrain.SelectedTab = CM.TerrainEditor.Tab.ShallowFog;
                    }
                }
                else if (tab_control_main.SelectedItem == tab_faction)
                {
                    // Faction and Environment have no sub-tabs, so only the main tab is recorded.
                    Core.SelectedTab = Core.Tab.Faction;
                }
                else if (tab_control_main.SelectedItem == tab_unit)
                {
                    Core.SelectedTab = Core.Tab.Unit;

                    if (editor_unit.tab_control.SelectedItem == editor_unit.tab_add)
                    {
                        Core.Unit.SelectedTab = CM.UnitEditor.Tab.Add;
                    }
                    else if (editor_unit.tab_control.SelectedItem == editor_unit.tab_edit)
                    {
                        Core.Unit.SelectedTab = CM.UnitEditor.Tab.Edit;
                    }
                }
                else if (tab_control_main.SelectedItem == tab_building)
                {
                    Core.SelectedTab = Core.Tab.Building;

                    if (editor_building.tab_control.SelectedItem == editor_building.tab_add)
                    {
                        Core.Building.SelectedTab = CM.BuildingEditor.Tab.Add;
                    }
                    else if (editor_building.tab_control.SelectedItem == editor_building.tab_edit)
                    {
                        Core.Building.SelectedTab = CM.BuildingEditor.Tab.Edit;
                    }
                }
                else if (tab_control_main.SelectedItem == tab_resource)
                {
                    Core.SelectedTab = Core.Tab.Resource;

                    if (editor_resource.tab_control.SelectedItem == editor_resource.tab_add)
                    {
                        Core.Resource.SelectedTab = CM.ResourceEditor.Tab.Add;
                    }
                    else if (editor_resource.tab_control.SelectedItem == editor_resource.tab_edit)
                    {
                        Core.Resource.SelectedTab = CM.ResourceEditor.Tab.Edit;
                    }
                }
                else if (tab_control_main.SelectedItem == tab_effect)
                {
                    Core.SelectedTab = Core.Tab.Effect;

                    if (editor_effect.tab_control.SelectedItem == editor_effect.tab_add)
                    {
                        Core.Effect.SelectedTab = CM.EffectEditor.Tab.Add;
                    }
                    else if (editor_effect.tab_control.SelectedItem == editor_effect.tab_edit)
                    {
                        Core.Effect.SelectedTab = CM.EffectEditor.Tab.Edit;
                    }
                }
                else if (tab_control_main.SelectedItem == tab_obstacle)
                {
                    Core.SelectedTab = Core.Tab.Obstacle;

                    if (editor_obstacle.tab_control.SelectedItem == editor_obstacle.tab_addUnselectable)
                    {
                        Core.Obstacle.SelectedTab = CM.ObstacleEditor.Tab.AddUnselectableObstacle;
                    }
                    else if (editor_obstacle.tab_control.SelectedItem == editor_obstacle.tab_edit)
                    {
                        Core.Obstacle.SelectedTab = CM.ObstacleEditor.Tab.Edit;
                    }
                }
                else if (tab_control_main.SelectedItem == tab_environment)
                {
                    Core.SelectedTab = Core.Tab.Environment;
                }
                else if (tab_control_main.SelectedItem == tab_area)
                {
                    Core.SelectedTab = Core.Tab.Area;

                    if (editor_area.tab_control.SelectedItem == editor_area.tab_keepout)
                    {
                        Core.Area.SelectedTab = CM.AreaEditor.Tab.Keepout;
                    }
                    else if (editor_area.tab_control.SelectedItem == editor_area.tab_ap)
                    {
                        Core.Area.SelectedTab = CM.AreaEditor.Tab.AllPurposeArea;
                    }
                }

                // Called even when no main tab matched, after both levels have been set, so Core
                // rebinds its input for the current mode.
                Core.SetEvents();
            }
        }

        private void menu_show_grid_Click(object sender, RoutedEventArgs e)
        {
            // The flag is toggled first and the menu header is then set from the new value, so the
            // ○ or × mark always shows the state now in effect.
            if(Core != null)
            {
                Core.ShowGrid = !Core.ShowGrid;

                if(Core.ShowGrid)
                {
                    menu_show_grid.Header = "グリッドの表示[○]";
                }
                else
                {
                    menu_show_grid.Header = "グリッドの表示[×]";
                }
            }
        }
    }
}
