/*
 * Cursor state contract: per-tick update, off-area movement, and rectangle drawing.
 */
namespace thrts.Game
{
    interface ICursorState
    {
        void OutofValidArea(Point2D delta);
        void Update(CursorActor cursor);

        void DrawRectArea(CursorActor cursor, umw.RectI recti);
    }
}
