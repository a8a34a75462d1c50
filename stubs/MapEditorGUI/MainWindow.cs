// Stand-in for the map editor's WPF main window (008 src/GUI, out of the build: WPF cannot be built here), not the window:
// only what CM calls on it. Core.Window stays null until a window sets it; the faction tab keeps the factions it is given.
namespace thrtsMapEditor.GUI
{
    public partial class MainWindow
    {
        internal FactionEditor editor_faction = new FactionEditor();
    }

    public partial class FactionEditor
    {
        internal thrtsMapEditor.CM.FactionParameter[] Factions { get; private set; }

        internal void SetFactions(thrtsMapEditor.CM.FactionParameter[] factions)
        {
            this.Factions = factions;
        }
    }
}
