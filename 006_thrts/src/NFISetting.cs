/*
 * Provides one shared NumberFormatInfo, built once by the static constructor, that always uses a
 * period as the decimal separator whatever the current culture.
 */
using System.Globalization;

namespace thrts
{
    public class NFISetting
    {
        /// <summary>
        /// .NET標準の数値→文字列 or 文字列→数値の変換をするときに使われる
        /// </summary>
        public static NumberFormatInfo NFI { get; private set; }


        static NFISetting()
        {
            //温いフォーマットを作ってみました
            NFI = new NumberFormatInfo();
            NFI.NumberDecimalSeparator = ".";
        }
    }
}
