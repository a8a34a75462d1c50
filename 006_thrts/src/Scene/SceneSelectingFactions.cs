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
        }
    }
}
