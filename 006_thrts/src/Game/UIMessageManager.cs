/*
 * Builds four message actors (the log, the chat log, a centered UI message and the button
 * description) and adds each of them to the scene. After construction, every public method only
 * forwards to one of these actors.
 */
using System;
using System.Collections.Generic;
using umw;

namespace thrts.Game
{
	using Vector2D = umw.Vector2D;
	using CenterPosition = umw.CenterPosition;
	using Color = umw.Color;
	using AlphaBlend = umw.AlphaBlend;
	using RectF = umw.RectF;
	/// <summary>
	/// ログメッセージのスキンの管理
	/// </summary>
	class UIMessageManager : Actor2D
	{
		private readonly LogMessageManager logMessageManager;
		private readonly ChatLogMessageManager chatMessageManager;
		private readonly UIMessageActor uiMessage;
		private readonly UIButtonMessageActor buttonMessageManager;

		/// <summary>
		/// ログメッセージのスキンの管理
		/// </summary>
		/// <param name="font">フォント</param>
		/// <param name="scene">Scene</param>
		public UIMessageManager(Font font, Scene2D scene, int drawingPriority)
		{
			// The same drawing priority is applied to this actor and to all four children, so they
			// draw at a single layer.
			DrawingPriority = drawingPriority;
			logMessageManager = new LogMessageManager(font) { DrawingPriority = drawingPriority };
			// The chat log is placed at Y = 150. The center message sits horizontally at the
			// middle of the display and 100 units below its vertical middle.
			chatMessageManager = new ChatLogMessageManager(font) { DrawingPriority = drawingPriority, Position = new Vector2D(0, 150) };
			uiMessage = new UIMessageActor(new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y / 2 + 100), font) { DrawingPriority = drawingPriority };
			buttonMessageManager = new UIButtonMessageActor(font) { DrawingPriority = drawingPriority };
			// Each child is added to the scene separately, so the scene updates and draws them;
			// this manager keeps references only to forward calls.
			scene.AddActor(logMessageManager);
			scene.AddActor(chatMessageManager);
			scene.AddActor(uiMessage);
			scene.AddActor(buttonMessageManager);
		}

		public void EnqueueLogMessage(string message, Color color)
		{
			logMessageManager.EnqueueMessage(message, color);
		}

		public void EnqueueLogMessage(ColorTextLine colorTextLine)
		{
			logMessageManager.EnqueueMessage(colorTextLine);
		}

		public void EnqueueChatMessage(string iconPaht, string playerName, Color playerNameColor, string message, Color messageColor)
		{
			chatMessageManager.EnqueueMessage(iconPaht, playerName, playerNameColor, message, messageColor);
		}

		public void ChangeButtonDescriptionText(IList<ColorTextLine> colorTexts)
		{
			buttonMessageManager.ChangeText(colorTexts);
		}

		/// <summary>
		/// Hands back the IDisposable returned by AppendMessage unchanged; what disposing it does
		/// is decided by that actor.
		/// </summary>
		public IDisposable ShowUICenterMessage(IEnumerable<ColorTextLine> text)
		{
			return uiMessage.AppendMessage(text);
		}

		public IDisposable ShowUICenterMessage(params ColorTextLine[] text)
		{
			return uiMessage.AppendMessage(text);
		}

		public void ClearUICenterMessage()
		{
			uiMessage.ClearAllMessage();
		}

	}

}
