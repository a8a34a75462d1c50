/*
 * An immutable text fragment with a colour. The implicit conversion lets a plain string stand
 * wherever a ColorText is expected, and the result is white, with all four channels at 1.
 */
namespace thrts
{
    /// <summary>
    /// 色付きテキスト
    /// </summary>
    public sealed class ColorText
    {
        /// <summary>
        /// テキストの色。
        /// </summary>
        public Color Color { get; private set; }

        /// <summary>
        /// 表示するテキスト。
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// 色付きテキスト。
        /// </summary>
        /// <param name="text">テキスト。</param>
        /// <param name="color">色。</param>
        public ColorText(string text, Color color)
        {
            this.Text = text;
            this.Color = color;
        }

        /// <summary>
        /// 白色のテキスト。
        /// (Color = new Color(1f, 1f, 1f, 1f))
        /// </summary>
        public ColorText(string text)
            : this(text, new Color(1f, 1f, 1f, 1f))
        {
        }

        /// <summary>
        /// 暗黙で代入できるようにします。
        /// </summary>
        public static implicit operator ColorText(string text)
        {
            // A null string still produces an object whose Text is null, rather than a null
            // ColorText.
            return new ColorText(text);
        }

        /// <summary>
        /// テキストを取得します。
        /// </summary>
        public override string ToString()
        {
            // Returns only the text, so ColorTextLine.ToString, which appends each fragment, drops
            // all colour.
            return Text;
        }
    }
}
