/*
 * Presents scripted story scenes. ShowText, ShowImage and ShowImageAsChangingExpression wrap an
 * iterator in an Event, queue it and return a sequential ID that IsCompleted can poll. Update,
 * called once per frame, steps every active Event once. It then admits queued Events up to and
 * including the next barrier Event, but only while no barrier is active, and finally steps the
 * five SpriteSet portrait slots. Text scrolls in a multi-line actor over a message window, an
 * optional condition box is drawn at the upper right, and the remaining methods forward pause,
 * mode, chat, camera and button calls to the scene when it is a UIScene.
 */
namespace thrts.Game {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using umw.Def2D;
	using umw.Def2D.Event;
	using umw;

	class StoryUI : IStoryUI {
		Scene2D scene;
		int baseDrawingPriority;

		Actor2DCondition conditionActor;
		string[] conditionLines;

		Dictionary<string, int> pathToTextureIndex = new Dictionary<string, int>();
		List<Texture> textures = new List<Texture>();

		Actor2DSprite messageBoxBackground;
		Actor2DMultiLineText messageBox;
		bool shown = false;

		/// <summary>
		/// One portrait slot per StoryUIImagePosition value, indexed by casting the enum; the
		/// constructor fills all five.
		/// </summary>
		SpriteSet[] sprites = new SpriteSet[5];

		List<Event> events = new List<Event>();
		Queue<Event> eventQueue = new Queue<Event>();
		int nextID = 0;

