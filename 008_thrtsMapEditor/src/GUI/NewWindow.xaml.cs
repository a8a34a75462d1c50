/*
 * Modal dialog that collects a size and a map kind for a new map. Loaded fills both combo boxes
 * and a matching kinds array. The create button records the selection in Create, Size and Kind
 * before closing, while cancel just closes and leaves Create false.
 */
using System.Windows;
using System.Windows.Controls;

namespace thrtsMapEditor.GUI
{
    /// <summary>
    /// NewWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class NewWindow : Window
    {
        /// <summary>
        /// Parallel to cb_kind's items: the combo box index picks the MapKind at the same position.
        /// </summary>
        private thrts.GameCommon.MapKind[] kinds;

        public NewWindow()
        {
            InitializeComponent();

            Create = false;
            Size = 0;
        }

        public bool Create { get; private set; }
        public int Size { get; private set; }
        public thrts.GameCommon.MapKind Kind { get; private set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Sixteen sizes, the multiples of 16 from 16 to 256; the first one is preselected.
            cb_size.Items.Add(16);
            cb_size.Items.Add(32);
            cb_size.Items.Add(48);
            cb_size.Items.Add(64);
            cb_size.Items.Add(80);
            cb_size.Items.Add(96);
            cb_size.Items.Add(112);
            cb_size.Items.Add(128);
            cb_size.Items.Add(144);
            cb_size.Items.Add(160);
            cb_size.Items.Add(176);
            cb_size.Items.Add(192);
            cb_size.Items.Add(208);
            cb_size.Items.Add(224);
            cb_size.Items.Add(240);
            cb_size.Items.Add(256);

            cb_size.SelectedIndex = 0;

            cb_kind.Items.Add("博麗神社");
            cb_kind.Items.Add("人里");
            cb_kind.Items.Add("魔法の森");
            cb_kind.Items.Add("天界");
            cb_kind.Items.Add("太陽の畑");
            cb_kind.Items.Add("旧都・仙界");
            cb_kind.Items.Add("竹林");
            cb_kind.Items.Add("妖怪の山");
            cb_kind.Items.Add("紅魔館");
            cb_kind.SelectedIndex = 0;

            // Order must match the names added to cb_kind above; for example, selecting the third
            // name (index 2) gives MapKind.Wood.
            kinds = new thrts.GameCommon.MapKind[9] {
                thrts.GameCommon.MapKind.Shrine,
                thrts.GameCommon.MapKind.Village,
                thrts.GameCommon.MapKind.Wood,
                thrts.GameCommon.MapKind.HeavenMountain,
                thrts.GameCommon.MapKind.Plains,
                thrts.GameCommon.MapKind.YamaCity,
                thrts.GameCommon.MapKind.BambooForest,
                thrts.GameCommon.MapKind.YoukaiMountain,
                thrts.GameCommon.MapKind.Mansion
            };
        }

        private void btn_create_Click(object sender, RoutedEventArgs e)
        {
            Create = true;
            // The items were added as boxed ints, so the cast unboxes them directly.
            Size = (int)cb_size.SelectedItem;
            Kind = kinds[cb_kind.SelectedIndex];

            this.Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Create keeps the false set in the constructor, so the caller ignores Size and Kind.
            this.Close();
        }
    }
}
