using umw;

namespace thrts.Scene
{
    abstract partial class VSSelect : Scene2D
    {
        private partial class SceneSelectingFactions : Scene
        {
            private Font font14;
            private Font font;
            private StaticSound clickSound;

            // The COM button's label state (VSSelect.SceneSelectingFactions.Update.cs): nothing in this version sets them,
            // so the button reads "  ---".
            private int comC;
            private int comBombC;
        }
    }
}
