/*
 * Shows a tooltip-like popup of colored text lines near the right edge of the screen. The text is
 * cleared on every update, so a message stays visible only while ChangeText keeps supplying it.
 * The popup's timer restarts only when the joined text actually changes. OnDraw paints a
 * translucent background sized to the line count and then each line from the bottom up.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using umw;

namespace thrts.Game
{
    using Vector2D = umw.Vector2D;
    using CenterPosition = umw.CenterPosition;
    using Color = umw.Color;
    using AlphaBlend = umw.AlphaBlend;
    using RectF = umw.RectF;
    class UIButtonMessageActor : Actor2D
    {
        PopupText popupTextStyle;

        public UIButtonMessageActor(umw.Font font) {
            // Y is 477 on a 720-high display, 390 on a 600-high one, otherwise half the height; x
            // leaves 400 pixels at the right, e.g. 880 at width 1280.
            popupTextStyle = new PopupText(new ColorTextLine[0], new Color(0, 0, 0, 0.8f),
               new Vector2D(umw.Core.DisplaySize.X - 400, umw.Core.DisplaySize.Y == 720 ? 477 : umw.Core.DisplaySize.Y == 600 ? 390 : umw.Core.DisplaySize.Y / 2),
                new RectF(0, 0, 400, font.FontSize), font, 0, 8, 5f);

            popupTextStyle.OnChangeTextBefore += newText => {
                // Joins each list's elements into one string to compare by text; resending
                // identical text keeps the timer running.
                if (newText.Aggregate(new StringBuilder(), (a, _) => a.Append(_)).ToString() != popupTextStyle.Text.Aggregate(new StringBuilder(), (a, _) => a.Append(_)).ToString()) {
                    popupTextStyle.ResetTimer();
                }
            };
        }

        public void ChangeText(IList<ColorTextLine> colorTexts) {
            popupTextStyle.ChangeText(colorTexts);
        }

        public override void OnUpdate() {
            base.OnUpdate();

            popupTextStyle.ChangeText(new ColorTextLine[0]);  //現在のボタンMEmoを削除。これやらないとmeme使いまわされる
            popupTextStyle.Update();
        }

        public override void OnDraw() {
            base.OnDraw();
            if (popupTextStyle.Text.Count != 0) {
                // Height is (BackGroundSize.Height + Margin) per line plus UpperMargin; width adds
                // four margins to BackGroundSize.Width.
                Scene.DrawRectangle(popupTextStyle.LowerLeftPosition, Vector2D.Zero, CenterPosition.LowerLeft, 0f,
                    new Vector2D(1f, 1f),
                    new RectF(popupTextStyle.BackGroundSize.X, popupTextStyle.BackGroundSize.Y,
                        popupTextStyle.BackGroundSize.Width + 2f * popupTextStyle.Margin * 2f, (popupTextStyle.BackGroundSize.Height + popupTextStyle.Margin) *
                        popupTextStyle.Text.Count + popupTextStyle.UpperMargin), 
                    null, popupTextStyle.BackgrondColor,
                    AlphaBlend.Opaque, DrawingPriority);

                // Row i is raised by (Height + Margin) * i + Margin, e.g. 8 then 30 for height 14
                // and margin 8, and shows lines from the last upward.
                for (int i = 0; i < popupTextStyle.Text.Count; i++) {
                    Vector2D position = popupTextStyle.LowerLeftPosition - new Vector2D(0f,
                        ((popupTextStyle.BackGroundSize.Height + popupTextStyle.Margin ) * i + popupTextStyle.Margin));

                    float xoffset = popupTextStyle.Margin;

                    foreach (var l in popupTextStyle.Text[popupTextStyle.Text.Count - 1 - i]) {
                        Scene.DrawText(position + new Vector2D(xoffset, 0f), Vector2D.Zero, CenterPosition.LowerLeft,
                            l.Text, popupTextStyle.Font.FontSize, new Color(l.Color.R, l.Color.G, l.Color.B, l.Color.A),
                            popupTextStyle.Font,DrawingPriority);

                        // Segments on one line are laid out left to right, each after the previous
                        // one's measured width.
                        xoffset += popupTextStyle.Font.GetTextLength(l.Text);
                    }
                }
            }
        }
    }
}
