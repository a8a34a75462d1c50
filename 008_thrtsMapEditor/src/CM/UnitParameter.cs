/*
 * Wraps a script unit parameter so that lists show it by Name through ToString.
 */
namespace thrtsMapEditor.CM
{
  public class UnitParameter
  {
    public thrts.UnitParameter Parameter
    {
      get;
      private set;
    }

    /// <summary>
    /// インスタンスを生成
    /// </summary>
    public UnitParameter(thrts.UnitParameter param)
    {
      this.Parameter = param;
    }

    public override string ToString()
    {
      return this.Parameter.Name;
    }
  }
}
