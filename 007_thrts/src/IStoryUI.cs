/*
 * Declares the story-event screen contract: condition text, images and messages, pausing and
 * resuming the game, story-event mode, chat log lines, camera jumps, and button hooks and
 * visibility. LoadImage returns the int that ShowImage and ShowImageAsChangingExpression take as
 * imageID, so an image is loaded before it is shown.
 */
using System;

namespace thrts
{
	/// <summary>
	/// The later members alias the five base positions, so Center equals Front and OnMessage equals
	/// Back. A switch that lists both names of one pair will not compile, because they are
	/// duplicate case labels.
	/// </summary>
	public enum StoryUIImagePosition
	{
		Left,
		Front,
		Right,
		Back,
		Back2,
		// StoryUIでの呼び名
		LeftCenter = Left,
		Center = Front,
		RightCenter = Right,
		OnMessage = Back,
		OnMessageLeft = Back2,
	}

	public interface IStoryUI
	{
		/// <summary>
		/// 条件決定やクリア条件などの表示用のテキスト
		/// </summary>
		void ShowConditionText(string text);

		void Show();
		void Hide();
		/// <summary>
		/// 画像の読み込み
		/// </summary>
		int LoadImage(string path);
		int ShowImage(int imageID, 
			StoryUIImagePosition position, bool fade,
			bool ignoreDisplaySize = false, bool barrior=true);
		int ShowImageAsChangingExpression(
			int imageID, StoryUIImagePosition position, bool barrior=true);
		int ShowText(string text,bool barrior=true);
		bool IsCompleted(int eventID);

		void PauseGame();
		void ResumeGame();
		void StartStoryEventMode();
		void EndStoryEventMode();

		void AppendChatLogMessage(string iconPath, string playerName, Color playerNameColor, string text, Color textColor);

		void JumpScreenPosition(Vector3D fieldPosition);

		/// <summary>
		/// The where clause limits hooks to holder types that implement ITargetObject, such as
		/// IUnit or IBuilding.
		/// </summary>
		void RegisterHookButtonEvent<ButtonHolder>(ButtonParameter<ButtonHolder> button, Action act)
			where ButtonHolder : ITargetObject;
		void HideButton(IUnit unit, ButtonPosition column, ButtonPosition row);
		void HideButton(IBuilding unit, ButtonPosition column, ButtonPosition row);

		void ShowButton(IUnit unit, ButtonPosition column, ButtonPosition row);
		void ShowButton(IBuilding unit, ButtonPosition column, ButtonPosition row);
	}
}
