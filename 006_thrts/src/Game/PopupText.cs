/*
 * Holds a block of coloured text lines together with the background colour, lower-left position,
 * background size, font and margins used to show it, plus a frame countdown that decides when it
 * pops up. The constructor copies every setting into a read-only property and starts the
 * countdown. The owner calls Update once per frame, which lowers RestTimeUntilPopup by one and
 * holds it at zero; ResetTimer starts the wait over. ChangeText raises OnChangeTextBefore with the
 * incoming lines while Text still holds the old ones, then replaces Text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using umw;

namespace thrts.Game
{
    using Color = umw.Color;
    using RectF = umw.RectF;
    /// <summary>
    /// ポップアップ表示される色付きテキストクラス
    /// </summary>
    class PopupText
    {
        /// <summary>
        /// テキスト列の変更が行われる前に発火するイベント
        /// </summary>
        public event Action<IList<ColorTextLine>> OnChangeTextBefore;
        /// <summary>
        /// 表示されるテキスト列
        /// </summary>
        public ReadOnlyCollection<ColorTextLine> Text { get; private set; }
        /// <summary>
        /// バックグラウンドの色
        /// </summary>
        public Color BackgrondColor { get; private set; }
        /// <summary>
        /// 左下の位置
        /// </summary>
        public umw.Vector2D LowerLeftPosition { get; private set; }
        /// <summary>
        /// バックグラウンドのサイズ
        /// </summary>
        public RectF BackGroundSize { get; private set; }
        /// <summary>
        /// フォント
        /// </summary>
        public Font Font { get; private set; }
        /// <summary>
        /// テキストとテキストの左右のマージン
        /// </summary>
        public float Margin { get; private set; }
        /// <summary>
        /// テキストの上下マージン
        /// </summary>
        public float UpperMargin { get; private set; }
        /// <summary>
        /// ポップアップされるまでの時間(初期化時に指定した値)
        /// </summary>
        public int TimeUntilPopup { get; private set; }
        /// <summary>
        /// ポップアップされるまでの時間(減算される変数)
        /// </summary>
        public int RestTimeUntilPopup { get; private set; }



        /// <summary>
        /// ポップアップ表示される色付きテキスト
        /// </summary>
        /// <param name="text">テキスト</param>
        /// <param name="backgroundColor">バックグラウンドの色</param>
        /// <param name="relativePosition">相対位置</param>
        /// <param name="backgroundSize">バックグラウンドのサイズ</param>
        /// <param name="font">フォント</param>
        /// <param name="timeUntilPopUp">ポップアップが発動するまでの時間</param>
        /// <param name="margin">テキストと左右のマージン</param>
        public PopupText(IList<ColorTextLine> text, Color backgroundColor, umw.Vector2D relativePosition, RectF backgroundSize, Font font, int timeUntilPopUp, float margin)
            : this(text, backgroundColor, relativePosition, backgroundSize, font, timeUntilPopUp, margin, margin)
        {

        }

        /// <summary>
        /// ポップアップ表示される色付きテキスト
        /// </summary>
        /// <param name="text">テキスト</param>
        /// <param name="backgroundColor">バックグラウンドの色</param>
        /// <param name="relativePosition">相対位置</param>
        /// <param name="backgroundSize">バックグラウンドのサイズ</param>
        /// <param name="font">フォント</param>
        /// <param name="timeUntilPopUp">ポップアップが発動するまでの時間</param>
        /// <param name="margin">テキストと左右のマージン</param>
        /// <param name="upperMargin">テキストと上下のマージン</param>
        public PopupText(IList<ColorTextLine> text, Color backgroundColor, umw.Vector2D relativePosition, RectF backgroundSize, Font font, int timeUntilPopUp, float margin, float upperMargin)
        {
            // ReadOnlyCollection wraps the caller's list instead of copying it, so callers can't
            // edit through Text, but later changes to the original list do show up in Text.
            Text = new ReadOnlyCollection<ColorTextLine>(text);
            BackgrondColor = backgroundColor;
            LowerLeftPosition = relativePosition;
            BackGroundSize = backgroundSize;
            Font = font;
            TimeUntilPopup = timeUntilPopUp;
            Margin = margin;
            UpperMargin = upperMargin;
            //初期化時にnullチェックしなくていいように空の関数を入れる
            OnChangeTextBefore = _ =>
            {
            };
            // This must follow the assignment of TimeUntilPopup, because ResetTimer copies that
            // value; run earlier, it would copy 0 and the popup would be due at once.
            ResetTimer();
        }


        /// <summary>
        /// 表示テキストの変更
        /// </summary>
        /// <param name="text">新しい表示テキスト列</param>
        public void ChangeText(IList<ColorTextLine> text)
        {
            //表示する文字を書き換えるときはひとつ前のテキストをテキストログ領域に保存しておく
            OnChangeTextBefore(text);
            //今表示している文字を書き換える
            Text = new ReadOnlyCollection<ColorTextLine>(text);
        }


        /// <summary>
        /// 一番最初に表示されるまでの時間に合わせてタイマをリセットする
        /// </summary>
        public void ResetTimer()
        {
            // A negative TimeUntilPopup is copied as it is, and the first Update call clamps it to
            // 0. With 15, RestTimeUntilPopup reaches 0 after 15 Update calls.
            RestTimeUntilPopup = TimeUntilPopup;
        }


        /// <summary>
        /// 毎フレーム呼び出される更新処理
        /// </summary>
        public void Update()
        {
            //タイマをディクリメント
            RestTimeUntilPopup = RestTimeUntilPopup <= 0 ? 0 : RestTimeUntilPopup - 1;
        }


    }
}
