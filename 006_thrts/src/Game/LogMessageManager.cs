/*
 * Keeps an on-screen log of colored text lines and draws them as a stacked list over a translucent
 * black panel. Incoming text is split into lines, each wrapped in a LogMessageElement and appended
 * to a linked list. Each append also registers a mover with the Actor2D base, and that mover's
 * callback removes that exact node. OnDraw reads the list every frame, sizes the panel from the
 * line count and the widest line, then draws every colored segment of every line in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
namespace thrts.Game
{
    using Vector2D = umw.Vector2D;
    using CenterPosition = umw.CenterPosition;
    using Color = umw.Color;
    using AlphaBlend = umw.AlphaBlend;
    using RectF = umw.RectF;
    class LogMessageElement
    {
        public ColorTextLine Text { get; private set; }
        public LogMessageElement(string text, umw.Color textColor)
        {
            // Copies R, G, B and A channel by channel from umw.Color into thrts.Color, giving a
            // line with a single colored segment.
            Text = new ColorTextLine(new ColorText(text, new thrts.Color(textColor.R, textColor.G, textColor.B, textColor.A)));
        }
        public LogMessageElement( ColorTextLine colorTextLine)
        {
            
            Text = colorTextLine;
        }
    }
    class LogMessageManager : Actor2D
    {
        readonly int messageLifeFrame;
        readonly LinkedList<LogMessageElement> logmessageAndPositionQueue;
        readonly Font font;
        readonly int marginUpper;
        readonly int margin;
        readonly Vector2D headPosition;

        public LogMessageManager(Font font)
        {
            messageLifeFrame = 150;
            logmessageAndPositionQueue = new LinkedList<LogMessageElement>();
            this.font = font;
            marginUpper = 5;
            margin = 8;
            headPosition = new Vector2D(0.0f, 60.0f);
        }

        public void EnqueueMessage(string text, umw.Color color)
        {
            // Empty entries are dropped, so text holding "a", a blank line and "b" enqueues two
            // lines, and an empty string enqueues none; every line gets the same color.
            text.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries)
                .ForEach(line =>
                {
                    EnqueueMessageLine(new ColorTextLine(new ColorText(line, new thrts.Color(color.R, color.G, color.B, color.A))));
                    return;
                });
        }
        public void EnqueueMessage(ColorTextLine colorTextLine)
        {
            EnqueueMessageLine(colorTextLine);
            return;
        }

        private void EnqueueMessageLine(ColorTextLine colorTextLine)
        {
            // Holding the node itself lets the removal callback unlink this one entry in constant
            // time, even when several lines carry equal text.
            var node = new LinkedListNode<LogMessageElement>(new LogMessageElement(colorTextLine));
            logmessageAndPositionQueue.AddLast(node);
            // The mover gets an always-true condition, 0 and messageLifeFrame (150), and its
            // callback removes this node, so the list shrinks without any timer in this class.
            AddMover((_, __, ___) => true,
                0,
                this.messageLifeFrame,
                _ => logmessageAndPositionQueue.Remove(node)
            );
        }
        public override void OnDraw()
        {
            base.OnDraw();
            // Nothing is drawn, not even the panel, while the list is empty; the Max call below
            // would throw on an empty sequence.
            if (logmessageAndPositionQueue.Any())
            {
                // One FontSize row per line plus the top and bottom margins: 3 lines at size 16
                // give 3*16+5+8 = 61 pixels.
                int height = logmessageAndPositionQueue.Count * font.FontSize + marginUpper + margin;
                
                DrawRectangle(
                    headPosition,
                    new Vector2D(0.0f, 0.0f),
                    CenterPosition.UpperLeft,
                    0.0f,
                    new Vector2D(1.0f, 1.0f),
                    new RectF(0.0f, 0.0f, logmessageAndPositionQueue.Max(a => font.GetTextLength(a.Text.ToString())) + margin * 2, height),
                    null,
                    new umw.Color(0.0f, 0.0f, 0.0f, 0.8f),
                    AlphaBlend.Alpha,
                    DrawingPriority
                );

                var logmessagesWithPosition = logmessageAndPositionQueue.Select((v, i) => Tuple.Create(v,i));
                logmessagesWithPosition.ForEach(messageInfo =>
                {
                    float xposition = margin;
                    // A line may hold several colored segments, and each one starts where the
                    // previous one's measured width ended. With margin 8, segments 40 and 25 wide
                    // are drawn at x 8 and 48.
                    foreach (ColorText  text in messageInfo.Item1.Text)
                    {
                        DrawText(
                            headPosition + new Vector2D(xposition, marginUpper + messageInfo.Item2 * font.FontSize),
                            new Vector2D(0.0f, 0.0f),
                            CenterPosition.UpperLeft,
                            text.Text,
                            font.FontSize,
                            new umw.Color(text.Color.R, text.Color.G, text.Color.B, text.Color.A),
                            font,
                            DrawingPriority
                        );
                        xposition += font.GetTextLength(text.Text);
                    }
                });
            }
        }


    }
}
