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
        Boushuen_Lose = 25,

        // ゲーム（GameCommon/BGM）での呼び名
        NONE = None,
        HAKUREI = Battle_Hakurei,
        MAHOU = Battle_MahouNoMori,
        HITOZATO = Battle_Hitozato,
        TENKAI = Battle_Tenkai,
        TAIYO = Battle_TaiyouNoHatake,
        SENKAI = Battle_Senkai,
        CHIKURIN = Battle_Chikurin,
        YOUKAI = Battle_YoukaiNoYama,
        KOUMA = Battle_Kouma,
        KYOUTO = Battle_Kyuuto,
        HITOZATO_NIGHT = Battle_HitozatoYoru,
        MUGENKAN_GATE = Battle_MugenkanGate,
        STORY_1 = Boushuen_Story1,
        STORY_2 = Boushuen_Story2,
        STORY_3 = Boushuen_Story3,
        WIN = Boushuen_Win,
        LOSE = Boushuen_Lose,

        // マップエディタでの呼び名（表示名で対応）
        StageAI_1_Hakurei = Battle_Hakurei,
        StageAI_2_Jinzato = Battle_Hitozato,
        StageAI_3_Makai = Battle_MahouNoMori,
        StageAI_4_Takebayashi = Battle_Chikurin,
        StageAI_5_Kyuto = Battle_Kyuuto,
        StageAI_6_Senkai = Battle_Senkai,
        StageAI_7_Yokainoyama = Battle_YoukaiNoYama,
        StageAI_8_Tainohatake = Battle_TaiyouNoHatake,
        StageAI_9_Tenkai = Battle_Tenkai,
        StageAI_10_Kouakan = Battle_Kouma,
        StageAI_11_Jinzato_night = Battle_HitozatoYoru,
        StageAI_12_Mutounofu = Battle_MugenkanGate,
        Talk_1_Unshiyoshinen = Boushuen_Story1,
        Talk_2_Unshiyoshinen = Boushuen_Story2,
        Talk_3_Unshiyoshinen = Boushuen_Story3,
        Win_Unshiyoshinen = Boushuen_Win,
        Lose_Unshiyoshinen = Boushuen_Lose
    }
}
