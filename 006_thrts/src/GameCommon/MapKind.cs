/*
 * Public enum naming the nine map kinds; Hakurei is the zero value.
 */
namespace thrts.GameCommon
{
    /// <summary>
    /// マップの種類
    /// </summary>
    public enum MapKind
    {
        Hakurei,
        Hitozato,
        MahouNoMori,
        Tenkai,
        Taiyou,
        Kyuuto_Senkai,
        Chikurin,
        YoukaiNoYama,
        Koumakan,
    }
}
