/*
 * Provides the chat entry box on the VS selection screen. While the input method is enabled it
 * draws as the base text box, and an Enter press with committed, non-empty text becomes a
 * send-to-all message command on the owning VSSelect. While input is disabled it draws only the
 * pending text, or a hint, in translucent light grey.
 */
using umw;

namespace thrts.Scene
{
    using umw;
    abstract partial class VSSelect : Scene2D
    {
        /// <summary>
        /// チャットメッセージ入力用
        /// </summary>
        private class ChatInputActor : Actor2DInputMethod
        {
            private bool enableBefore;
            private VSSelect select;

            public ChatInputActor(VSSelect _select)
            {
                select = _select;
                this.Font = GraphicsManager.CreateFont("System/Font/Font.sff");
                // Zero alpha hides the box background so only the text shows.
                this.TextBoxBackgroundColor.A = 0;
                this.DoAlwaysShowsCursor = false;
                InputMethod.Text = "";
            }

            public override void OnUpdate()
            {
                base.OnUpdate();

                enableBefore = InputMethod.Enable;

                // IsComposing keeps an Enter that confirms an IME conversion from sending, and
                // DownNow fires only on the frame the key goes down.
                if (InputMethod.Enable && !InputMethod.IsComposing
                    && Keyborad.GetState(KeyCode.Enter) == KeyState.DownNow
                        && InputMethod.Text != "")
                {
                    select.AddCommand(select.GenerateCommand_SendMessageForAll(InputMethod.Text));
                    // Clearing after queuing the command stops the same line from being sent
                    // again.
                    InputMethod.Text = "";
                }
            }

            protected override void DrawActor()
            {
                if (InputMethod.Enable == true)
                {
                    base.DrawActor();
                    return;
                }

                if (Font == null)
                {
                    return;
                }
                string text = InputMethod.Text;
                if (text == "")
                {
                    text = "左クリックで入力を開始します...";
                }

                Color color = Color.Black;
                color.R = 0.9f;
                color.G = 0.9f;
                color.B = 0.9f;
                // Light grey at 0.6 alpha sets the idle text apart from active typing.
                color.A = 0.6f;

                int TextMergin = this.TextMergin;
                DrawText(new Vector2D(TextMergin, TextMergin), Vector2D.Zero, CenterPosition.LeftUp, text, FontSize, color, Font, DrawingPriority);
            }

            public override void OnDestruct()
            {
                // Resets the input method's text and enabled state when the actor is destroyed.
                InputMethod.Text = "";
                InputMethod.Enable = false;
            }
        }
    }
}
