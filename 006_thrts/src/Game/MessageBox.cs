/*
 * Runs a one-line chat entry box on top of the shared IME input. Each frame, while input is
 * enabled and nothing is being composed, it trims the text to 28 characters and mirrors it into
 * the drawn text. On ENTER with non-blank text it sends a ChatCommand carrying the player ID, an
 * icon path and the text through uiScene. The box vanishes after a send, on ENTER or BACKSPACE
 * with empty text, on any mouse button press, or when input is disabled elsewhere, and OnDestruct
 * clears and disables the shared input.
 */
namespace thrts.Game {
	using Vector2D = umw.Vector2D;
	using System;
	using System.IO;
	using System.Linq;
	using umw;

	class MessageBox : Actor2DInputMethod {
		UIScene uiScene;

		/// <summary>
		/// Whether the IME was composing on the previous frame; ENTER is ignored while this is set,
		/// so the key press that commits a composition does not also send the message.
		/// </summary>
		bool isComposing = false;

		Texture messageBoxTexture;

		public Vector2D BackgroundPosition { get; private set; }

		public MessageBox(UIScene uiScene, Texture messageBoxTexture, int drawingPriority) {
			BackgroundPosition = new Vector2D(-17, -8);
			this.uiScene = uiScene;

			// The text box is 360 by 14 with a fully transparent background, so only the texture
			// drawn in DrawActor shows behind the text.
			TextBoxSize = new Point2D(300 + 60, 14);
			TextMergin = 1;
			Font = uiScene.UIFont;
			TextBoxBackgroundColor = new Color(0, 0, 0, 0);

			ComposingColor.A = 0.7f;
			ComposingSelectedColor.A = 0.7f;
			CandidateColor.A = 0.7f;
			CandidateSelectedColor.A = 0.7f;

			DrawingPriority = drawingPriority;

			InputMethod.Text = "";
			InputMethod.Enable = true;
			InputMethod.SetIMEStatus(Config.Instance.ConfigRoot.BasicSetting.GamePlaySetting.IMEAutoON);
			StartToEdit();

			//画像
			this.messageBoxTexture = messageBoxTexture;
		}

		public override void OnUpdate() {
			base.OnUpdate();
			if (InputMethod.Enable) {
				if (!InputMethod.IsComposing && !InputMethod.IsOpenedCandidate()) { // 文字入力中ではない。
					// ２８文字以上は切る
					if (InputMethod.Text.Length > 28) {
						InputMethod.Text = InputMethod.Text.Substring(0, 28);
					}

					bool isText = InputMethod.Text.Any(c => !char.IsWhiteSpace(c));

					if (Keyborad.GetState(KeyCode.ENTER) == KeyState.PUSH && !isComposing) {
						if (isText) {
							// 確定 & canvss書き込み
							if (InputMethod.Text != "") {
								LoadTwitterConfirm.Load();

								string icon_path = "";
								//twitter側があるか
								if (uiScene.World.Factions_[uiScene.CurrentPlayerID].TwitterImageURL != string.Empty && LoadTwitterConfirm.ID != "" && File.Exists(@"__temp_toust/" + LoadTwitterConfirm.ID + ".png")) {
									icon_path = @"./__temp_toust/" + LoadTwitterConfirm.ID;
								}
								else {
									icon_path = Config.Instance.ConfigRoot.BasicSetting.WholeSetting.IconPath;
								}

								var toust = new Network.ChatCommand(
									(byte)uiScene.CurrentPlayerID,
									icon_path,
									InputMethod.Text);
								uiScene.EnqueueNetworkCommand(toust);
								InputMethod.Text = "";
							}
							// Input is disabled before the single-step mover is added, so later
							// frames skip all key handling while the mover vanishes the box.
							InputMethod.Enable = false;
							AddMover((actor, count, max) => {
								actor.BeVanished();
								return true;
							}, 1, 1);
						}
					}
					if (InputMethod.Text == "") {
						// 「BACKSPACE」「ENTER」で確定 & キャンセル
						if (Keyborad.GetState(KeyCode.BACKSPACE) == KeyState.PUSH || Keyborad.GetState(KeyCode.ENTER) == KeyState.PUSH) {
							InputMethod.Text = "";
							InputMethod.Enable = false;
							AddMover((actor, count, max) => {
								actor.BeVanished();
								return true;
							}, 1, 1);
						}
					}
					if (Mouse.LeftState == MouseState.PUSH || Mouse.RightState == MouseState.PUSH || Mouse.WheelState == MouseState.PUSH) {
						AddMover((actor, count, max) => {
							actor.BeVanished();
							return true;
						}, 1, 1);
					}
					Text = InputMethod.Text;
				}
				isComposing = InputMethod.IsComposing; // このフレームで、文字入力してるかどうか
			} else {
				isComposing = false;
				BeVanished();
			}
		}

		protected override void DrawActor() {
			DrawRectangle(BackgroundPosition, new Vector2D(0, 0), CenterPosition.LeftUp, 0,
				new Vector2D(1, 1), new RectF(0, 0, messageBoxTexture.Size.X, messageBoxTexture.Size.Y),
				messageBoxTexture, new Color[] { Color.White, Color.White, Color.White, Color.White },
				AlphaBlend.PremultipliedAlphaBlend,
				DrawingPriority);

			base.DrawActor();
		}

		public override void OnDestruct() {
			InputMethod.Text = "";
			InputMethod.Enable = false;
		}
	}
}
