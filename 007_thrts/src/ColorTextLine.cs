/*
 * An ordered, editable run of coloured fragments that renders as one line. Every operation works
 * on one private List, and the string overloads wrap text in white fragments. Because it is
 * IEnumerable<ColorText> with Add methods, a collection initializer such as new ColorTextLine {
 * "HP ", new ColorText("10", c) } works. The implicit conversion turns a plain string into a
 * one-fragment line, for instance when it is passed to ExecutableInfo's params constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace thrts
{
    /// <summary>
    /// 色付加テキスト列。<br />
    /// 最後に改行します。
    /// </summary>
    public sealed class ColorTextLine : IEnumerable<ColorText>
    {
        /// <summary>
        /// 色付きのテキスト列です。
        /// </summary>
        readonly List<ColorText> ColorText;

        /// <summary>
        /// 色付きテキスト列を初期化します。
        /// </summary>
        public ColorTextLine(IEnumerable<ColorText> colorStrings)
        {
            // A null source gives an empty line instead of throwing; otherwise ToList copies the
            // fragments, so later changes to the source do not reach this line.
            if (colorStrings != null)
                this.ColorText = colorStrings.ToList();
            else
                this.ColorText = new List<ColorText>();
        }
        /// <summary>
        /// 色付きテキスト列を初期化します。
        /// </summary>
        public ColorTextLine(ColorText colorString)
        {
            // A null argument is stored as a null entry; ToString then appends nothing for it and
            // Remove(string) skips it.
            this.ColorText = new List<ColorText>();
            this.ColorText.Add(colorString);
        }

        /// <summary>
        /// 色付きテキスト列を初期化します。
        /// </summary>
        public ColorTextLine()
        {
            this.ColorText = new List<ColorText>();
        }

        /// <summary>
        /// 文字列から暗黙の型変換をできるようにします。
        /// </summary>
        public static implicit operator ColorTextLine(string text)
        {
            // Goes through ColorText's implicit conversion, so the single fragment is white.
            return new ColorTextLine((ColorText)text);
        }

        /// <summary>
        /// 指定したテキストを追加します。
        /// </summary>
        public void Add(ColorText colorText)
        {
            this.ColorText.Add(colorText);
        }

        /// <summary>
        /// 指定したテキストを追加します。
        /// 色は [r=1.0f, g=1.0f, b=1.0f, a=1.0f]
        /// </summary>
        public void Add(string text)
        {
            this.Add(new ColorText(text));
        }

        /// <summary>
        /// 指定した場所にテキストを挿入します。
        /// </summary>
        public void Insert(int index, ColorText colorText)
        {
            // The index must lie from 0 to the current count inclusive; any other value makes the
            // list throw ArgumentOutOfRangeException.
            this.ColorText.Insert(index, colorText);
        }

        /// <summary>
        /// 指定した場所にテキストを挿入します。
        /// </summary>
        public void Insert(int index, string text)
        {
            this.Insert(index, new ColorText(text));
        }

        /// <summary>
        /// 指定した場所にテキストを挿入します。
        /// </summary>
        public void InsertRange(int index, IEnumerable<ColorText> colorTexts)
        {
            this.ColorText.InsertRange(index, colorTexts); 
        }

        /// <summary>
        /// 指定した場所にテキストを挿入します。
        /// </summary>
        public void InsertRange(int index, IEnumerable<string> texts)
        {
            // Select is lazy, but InsertRange enumerates it at once, so the fragments are created
            // during this call.
            this.InsertRange(index, texts.Select(a => new ColorText(a)));
        }

        /// <summary>
        /// テキストを追加します。
        /// </summary>
        public void AddRange(IEnumerable<ColorText> colorTexts)
        {
            this.ColorText.AddRange(colorTexts);
        }

        /// <summary>
        /// 指定したテキストを追加します。
        /// 色は [r=1.0f, g=1.0f, b=1.0f, a=1.0f]
        /// </summary>
        public void AddRange(IEnumerable<string> texts)
        {
            // As with InsertRange, the projection is enumerated immediately, and each string
            // becomes a white fragment at the end.
            this.AddRange(texts.Select(a => new ColorText(a)));
        }

        /// <summary>
        /// 色付き文字列を削除します。
        /// </summary>
        public void Remove(ColorText colorText)
        {
            // ColorText does not override Equals, so this removes only the first entry that is
            // this same instance; if there is no match, the line is unchanged.
            this.ColorText.Remove(colorText);
        }

        /// <summary>
        /// 文字列を削除します。
        /// </summary>
        public void Remove(string text)
        {
            // Matches on text alone, ignores colour and skips null entries, and removes only the
            // first match: with fragments "a" in red and "a" in blue, Remove("a") leaves the blue
            // one.
            var target = this.ColorText.FirstOrDefault(a => a != null && a.Text == text);
            if (target != null)
                this.Remove(target);
        }

        /// <summary>
        /// テキスト列を空にします。
        /// </summary>
        public void Clear()
        {
            this.ColorText.Clear();
        }

        /// <summary>
        /// テキストのリストを返します。
        /// </summary>
        public List<ColorText> ToList()
        {
           // Returns a copy, so edits to the result leave the line untouched.
           return ColorText.ToList();
        }

        /// <summary>
        /// 色付きテキスト列からテキストを取得して連結し、改行して返します。
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Each fragment is appended through its ToString, which gives its bare text: fragments
            // "HP " and "10" produce "HP 10\n", and an empty line produces just "\n".
            ColorText.ForEach(txt => builder.Append(txt));
            builder.Append('\n');
            return builder.ToString();
        }

        /// <summary>
        /// Enumerates the live list, so adding or removing fragments during a foreach makes the
        /// list throw InvalidOperationException.
        /// </summary>
        public IEnumerator<ColorText> GetEnumerator()
        {
            return ColorText.GetEnumerator();
        }

        /// <summary>
        /// The non-generic version required by IEnumerable; it forwards to the generic one.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
