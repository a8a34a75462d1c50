/*
 * The story missions. DalteNia.Story.Story<number> are the ones the story menu starts (it adds the
 * number or chapter name to "DalteNia.Story.Story"); LotusCraft.Story.Story<number> are the same
 * missions under the names the developer menu uses.
 */
using LotusCraft.Common;

namespace DalteNia.Story
{
    /// <summary>
    /// Each class here only feeds StoryMission's constructor with a save key, a title (which
    /// becomes Name) and its dialogue lines. All behaviour, including the crystal bonus on Easy,
    /// the dialogue at the start of Play and the record of a win, comes from StoryMission.
    /// </summary>
    public class Story01 : StoryMission
    {
        /// <summary>
        /// With two dialogue lines, Description becomes the first one, because StoryMission takes
        /// dialogue[0] and falls back to the title only when the list is empty. On a win at
        /// difficulty 1, OnEnded writes "Clear" under "DalteNia.Prologue.01" and again under
        /// "DalteNia.Prologue.01.Normal". Two missions that shared a key would therefore mark each
        /// other cleared.
        /// </summary>
        public Story01()
            : base("DalteNia.Prologue.01", "プロローグ 第1話",
                "見張りが叫んだ。「見知らぬ旗が近づいてくる！」",
                "働き手にクリスタルを掘らせ、兵舎を建てて迎え撃て。")
        {
        }
    }

    public class Story02 : StoryMission
    {
        /// <summary>
        /// StoryMission.Play makes one ShowText call per string and waits until the UI reports that
        /// line completed before showing the next. Adding a third string here adds one more line
        /// for the player to click through before the condition text appears.
        /// </summary>
        public Story02()
            : base("DalteNia.Prologue.02", "プロローグ 第2話",
                "敵は退いたが、まだ諦めてはいない。",
                "先に動いて、敵の本拠地を落とせ。")
        {
        }
    }

    public class Story03 : StoryMission
    {
        public Story03()
            : base("DalteNia.Prologue.03", "プロローグ 第3話",
                "敵の最後の砦が見えてきた。",
                "ここを落とせば、しばしの平和が訪れる。")
        {
        }
    }

    /// <summary>
    /// Story04 to Story06 carry the White chapter's keys .01 to .03, so from here the number in the
    /// class name no longer matches the number in the save key. The fourth White mission is
    /// StoryWhite04 below.
    /// </summary>
    public class Story04 : StoryMission
    {
        public Story04()
            : base("DalteNia.White.01", "白の章 第1話",
                "白の勢力に新たな知らせが届いた。",
                "国境の向こうで軍勢が動いている。備えよ。")
        {
        }
    }

    public class Story05 : StoryMission
    {
        public Story05()
            : base("DalteNia.White.02", "白の章 第2話",
                "敵の斥候が村を荒らしている。",
                "戦士を鍛え、村を守り抜け。")
        {
        }
    }

    public class Story06 : StoryMission
    {
        public Story06()
            : base("DalteNia.White.03", "白の章 第3話",
                "敵の拠点の場所がわかった。",
                "研究を進め、鋭い一撃で打ち破れ。")
        {
        }
    }

    /// <summary>
    /// Its key "DalteNia.White.04" continues the pattern of the three missions before it. Its class
    /// name, though, takes the chapter-based form that the Red, Green, Blue and Black missions use.
    /// </summary>
    public class StoryWhite04 : StoryMission
    {
        public StoryWhite04()
            : base("DalteNia.White.04", "白の章 第4話",
                "すべての始まりの地で、最後の戦いが始まる。",
                "これが決戦だ。勝利をつかめ！")
        {
        }
    }

    /// <summary>
    /// The Red, Green, Blue and Black chapters pass dialogue that differs only in the chapter's
    /// colour word, but each mission has its own title and save key. Clearing a mission in one
    /// chapter therefore records nothing for the matching mission of another chapter.
    /// </summary>
    public class StoryRed01 : StoryMission
    {
        public StoryRed01()
            : base("DalteNia.Red.01", "赤の章 第1話",
                "赤の勢力が立ち上がった。",
                "まずは足元を固め、敵を退けよ。")
        {
        }
    }

    public class StoryRed02 : StoryMission
    {
        public StoryRed02()
            : base("DalteNia.Red.02", "赤の章 第2話",
                "赤の勢力に挑む者が現れた。",
                "兵舎を建て、戦士をそろえよ。")
        {
        }
    }

    public class StoryRed03 : StoryMission
    {
        public StoryRed03()
            : base("DalteNia.Red.03", "赤の章 第3話",
                "赤の勢力は敵の拠点を見つけた。",
                "総攻撃の時だ。")
        {
        }
    }

    public class StoryRed04 : StoryMission
    {
        public StoryRed04()
            : base("DalteNia.Red.04", "赤の章 第4話",
                "赤の章も終わりが近い。",
                "最後の敵を打ち倒せ！")
        {
        }
    }

