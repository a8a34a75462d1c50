/*
 * Defines RELEASEMODE and the command codes, stored as a byte, with every value from 0 to 29 given
 * explicitly so each name stays tied to the same byte even if members are reordered. Changing a
 * value changes what that byte means to any code reading it. Unit and Building commands follow a
 * parallel pattern of select, cancel, button variants and an autocast toggle.
 */
#define RELEASEMODE // リリースモード規定値


namespace thrts.Network
{
    enum CommandType : byte // 留意させて下さい
    {
        None = 0,
        Chat = 1,

        Flare = 2,

        Unit_SelectPosition = 3,
        Unit_SelectObject = 4,

        Unit_StayCansel = 5,
        Unit_StayCanselAll = 6,
        Unit_Stop = 7,
        Unit_StartBuilding = 8,

        // 施設などを設置するコマンド(ネットワーク送信用)
        Unit_Button = 9,
        Unit_Button_Position = 10,
        Unit_Button_Object = 11,
        Unit_Button_ObjectOrPlace = 12,

        // オートキャストのオンオフ
        Unit_Button_AutoCast = 13,

        Building_StartBuilding = 14,
        // 建物用のコマンド
        Building_Button = 15,
        Building_Button_Position = 16,
        Building_Button_Object = 17,
        Building_Button_ObjectOrPlace = 18,
        Building_Button_Order = 19,

        // オートキャストのオンオフ
        Building_Button_AutoCast = 20,


        Building_SelectPosition = 21,
        Building_SelectObject = 22,
        Building_StayCansel = 23,
        Building_StayCanselAll = 24,
        Building_QueueCansel = 25,

        GiveUp = 26,
        StartGiveUpVote = 27,
        Cheat = 28,
        BombButton = 29,
    }
}
