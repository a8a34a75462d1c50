/*
 * Small reactive helpers. AnonymousObservable forwards Nortify and Subscribe to delegates given at
 * construction, AnonymousDisposable runs a given action on Dispose, and Pair holds one frame's
 * mouse and keyboard values together.
 */
using System;

namespace thrts.Game.Reactive
{
    /// <summary>
    /// 通知(Nortify)と購読(Subscribe)の中身を外から渡す IObservable。
    /// </summary>
    class AnonymousObservable<T> : IObservable<T>
    {
        readonly Action<T> notify;
        readonly Func<IObserver<T>, IDisposable> subscribe;

        public AnonymousObservable(Action<T> notify, Func<IObserver<T>, IDisposable> subscribe)
        {
            this.notify = notify;
            this.subscribe = subscribe;
        }

        /// <summary>購読者へ値を通知します。</summary>
        public void Nortify(T value)
        {
            // The observable keeps no subscriber list of its own; delivering values depends
            // entirely on the notify delegate.
            notify(value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            // Whatever IDisposable the delegate returns is handed straight back to the caller.
            return subscribe(observer);
        }
    }

    /// <summary>
    /// Dispose で渡された処理を実行する IDisposable。
    /// </summary>
    class AnonymousDisposable : IDisposable
    {
        readonly Action dispose;

        public AnonymousDisposable(Action dispose)
        {
            this.dispose = dispose;
        }

        public void Dispose()
        {
            // The action runs on each call to Dispose.
            dispose();
        }
    }

    /// <summary>
    /// 同じフレームのマウスとキーボードの入力の組。
    /// </summary>
    class Pair<TMouse, TKeyboard>
    {
        public TMouse Mouse { get; private set; }
        public TKeyboard Keyboard { get; private set; }

        public Pair(TMouse mouse, TKeyboard keyboard)
        {
            Mouse = mouse;
            Keyboard = keyboard;
        }
    }
}
