/*
 * Screen modes, including an observer mode and two story modes; Normal is the zero default.
 */
namespace thrts.Game
{
    /// <summary>
    /// ゲームのモードです。
    /// modeという語は必ずインスタンス化されたデータを指しています。
    /// </summary>
    enum ScreenMode
    {
        Normal,
        Menue,
        BattleResult,

        Observer,


        // ストーリーモード
        StoryConversation,
        StoryEventMode,
    }
}