    public class StoryGreen01 : StoryMission
    {
        public StoryGreen01()
            : base("DalteNia.Green.01", "緑の章 第1話",
                "緑の勢力が立ち上がった。",
                "まずは足元を固め、敵を退けよ。")
        {
        }
    }

    public class StoryGreen02 : StoryMission
    {
        public StoryGreen02()
            : base("DalteNia.Green.02", "緑の章 第2話",
                "緑の勢力に挑む者が現れた。",
                "兵舎を建て、戦士をそろえよ。")
        {
        }
    }

    public class StoryGreen03 : StoryMission
    {
        public StoryGreen03()
            : base("DalteNia.Green.03", "緑の章 第3話",
                "緑の勢力は敵の拠点を見つけた。",
                "総攻撃の時だ。")
        {
        }
    }

    public class StoryGreen04 : StoryMission
    {
        public StoryGreen04()
            : base("DalteNia.Green.04", "緑の章 第4話",
                "緑の章も終わりが近い。",
                "最後の敵を打ち倒せ！")
        {
        }
    }

    public class StoryBlue01 : StoryMission
    {
        public StoryBlue01()
            : base("DalteNia.Blue.01", "青の章 第1話",
                "青の勢力が立ち上がった。",
                "まずは足元を固め、敵を退けよ。")
        {
        }
    }

    public class StoryBlue02 : StoryMission
    {
        public StoryBlue02()
            : base("DalteNia.Blue.02", "青の章 第2話",
                "青の勢力に挑む者が現れた。",
                "兵舎を建て、戦士をそろえよ。")
        {
        }
    }

    public class StoryBlue03 : StoryMission
    {
        public StoryBlue03()
            : base("DalteNia.Blue.03", "青の章 第3話",
                "青の勢力は敵の拠点を見つけた。",
                "総攻撃の時だ。")
        {
        }
    }

    public class StoryBlue04 : StoryMission
    {
        public StoryBlue04()
            : base("DalteNia.Blue.04", "青の章 第4話",
                "青の章も終わりが近い。",
                "最後の敵を打ち倒せ！")
        {
        }
    }

    public class StoryBlack01 : StoryMission
    {
        public StoryBlack01()
            : base("DalteNia.Black.01", "黒の章 第1話",
                "黒の勢力が立ち上がった。",
                "まずは足元を固め、敵を退けよ。")
        {
        }
    }

    public class StoryBlack02 : StoryMission
    {
        public StoryBlack02()
            : base("DalteNia.Black.02", "黒の章 第2話",
                "黒の勢力に挑む者が現れた。",
                "兵舎を建て、戦士をそろえよ。")
        {
        }
    }

    public class StoryBlack03 : StoryMission
    {
        public StoryBlack03()
            : base("DalteNia.Black.03", "黒の章 第3話",
                "黒の勢力は敵の拠点を見つけた。",
                "総攻撃の時だ。")
        {
        }
    }

    public class StoryBlack04 : StoryMission
    {
        public StoryBlack04()
            : base("DalteNia.Black.04", "黒の章 第4話",
                "黒の章も終わりが近い。",
                "最後の敵を打ち倒せ！")
        {
        }
    }

}

namespace LotusCraft.Story
{
    /// <summary>
    /// These classes derive with no body, so each gets an implicit constructor that calls its
    /// DalteNia.Story base and carries the same save key, title and dialogue. A win started under
    /// either name writes the same save entries.
    /// </summary>
    public class Story01 : DalteNia.Story.Story01 { }
    public class Story02 : DalteNia.Story.Story02 { }
    public class Story03 : DalteNia.Story.Story03 { }
    public class Story04 : DalteNia.Story.Story04 { }
    public class Story05 : DalteNia.Story.Story05 { }
    public class Story06 : DalteNia.Story.Story06 { }
    public class StoryWhite04 : DalteNia.Story.StoryWhite04 { }
    public class StoryRed01 : DalteNia.Story.StoryRed01 { }
    public class StoryRed02 : DalteNia.Story.StoryRed02 { }
    public class StoryRed03 : DalteNia.Story.StoryRed03 { }
    public class StoryRed04 : DalteNia.Story.StoryRed04 { }
    public class StoryGreen01 : DalteNia.Story.StoryGreen01 { }
    public class StoryGreen02 : DalteNia.Story.StoryGreen02 { }
    public class StoryGreen03 : DalteNia.Story.StoryGreen03 { }
    public class StoryGreen04 : DalteNia.Story.StoryGreen04 { }
    public class StoryBlue01 : DalteNia.Story.StoryBlue01 { }
    public class StoryBlue02 : DalteNia.Story.StoryBlue02 { }
    public class StoryBlue03 : DalteNia.Story.StoryBlue03 { }
    public class StoryBlue04 : DalteNia.Story.StoryBlue04 { }
    public class StoryBlack01 : DalteNia.Story.StoryBlack01 { }
    public class StoryBlack02 : DalteNia.Story.StoryBlack02 { }
    public class StoryBlack03 : DalteNia.Story.StoryBlack03 { }
    public class StoryBlack04 : DalteNia.Story.StoryBlack04 { }
}
