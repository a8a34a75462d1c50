/*
 * Carries the answer to whether a button may run: a flag plus the coloured lines to show when it
 * may not. ButtonParameter's CanExecute and CanBombExecute return it, and both properties are
 * fixed by the constructors.
 */
using System.Collections.Generic;
using System.Linq;

namespace thrts
{
    /// <summary>
    /// ボタンの実行条件に関する情報を持ちます。
    /// </summary>
    public class ExecutableInfo
    {
        /// <summary>
        /// Executeが可能かどうかを取得します。
        /// </summary>
        public bool CanExecute { get; private set; }

        /// <summary>
        /// マウスが乗った時に表示されるテキストです。
        /// </summary>
        public IEnumerable<ColorTextLine> CantExecuteMessage { get; private set; }

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="canExecute">Executeが可能な場合は true をセットしてください。</param>
        /// <param name="cantExecuteMessage">Executeが不可能な場合はセットしてください。</param>
        public ExecutableInfo(bool canExecute, IEnumerable<ColorTextLine> cantExecuteMessage)
        {
            CanExecute = canExecute;
            // The sequence is kept as given and not copied. With the params overload and no
            // messages it is an empty array, and a deferred query passed in is re-run every time
            // it is enumerated.
            CantExecuteMessage = cantExecuteMessage;
        }

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="canExecute">Executeが可能な場合は true をセットしてください。</param>
        /// <param name="cantExecuteMessage">Executeが不可能な場合はセットしてください。</param>
        public ExecutableInfo(bool canExecute, params ColorTextLine[] cantExecuteMessage)
            : this(canExecute, cantExecuteMessage.AsEnumerable())
        { }
    }
}