		public StoryUI(Scene2D scene, int baseDrawingPriority) {
			this.scene = scene;
			this.baseDrawingPriority = baseDrawingPriority;

			sprites[(int)StoryUIImagePosition.OnMessage] = new SpriteSet(scene, baseDrawingPriority);
			sprites[(int)StoryUIImagePosition.OnMessageLeft] = new SpriteSet(scene, baseDrawingPriority);
			sprites[(int)StoryUIImagePosition.LeftCenter] = new SpriteSet(scene, baseDrawingPriority);
			sprites[(int)StoryUIImagePosition.RightCenter] = new SpriteSet(scene, baseDrawingPriority);
			sprites[(int)StoryUIImagePosition.Center] = new SpriteSet(scene, baseDrawingPriority);
			sprites[(int)StoryUIImagePosition.OnMessage].Position = new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y);
			sprites[(int)StoryUIImagePosition.OnMessageLeft].Position = new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y);
			sprites[(int)StoryUIImagePosition.LeftCenter].Position = new Vector2D(Core.DisplaySize.X * 0.25f, Core.DisplaySize.Y);
			sprites[(int)StoryUIImagePosition.RightCenter].Position = new Vector2D(Core.DisplaySize.X * 0.75f, Core.DisplaySize.Y);
			sprites[(int)StoryUIImagePosition.Center].Position = new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y);

			messageBoxBackground = new Actor2DSprite();
			if (Core.DisplaySize.X == 1280) {
				messageBoxBackground.Texture = Utls.LoadTextureDDSorPNG("System/Story/1280/MessageWindow");
			}
			else {
				messageBoxBackground.Texture = Utls.LoadTextureDDSorPNG("System/Story/800/MessageWindow");
			}
			messageBoxBackground.CenterPosition = CenterPosition.LeftUp;
			// The window is centered horizontally with its bottom 20 px above the screen bottom;
			// the text actor sits 20 px inside it and wraps 60 px narrower than the texture.
			messageBoxBackground.Position = new Vector2D(Core.DisplaySize.X / 2 - messageBoxBackground.Texture.Size.X / 2, Core.DisplaySize.Y - 20 - messageBoxBackground.Texture.Size.Y);
			messageBoxBackground.IsShown = false;
			messageBoxBackground.DrawingPriority = baseDrawingPriority;
			scene.AddActor(messageBoxBackground);

			messageBox = new Actor2DMultiLineText();
			messageBox.CenterPosition = CenterPosition.LeftUp;
			messageBox.DrawingPriority = baseDrawingPriority;
			messageBox.Position = messageBoxBackground.Position + new Vector2D(20, 20);
			messageBox.Width = messageBoxBackground.Texture.Size.X - 60;
			messageBox.IsShown = false;
			if (Core.DisplaySize.X == 1280) {
				messageBox.Font = GraphicsManager.CreateFont("System/Font/FontOutline18.sff");
			}
			else {
				messageBox.Font = GraphicsManager.CreateFont("System/Font/FontOutline16.sff");
			}
			scene.AddActor(messageBox);

			conditionActor = new Actor2DCondition(this);
			conditionActor.DrawingPriority = baseDrawingPriority;
			scene.AddActor(conditionActor);
		}

		/// <summary>
		/// Newly admitted Events are not stepped until the next call, because stepping happens
		/// before admission. Example: with queue [A, B(barrier), C] and no active barrier, A and B
		/// become active, while C waits until B finishes and is removed; a non-barrier Event such
		/// as A holds nothing back.
		/// </summary>
		public void Update() {
			events.RemoveAll((a) => a.IsCompleted);
			foreach (var a in events) {
				a.Update();
			}

			if (eventQueue.Count > 0) {
				events.RemoveAll((a) => a.IsCompleted);
				if (!events.Any((a) => a.Barrior)) {
					while (eventQueue.Count > 0) {
						var e = eventQueue.Dequeue();
						events.Add(e);
						if (e.Barrior) {
							break;
						}
					}
				}
			}

			{
				// Holding Ctrl while the UI is shown makes every slot's crossfade advance three
				// ticks per frame instead of one.
				var skip = GetSkip();
				foreach (var a in sprites) {
					a.Update(skip);
				}
			}
		}

		public void ShowConditionText(string text) {
			conditionLines = text.Split('\n');
		}

		public void Show() {
			foreach (var a in sprites) {
				a.Show();
			}
			messageBox.IsShown = true;
			messageBoxBackground.IsShown = true;
			shown = true;
		}

		public void Hide() {
			foreach (var a in sprites) {
				a.Hide();
			}
			messageBox.IsShown = false;
			messageBoxBackground.IsShown = false;
			shown = false;
		}

		public void PauseGame() {
			if (scene is UIScene) {
				var uiScene = scene as UIScene;
				uiScene.IsStoryConversationMode = true;
				uiScene.World.MissionPause();
			}
		}

		public void ResumeGame() {
			if (scene is UIScene) {
				var uiScene = scene as UIScene;
				uiScene.IsStoryConversationMode = false;
				uiScene.World.MissionResume();
			}
		}

		public void StartStoryEventMode() {
			if (scene is UIScene) {
				var uiScene = scene as UIScene;
				uiScene.IsStoryEventMode = true;
			}
		}

		public void EndStoryEventMode() {
			if (scene is UIScene) {
				var uiScene = scene as UIScene;
				uiScene.IsStoryEventMode = false;
			}
		}

		public void AppendChatLogMessage(string iconPath, string playerName, thrts.Color playerNameColor, string text, thrts.Color textColor) {
			if (scene is UIScene) {
				var uiScene = scene as UIScene;
				uiScene.AppendChatLogMessage(iconPath, playerName, new Color(playerNameColor.R, playerNameColor.G, playerNameColor.B, playerNameColor.A), text, new Color(textColor.R, textColor.G, textColor.B, textColor.A));
			}
		}

		public void JumpScreenPosition(thrts.Vector3D fieldPosition) {
			var uiScene = scene as UIScene;
			if (uiScene != null) {
				var screenPos = thrts.Utl.MapPostoScreenPos(fieldPosition);
				// The screen position is shifted by half the display size before being passed on;
				// for example, on a 1280x720 display a screen point (1000, 500) is sent as (360,
				// 140).
				uiScene.JumpScreenPosition(new thrts.Point2D((int)(screenPos.X - Core.DisplaySize.X / 2), (int)(screenPos.Y - Core.DisplaySize.Y / 2)));
			}
		}

		/// <summary>
		/// Only the exact type arguments IUnit and IBuilding are accepted. The button is converted
		/// through object to the matching closed type and wrapped in the corresponding
		/// User*ButtonParameter before registration; any other type throws.
		/// </summary>
		public void RegisterHookButtonEvent<ButtonHolder>(ButtonParameter<ButtonHolder> button, Action act) where ButtonHolder : ITargetObject {
			if (typeof(ButtonHolder) == typeof(IUnit)) {
				var uiScene = scene as UIScene;
				if (uiScene != null) {
					UserUnitButtonParameter param = new UserUnitButtonParameter();
					param.SetParameter((object)button as ButtonParameter<IUnit>, null);
					uiScene.RegisterHookButtonEvent(param, act);
				}
			}
			else if (typeof(ButtonHolder) == typeof(IBuilding)) {
				var uiScene = scene as UIScene;
				if (uiScene != null) {
					UserBuildingButtonParameter param = new UserBuildingButtonParameter();
					param.SetParameter((object)button as ButtonParameter<IBuilding>, null);
					uiScene.RegisterHookButtonEvent(param, act);
				}
			}
			else {
				throw new Exception(string.Format("この ButtonHolder:{0} は対応していません", typeof(ButtonHolder).ToString()));
			}
		}

		/// <summary>
		/// An ID counts as completed once it is neither queued nor active, so IDs never issued also
		/// report true; completed Events are dropped at the start of Update.
		/// </summary>
		public bool IsCompleted(int eventID) {
			return !events.Any(a => a.EventID == eventID) && !eventQueue.Any(a => a.EventID == eventID);
		}

		/// <summary>
		/// Returns a stable index into textures, cached per path; a failed load returns -1 and is
		/// not cached, so the same path is tried again on the next call.
		/// </summary>
		public int LoadImage(string path) {
			if (pathToTextureIndex.ContainsKey(path)) {
				return pathToTextureIndex[path];
			}
			var texture = Utls.LoadTextureDDSorPNG(path);
			if (texture != null) {
				pathToTextureIndex.Add(path, textures.Count());
				textures.Add(texture);
				return pathToTextureIndex[path];
			}
			else {
				return -1;
			}
		}

		public int ShowImage(int imageID, StoryUIImagePosition position, bool fade, bool ignoreDisplaySize, bool barrior = true) {
			Texture texture = null;
			// An out-of-range ID, including the -1 from a failed LoadImage, leaves texture null;
			// SpriteSet then forces the incoming sprite's alpha to 0, so the event clears the
			// slot's current image.
			if (textures.Count() > imageID && imageID >= 0) {
				texture = textures[imageID];
			}
			var target = sprites[(int)position];
			Event e = new Event(nextID, ShowImageEvent(texture, target, fade, ignoreDisplaySize), barrior);
			eventQueue.Enqueue(e);
			int retID = nextID;
			nextID++;
			return retID;
		}

		/// <summary>
		/// The iterator body, and with it AddEvent, runs only on the Event's first step after
		/// Update admits it, so the sprite change is ordered by barriers rather than by call time;
		/// the Event stays active until the slot reports that sprite event finished.
		/// </summary>
		IEnumerable<bool> ShowImageEvent(Texture image, SpriteSet target, bool fade, bool ignoreDisplaySize) {
			int id = target.AddEvent(image, fade, ignoreDisplaySize, false);
			while (!target.IsCompleted(id)) {
				yield return true;
			}
		}

		public int ShowImageAsChangingExpression(int imageID, StoryUIImagePosition position, bool barrior = true) {
			Texture texture = null;
			if (textures.Count() > imageID && imageID >= 0) {
				texture = textures[imageID];
			}
			var target = sprites[(int)position];
			Event e = new Event(nextID, ShowImageEventChangingExpression(texture, target), barrior);
			eventQueue.Enqueue(e);
			int retID = nextID;
			nextID++;
			return retID;
		}

		IEnumerable<bool> ShowImageEventChangingExpression(Texture image, SpriteSet target) {
			int id = target.AddEvent(image, true, false, true);
			while (!target.IsCompleted(id)) {
				yield return true;
			}
		}

		public int ShowText(string text, bool barrior = true) {
			Event e = new Event(nextID, ShowTextEvent(text), barrior);
			eventQueue.Enqueue(e);
			int retID = nextID;
			nextID++;
			return retID;
		}

		/// <summary>
		/// The scroll lasts Length / 2 frames, for example 40 characters over 20 frames; a message
		/// of 0 or 1 characters gives 0 frames and shows at once. While skip is held, the remaining
		/// scroll is reset to one frame, so it finishes on the text actor's next update. After the
		/// scroll the Event waits for a click or ENTER, or ends at once while skip is held.
		/// </summary>
		IEnumerable<bool> ShowTextEvent(string message) {
			messageBox.Text = message;
			messageBox.ShowScrollText(message.Length / 2);
			while (!messageBox.IsCompleted()) {
				if (GetSkip()) {
					messageBox.ShowScrollText(1);
				}
				yield return true;
			}
			while (GetControllerState() != MouseState.PUSH && !GetSkip()) {
				yield return true;
			}
		}

		/// <summary>
		/// ENTER is reported as a mouse PUSH so either one advances text; while the UI is hidden,
		/// RELEASE is returned so nothing advances.
		/// </summary>
		MouseState GetControllerState() {
			if (shown) {
				if (Keyborad.GetState(KeyCode.ENTER) == KeyState.PUSH) {
					return MouseState.PUSH;
				}
				else {
					return Mouse.LeftState;
				}
			}
			else {
				return MouseState.RELEASE;
			}
		}

		/// <summary>
		/// Skip means holding Ctrl on either side, and it is off while the story UI is hidden.
		/// </summary>
		bool GetSkip() {
			if (!shown) {
				return false;
			}
			return Keyborad.GetState(KeyCode.LEFTCONTROL) == KeyState.ON || Keyborad.GetState(KeyCode.RIGHTCONTROL) == KeyState.ON;
		}

		/// <summary>
		/// Units toggle the holder's Visible flag, while buildings toggle SameButtonVisible on the
		/// holder's current parameter; a position with no holder is left unchanged.
		/// </summary>
		public void HideButton(IUnit unit, ButtonPosition column, ButtonPosition row) {
			var thrtsUnit = unit as Unit;
			var holder = thrtsUnit.TryGetButtonParameterHolder(column, row);
			if (holder != null) {
				holder.Visible = false;
			}
		}

		public void HideButton(IBuilding building, ButtonPosition column, ButtonPosition row) {
			var thrtsBuilding = building as Building;
			var holder = thrtsBuilding.TryGetButtonParameterHolder(column, row);
			if (holder != null) {
				holder.Current.SameButtonVisible = false;
			}
		}

		public void ShowButton(IUnit unit, ButtonPosition column, ButtonPosition row) {
			var thrtsUnit = unit as Unit;
			var holder = thrtsUnit.TryGetButtonParameterHolder(column, row);
			if (holder != null) {
				holder.Visible = true;
			}
		}

		public void ShowButton(IBuilding building, ButtonPosition column, ButtonPosition row) {
			var thrtsBuilding = building as Building;
			var holder = thrtsBuilding.TryGetButtonParameterHolder(column, row);
			if (holder != null) {
				holder.Current.SameButtonVisible = true;
			}
		}

		/// <summary>
		/// Draws conditionLines right-aligned in a translucent box whose top-right corner sits at
		/// the screen's right edge, 40 px down.
		/// </summary>
		private class Actor2DCondition : Actor2D {
			StoryUI ui;
			Font font;

			public Actor2DCondition(StoryUI ui) {
				this.ui = ui;
				font = GraphicsManager.CreateFont("System/Font/FontOutline14.sff");
			}

			public override void OnDraw() {
				if (ui.conditionLines == null) {
					return;
				}
				int maxTextWidth = 0;
				int textboxWidth = 0;
				int textboxOffset = 3;
				foreach (var i in ui.conditionLines) {
					maxTextWidth = Math.Max(maxTextWidth, font.GetTextLength(i));
				}
				if (maxTextWidth == 0) {
					return;
				}
				// The width is the widest line plus 3 px of padding on each side. The height, held
				// in textboxWidth, is the line count times the font size plus 3 px around and
				// between lines; for example, 2 lines at size 14 give 2x14 + 3x3 = 37.
				maxTextWidth += textboxOffset * 2;
				textboxWidth = ui.conditionLines.Length * font.FontSize + (ui.conditionLines.Length + 1) * textboxOffset;

				DrawRectangle(
					new Vector2D(Core.DisplaySize.X, 40),
					new Vector2D(0, 0), CenterPosition.RightUp, 0,
					new Vector2D(1, 1), new RectF(0, 0, maxTextWidth, textboxWidth),
					null,
					new Color(0, 0, 0, 0.3f),
					AlphaBlend.PremultipliedAlphaBlend,
					DrawingPriority);

				int pen = 40 + textboxOffset;
				foreach (var i in ui.conditionLines) {
					DrawText(
						new Vector2D(Core.DisplaySize.X - textboxOffset, pen),
						i, font, CenterPosition.RightUp,
						fontColor: null, fontSize: font.FontSize, drawingPriority: DrawingPriority);
					pen += textboxOffset + font.FontSize;
				}
			}
		}

		/// <summary>
		/// Draws a growing prefix of Text, wrapped to Width, so the message appears to type itself
		/// in; OnUpdate counts frame up to frameMax.
		/// </summary>
		private class Actor2DMultiLineText : Actor2D {
			public int Width;

			Font font = null;
			public Font Font {
				get {
					return font;
				}
				set {
					font = value;
				}
			}

			int frame = 0;
			int frameMax = 0;
			public void ShowScrollText(int frameMax) {
				frame = 0;
				this.frameMax = frameMax;
			}

			public string Text = string.Empty;

			public Actor2DMultiLineText()
				: base() {
				CenterPosition = CenterPosition.LeftUp;
			}

			public override void OnUpdate() {
				if (frameMax > frame) {
					frame++;
				}
			}

			public bool IsCompleted() {
				return frameMax == frame;
			}

			protected override void DrawActor() {
				if (font == null) {
					return;
				}
				if (Text == string.Empty) {
					return;
				}
				if (!IsShown) {
					return;
				}

				int textLength = 0;
				if (frameMax == 0) {
					textLength = Text.Length;
				}
				else {
					// The visible length scales with progress: 40 characters with frameMax 20 at
					// frame 5 show 10 characters, and frameMax 0 shows all of the text.
					textLength = (int)((float)Text.Length * (float)frame / (float)frameMax);
				}

				// 横
				int x = 2;
				// 縦
				int y = 2;

				int pen = 0;
				while (textLength > pen) {
					// 折り返し対応
					int lineLen = 1;
					while (textLength > pen + lineLen && Font.GetTextLength(Text.Substring(pen, lineLen)) < Width) {
						lineLen++;
						if (textLength > pen + lineLen && Text[pen + lineLen] == '\n') {
							lineLen++;
							break;
						}
					}
					string drawstr = Text.Substring(pen, lineLen);

					DrawText(new Vector2D(x, y),
						base.CenterOffset, base.CenterPosition,
						drawstr, Font.FontSize, Color, Font,
						DrawingPriority);
					// Lines are spaced by FontSize x 1.3, truncated, plus 2 px; for example, 25 px
					// for size 18.
					pen += lineLen;

					//改行
					y += (int)((float)Font.FontSize * 1.3f) + 2;
				}
			}
		}

		/// <summary>
		/// Crossfades between two stacked sprites: images[0] holds the outgoing image and images[1]
		/// the incoming one, and sprite events run one at a time in FIFO order.
		/// </summary>
		private class SpriteSet {
			public class SpriteEvent {
				public int Timer = 0;
				public Texture Image = null;
				public bool Fade = false;
				public bool IgnoreDisplaySize = false;
				public bool ChangingExpression = false;
			}

			const float speed = 20;

			Actor2DSprite[] images = new Actor2DSprite[2];
			SpriteEvent eventNow = null;
			int eventNum = 0;
			int eventNumFinished = 0;
			Queue<SpriteEvent> events = new Queue<SpriteEvent>();

			public SpriteSet(Scene2D scene, int baseDrawingPriority) {
				for (int i = 0; i < images.Length; ++i) {
					images[1] = new Actor2DSprite();
					images[i] = new Actor2DSprite();
					images[i].DrawingPriority = baseDrawingPriority;
					images[i].Color.A = 0;
					images[i].CenterPosition = CenterPosition.DownCenter;
					images[i].IsShown = false;
				}
				scene.AddActor(images[0]);
				scene.AddActor(images[1]);
			}

			public void Show() {
				images[0].IsShown = true;
				images[1].IsShown = true;
			}

			public void Hide() {
				images[0].IsShown = false;
				images[1].IsShown = false;
			}

			public Vector2D Position {
				get {
					return images[0].Position;
				}
				set {
					images[0].Position = value;
					images[1].Position = value;
				}
			}

			/// <summary>
			/// Sprite event numbers are handed out in order and finish in the same order, so a
			/// number is done once the finished count exceeds it.
			/// </summary>
			public bool IsCompleted(int num) {
				return eventNumFinished > num;
			}

			public int AddEvent(Texture image, bool fade, bool ignoreDisplaySize, bool asChangingExpression) {
				int ret = eventNum;
				SpriteEvent e = new SpriteEvent();
				e.Image = image;
				e.Fade = fade;
				e.IgnoreDisplaySize = ignoreDisplaySize;
				e.ChangingExpression = asChangingExpression;
				events.Enqueue(e);
				eventNum++;
				return ret;
			}

			/// <summary>
			/// Each tick advances the timer by 1, or by 3 while skipping, so a fade takes 20 frames
			/// or 7, and a non-fading event jumps straight to the end. Example: Timer 5 gives the
			/// incoming sprite alpha 0.25 and the outgoing one 0.75, unless ChangingExpression
			/// keeps the outgoing at 1. A null texture forces its sprite's alpha to 0.
			/// </summary>
			public void Update(bool skip) {
				if (eventNow != null) {
					eventNow.Timer += skip ? 3 : 1;
					if (!eventNow.Fade) {
						eventNow.Timer = (int)speed;
					}
					images[1].Color.A = eventNow.Timer / speed;
					if (eventNow.ChangingExpression) {
						images[0].Color.A = 1;
					}
					else {
						images[0].Color.A = 1 - eventNow.Timer / speed;
					}
					if (images[0].Texture == null) {
						images[0].Color.A = 0;
					}
					if (images[1].Texture == null) {
						images[1].Color.A = 0;
					}
					if (eventNow.Timer >= speed) {
						eventNow = null;
						eventNumFinished++;
					}
				}
				else if (events.Count > 0) {
					// Starting an event moves the incoming texture, alpha and scale into the
					// outgoing sprite and resets the incoming one; the timer first advances on the
					// next call.
					var e = events.Dequeue();
					images[0].Texture = images[1].Texture;
					images[0].Color.A = images[1].Color.A;
					images[1].Texture = e.Image;
					images[1].Color.A = 0;
					eventNow = e;
					images[0].Scale = images[1].Scale;
					images[1].Scale = new Vector2D(1, 1);
					// On an 800-wide display the incoming image is scaled by 800/960 and 480/576
					// unless the event sets IgnoreDisplaySize.
					if (Core.DisplaySize.X == 800 && !e.IgnoreDisplaySize) {
						images[1].Scale = new Vector2D(800 / 960f, 480f / 576f);
					}
				}
			}
		}

		/// <summary>
		/// Wraps one step-per-frame iterator. The enumerator is created here, but its body first
		/// runs on the first Update, and the Event is complete once MoveNext returns false.
		/// </summary>
		private class Event {
			public int EventID { get; private set; }
			public bool Barrior { get; private set; }

			IEnumerator<bool> update;

			public Event(int id, IEnumerable<bool> update, bool barrior) {
				EventID = id;
				this.update = update.GetEnumerator();
				Barrior = barrior;
			}

			public bool Update() {
				if (update == null) {
					return false;
				}
				else {
					if (update.MoveNext()) {
						return true;
					}
					else {
						update = null;
						return false;
					}
				}
			}

			public bool IsCompleted {
				get {
					return update == null;
				}
			}
		}
	}
}
