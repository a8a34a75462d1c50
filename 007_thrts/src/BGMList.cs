namespace thrts
{
    /// <summary>
    /// BGMの番号
    /// </summary>
    public enum BGMList : int
    {
        /// <summary>
        /// なし
        /// </summary>
        None = 0,
        //ステージ１：博麗神社
        Battle_Hakurei = 1,
        //ステージ２：魔法の森入口
        Battle_MahouNoMori = 2,
        //ステージ３：人里
        Battle_Hitozato =3,
        //ステージ４：天界
        Battle_Tenkai = 4,
        //ステージ５：太陽の畑
        Battle_TaiyouNoHatake = 5,
        //ステージ６：仙界
        Battle_Senkai = 6,
        //ステージ７：迷いの竹林
        Battle_Chikurin =7,
        //ステージ８：妖怪の山
        Battle_YoukaiNoYama = 8,
        //ステージ９：紅魔館
        Battle_Kouma = 9,
        //ステージ１０：月面都市
        Battle_Kyuuto = 10,
        //ステージ１１：人里・夜
        Battle_HitozatoYoru = 11,
        //ステージ１２：無限回廊入口
        Battle_MugenkanGate = 12,

        //ストーリー１：門出
        Boushuen_Story1 = 21,
        //ストーリー２：取材
        Boushuen_Story2 = 22,
        //ストーリー３：
        Boushuen_Story3 = 23,

        //勝利ファンファーレ
        Boushuen_Win = 24,
        //敗北ファンファーレ
        Boushuen_Lose = 25
    }
}
