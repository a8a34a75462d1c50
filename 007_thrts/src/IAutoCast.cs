/*
 * Runtime on/off state of one auto-cast; IBuilding.GetIAutoCastWithName hands one out.
 */
namespace thrts
{
    /// <summary>
    /// 自動実行能力の状態を扱います。
    /// </summary>
    public interface IAutoCast<IButtonHolder>
    {
        bool GetAutoCastState();
        bool IsEnable { get; set; }
        bool ToggleAutoCast();
    }
}
