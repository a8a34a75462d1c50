/*
 * Shows a semi-transparent box holding the newest text lines, and can also copy each line to a
 * file. WriteLine splits its input on '\n' and appends each piece to an in-memory list. The list
 * is trimmed from the front to LineMax, and each piece is written and flushed to the file writer
 * when a path was given. OnDraw shows only as many of the newest lines as fit in Area's height,
 * each cut to fit its width. OnDestruct closes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using umw;

namespace thrts.Actor
{
    using Vector2D = umw.Vector2D;
    using CenterPosition = umw.CenterPosition;
    using Color = umw.Color;
    using AlphaBlend = umw.AlphaBlend;
    using RectF = umw.RectF;
    class DebugWindowActor : Actor2D
    {
        public Font Font { get; set; }
        public RectI Area;
        public Color BackgroundColor;
        public Color FontColor;
        /// <summary>
        /// Negative values are stored as 0. Lowering the value does not shorten the list until the
        /// next WriteLine trims it.
        /// </summary>
        public int LineMax
        {
            get
            {
                return this.lineMax;
            }

            set
            {
                this.lineMax = Math.Max(0, value);
            }
        }
        private List<string> lines = new List<string>();
        private int lineMax = 100;
        private TextWriter writer;

        public DebugWindowActor(string path = null)
        {
            this.DrawingPriority = int.MaxValue;
            this.Area = new RectI(0, 0, 100, 100);
            this.BackgroundColor = new Color(0, 0, 0, 0.5f);
            this.FontColor = new Color(1, 1, 1, 0.5f);

            if (path != null)
            {
                // The writer stays open until OnDestruct, and WriteLine flushes it after every
                // line.
                writer = new StreamWriter(path);
            }
        }

        public override void OnDraw()
        {
            this.DrawRectangle(
                new Vector2D(this.Area.X, this.Area.Y),
                new Vector2D(0, 0),
                CenterPosition.UpperLeft,
                0,
                new Vector2D(1, 1),
                new RectF(0, 0, this.Area.Width, this.Area.Height),
                null,
                this.BackgroundColor,
                AlphaBlend.Interpolation,
                DrawingPriority);

            if (this.Font != null)
            {
                // Integer division gives whole lines only, for example Height 100 with FontSize 16
                // gives 6, so the loop draws the last 6 lines with the oldest at the top.
                int displayLines = this.Area.Height / this.Font.FontSize;
                float y = 0;
                for (int i = Math.Max(0, this.lines.Count - displayLines); i < this.lines.Count; i++)
                {
                    int j = 1;
                    // This grows the prefix while it measures narrower than Area.Width, stopping
                    // at the first prefix that does not fit or at Length + 1. For "abcd" with only
                    // three characters fitting it stops at j = 4 and the decrement leaves 3. An
                    // empty line, or one whose first character is too wide, ends at 0 and draws
                    // nothing.
                    for (; j <= this.lines[i].Length && this.Font.GetTextLength(this.lines[i].Substring(0, j)) < this.Area.Width; j++)
                        ;
                    j--;
                    this.DrawText(
                        new Vector2D(this.Area.X, this.Area.Y + y),
                        new Vector2D(0, 0),
                        CenterPosition.UpperLeft,
                        this.lines[i].Substring(0, j),
                        this.Font.FontSize,
                        this.FontColor,
                        this.Font,
                        DrawingPriority);
                    y += this.Font.FontSize;
                }
            }
        }

        public override void OnDestruct()
        {
            if (writer != null)
            {
                writer.Close();
                writer.Dispose();
            }
        }

        public void WriteLine(string str)
        {
            // Splitting on '\n' alone turns "a\nb" into two entries but keeps any '\r', and an
            // empty string still adds one empty line.
            string[] strs = str.Split(new[] { '\n' });
            foreach (string s in strs)
            {
                this.lines.Add(s);

                if (writer != null)
                {
                    writer.WriteLine(s);
                    writer.Flush();
                }

                if (this.lines.Count > this.lineMax)
                {
                    // This removes the oldest entries; with LineMax 0 the list is emptied after
                    // every addition.
                    this.lines.RemoveRange(0, this.lines.Count - this.lineMax);
                }
            }
        }

        public void WriteLine()
        {
            this.WriteLine("");
        }

        public void WriteLine(string format, params object[] arg)
        {
            this.WriteLine(string.Format(format, arg));
        }
    }
}
