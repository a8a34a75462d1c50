/*
 * Base for UI panels owned by a UIScene, drawing multi-line text with that scene's font. The
 * string overload splits its text into lines and wraps each in ColorText and ColorTextLine, then
 * passes the result to the line-based overload, which does the drawing through the Actor2D base.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using umw;
using Color = umw.Color;

namespace thrts.Game
{
    using Vector2D = umw.Vector2D;
    using CenterPosition = umw.CenterPosition;
    /// <summary>
    /// UIを扱うクラスのベース
    /// </summary>
    internal class UIPanelBase : Actor2D
    {
        public Size Size { get; set; }

        /// <summary>
        /// The owning scene; both DrawText overloads read its UIFont for size, measuring and
        /// rendering.
        /// </summary>
        protected UIScene Parent { get; private set; }

        public UIPanelBase(UIScene parent)
        {
            this.Parent = parent;
        }

        /// <summary>
        /// Returns an empty sequence here; derived panels can override it to yield their own items.
        /// </summary>
        public virtual IEnumerable<object> Load()
        {
            return Enumerable.Empty<object>();
        }

        /// <summary>
        /// テキストの描画
        /// </summary>
        public void DrawText(string text, Vector2D position, CenterPosition centerPosition = default(CenterPosition))
        {
            // RemoveEmptyEntries drops blank lines, so "a\n\nb" draws as two adjacent lines with
            // no gap.
            IEnumerable<string> textLines = text.Split(new char[] {'\n'}, System.StringSplitOptions.RemoveEmptyEntries);
            ReadOnlyCollection<ColorTextLine> t = new ReadOnlyCollection<ColorTextLine>(
                textLines.Select(a => new ColorText(a)).Select(a => new ColorTextLine(a)).ToList());
            this.DrawText(t, position, centerPosition);
        }

        /// <summary>
        /// テキストの描画
        /// </summary>
        public void DrawText(ReadOnlyCollection<ColorTextLine> colorText, Vector2D position, CenterPosition centerPosition = default(CenterPosition))
        {
            if (colorText.Count != 0)
            {
                for (int lineIndex = 0; lineIndex < colorText.Count; lineIndex++)
                {
                    float length = 0;
                    foreach (var text in colorText[lineIndex])
                    {
                        // Line n sits n font sizes below position, and each segment starts where
                        // the previous one's measured width ended; e.g. with FontSize 16 the
                        // second line is drawn 16 units lower.
                        base.DrawText(position + new Vector2D(length, this.Parent.UIFont.FontSize * lineIndex), Vector2D.Zero, centerPosition,
                            text.Text, this.Parent.UIFont.FontSize, new umw.Color(text.Color.R, text.Color.G, text.Color.B, text.Color.A),
                            this.Parent.UIFont, DrawingPriority);
                        length += this.Parent.UIFont.GetTextLength(text.Text);
                    }
                }
            }
        }
    }
}
