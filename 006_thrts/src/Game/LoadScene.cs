/*
 * Shows a loading screen while a loading coroutine, passed in as an IEnumerable<object>, is
 * stepped forward a few times per frame. OnFirstUpdate loads the spinner texture and adds one
 * FactionInformation actor per non-neutral faction, except in one mission mode where it returns
 * early. OnUpdated advances the coroutine; once it ends, it calls the EndLoading handlers,
 * vanishes the scene and clears NowLoading, and OnDestruct disposes the enumerator. OnDraw
 * animates the spinner from the count of completed steps and writes the VS and map captions, while
 * each FactionInformation draws a player panel in one- or two-team games.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
using thrts.Scene;

namespace thrts.Game
{
    using Vector2D = umw.Vector2D;
    using CenterPosition = umw.CenterPosition;
    using Color = umw.Color;
    using AlphaBlend = umw.AlphaBlend;
    using RectF = umw.RectF;
    /// <summary>
    /// ゲーム開始前のロード用のシーンです。微小スレッドが動いている間、このシーンを描画します。
    /// </summary>
    class LoadScene : Scene2D
    {
        #region フィールド

        /// <summary>
        /// ロードしている間、画面に表示させるテクスチャー
        /// </summary>
        Texture loadTexture;

        /// <summary>
        /// 実行したい処理を書いたメソッド
        /// </summary>
        IEnumerator<object> microThread;

        /// <summary>
        /// ゲームの進行したフレーム数(ロードバーの進捗に使います。ダサい名前ですみません)
        /// </summary>
        int loadingFrame;

        /// <summary>
        /// 微小スレッドが終了した時に呼ばれるイベント
        /// </summary>
        Action endLoading;

        /// <summary>
        /// 選択画面の選択情報に使うワールドの情報
        /// </summary>
        World world;

        /// <summary>
        /// 選択画面の拠点情報に使うミッションの情報
        /// </summary>
        Mission mission;

        /// <summary>
        /// 選択画面の文字情報に使うフォント
        /// </summary>
        Font font;

        #endregion

        #region プロパティ

        /// <summary>
        /// ロード中。
        /// </summary>
        public bool NowLoading { get; private set; }

        /// <summary>
        /// 「ロード終了時に発生するイベント。」
        /// </summary>
        public event Action EndLoading
        {
            // Handlers are combined into the private delegate, which the constructor seeds with an
            // empty lambda so that invoking it never needs a null check.
            add { this.endLoading += value; }
            remove { this.endLoading -= value; }
        }

        /// <summary>
        /// Map name captured once in the constructor and shown under the VS caption on every draw.
        /// </summary>
        string mapName = String.Empty;

        #endregion

        /// <summary>
        /// コンストラクタです。ロード処理は、微小スレッドを使って、Update処理と並列に動かします。微小スレッドは、MicroThreadExtention.cs に XMLコメントつきで説明がありますので、そちらをご参照ください。
        /// </summary>
        /// <param name="microThread"> ロード処理を書いた微小スレッド </param>
        /// <param name="world"> 選択情報の表示に使うワールド。</param>
        public LoadScene(IEnumerable<object> microThread, World world)
            : base(false)
        {
            //プロパティを "ロード中" で初期化。
            this.NowLoading = true; 

            //引数で受け取った IEnumerable<object> から IEnumerator<object> を取得。
            this.microThread = microThread.GetEnumerator();

            //メージカウントを0に初期化
            this.loadingFrame = 0;

            //空のメソッドで初期化
            this.endLoading = () => { };

            // The world must be non-null: its mission and map are read here, and the mission's
            // mode later decides whether player panels and captions appear.
            this.world = world;
            this.mission = world.Mission;
            mapName = world.Map_.Name;

            font = GraphicsManager.CreateFont("System/Font/Font.sff");
        }

        /// <summary>
        /// 最初のUpdate処理でのみ行われる初期化です。ここでテクスチャーを置き、表示位置を調整しています。
        /// </summary>
        public override void OnFirstUpdate()
        {
            base.OnFirstUpdate();

            // The spinner sheet is loaded before the early return below, so it is loaded in every
            // mission mode.
            this.loadTexture = Utls.LoadTextureDDSorPNG("System/Loading/loading");

            if (mission.Mode == MissionMode.Twitter)
            {
                return;
            }

            // One panel actor per non-neutral faction; neutral factions get no panel, and
            // FactionInformation's own team counting also leaves them out of its team list.
            foreach (Faction faction in world.Factions_)
            {
                if (!faction.IsNeutral)
                {
                    FactionInformation factionInformation = new FactionInformation(world, faction);
                    AddActor(factionInformation);
                }
            }
        }

        /// <summary>
        /// 毎フレーム更新ごとに呼ばれるメソッドです。1フレームにつき最大10回、微小スレッドを進めます。
        /// </summary>
        public override void OnUpdated()
        {
            base.OnUpdated();

            // At most ten coroutine steps run per frame: a coroutine of 25 steps makes 10, 10 and
            // then 5 successful MoveNext calls, and its end handling runs on that third frame.
            for (int i = 0; i < 10; i++)
            {
                //実行したい処理を移動
                if (this.microThread.MoveNext())
                {
                    // Counts completed steps, not frames; OnDraw turns this count into the spinner
                    // cell.
                    loadingFrame++;
                }
                else
                {
                    //実行したい処理がなくなったら、EndLoadingデリゲートを実行
                    this.endLoading();
                    
                    //自分がInvisibleメソッドを呼ばれたときと同様に、自分が見えなくなるイベントを発生させます
                    this.BeVanished(); 

                    //プロパティを "ロード完了"に書き換え
                    this.NowLoading = false; 

                    // Stops stepping for this frame once the coroutine is exhausted.
                    break;
                }
            }
        }

        /// <summary>
        /// シーンが破棄されるときに呼ばれるメソッドです。微小スレッドのDispose処理を行います。
        /// </summary>
        public override void OnDestruct()
        {
            base.OnDestruct();

            // Disposing the enumerator runs any pending finally blocks of the iterator method if
            // the scene is torn down before loading completes.
            this.microThread.Dispose();
        }

        /// <summary>
        /// 描画のたびに呼ばれるメソッドです。
        /// </summary>
        public override void OnDraw()
        {
            base.OnDraw();

            // The spinner is anchored by its lower-right corner 50 pixels in from the screen's
            // lower-right edge. The source rectangle picks one 32x32 cell from a vertical strip of
            // eight: with loadingFrame 13, 13 % 8 = 5 selects the cell starting at y = 160.
            this.DrawRectangle(
                 //ロードバーの描画位置。
                 new Vector2D(Core.DisplaySize.X - 50, Core.DisplaySize.Y - 50),

                 //ロードバーの大きさ。
                 Vector2D.Zero,

                 //座標系
                 CenterPosition.RightDown,

                 //回転。
                 0,

                 //拡大
                 new Vector2D(1, 1),

                 //描画する範囲
                 new RectF(0, 32 * (loadingFrame % 8), 32, 32),

                 //書くテクスチャー
                 this.loadTexture,

                 new Color[]
                 {
                     Color.White,
                     Color.White,
                     Color.White,
                     Color.White
		         },

		         AlphaBlend.Transparent,

                 0);

            // Captions are skipped in the same mission mode that gets no player panels.
            if (mission.Mode != MissionMode.Twitter)
            {
                //VS文字と"マップ"inの文字を描画
                const int VS_STI = 20;
                // The VS caption sits 50 pixels above the screen centre and the map caption
                // exactly at the centre; both fonts are created inside the draw call.
                this.DrawText(new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y / 2 - 50), "VS", GraphicsManager.CreateFont("System/Font/FontOutline18.sff"), CenterPosition.Center, VS_STI);

                const int IN_STI = 20;
                this.DrawText(new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y / 2), "in " + mapName, GraphicsManager.CreateFont("System/Font/Font16.sff"), CenterPosition.Center, IN_STI);
            }
        }

        /// <summary>
        /// 選択画面写真の表示を司るクラス
        /// </summary>
        private class FactionInformation : Actor2D
        {
            #region フィールド

            /// <summary>
            /// ワールド
            /// </summary>
            World world;

            /// <summary>
            /// 本国
            /// </summary>
            Faction faction;

            /// <summary>
            /// 文字情報に使うフォント
            /// </summary>
            Font font;

            /// <summary>
            /// チーム数
            /// </summary>
            int teamCount;

            /// <summary>
            /// この本国が所属するチーム
            /// </summary>
            int team;

            /// <summary>
            /// チーム内のインデックス
            /// </summary>
            int indexInTeam;

            /// <summary>
            /// どちらかのチームの人数
            /// </summary>
            int teamMemberCount;

            /// <summary>
            /// 本国の画像
            /// </summary>
            Texture factionImg;

            /// <summary>
            /// 白色画像(半透明の白色画像を描画することで背景半透明を表現しています)
            /// </summary>
            Texture white = Utls.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + Core.DisplaySize.X + "/workforce_white_m");

            /// <summary>
            /// ランダム本国の画像
            /// </summary>
            Texture randomFaction = Utls.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + Core.DisplaySize.X + "/workforce_random_m");


            /// <summary>
            /// ランダムボムの画像
            /// </summary>
            Texture randomBomb = Utls.LoadTextureDDSorPNG("System/Bomb/bomb_random");

            /// <summary>
            /// ボムの画像
            /// </summary>
            Dictionary<string, Texture> bombNameToImage = new Dictionary<string, Texture>();

            #endregion

            /// <summary>
            /// Preloads one selection image for each non-null bomb, keyed by the full type name of
            /// the bomb's parameter object; OnDraw builds its lookup keys the same way.
            /// </summary>
            public FactionInformation(World world, Faction faction)
            {
                this.world = world;
                this.faction = faction;
                foreach (Bomb item in faction.Bombs)
                {
                    if (item != null)
                        this.bombNameToImage.Add(item.Parameter.GetType().FullName, Utls.LoadTextureDDSorPNG(item.Parameter.ImageOnSelection));
                }
            }

            /// <summary>
            /// ゲームスタート時に呼ばれ、初期化処理をします。(位置が毎回固定なので、Constractorではなくこちらで行っております。)
            /// </summary>
            public override void OnStart()
            {
                font = GraphicsManager.CreateFont("System/Font/Font.sff");

                //チーム数と各チームのメンバー数を数える処理、自分がどこのチームのどこの位置か数える処理を行う。
                var f = world.Factions_.Where(a => a.IsNeutral == false);
                // The team list holds the distinct teams of non-neutral factions in ascending
                // order. Non-neutral factions on teams 3, 1 and 3 give [1, 3], so teamCount is 2,
                // and a faction on team 3 gets team index 1, which OnDraw places in the right-hand
                // column.
                var teamNum = f.Select(a => a.Team).Distinct().OrderBy(a => a).ToArray();
                teamCount = teamNum.Count();
                // Counts over all factions, neutral ones included, unlike the team list above.
                teamMemberCount = world.Factions_.Where(a => a.Team == faction.Team).Count();
                // The faction's own team is always in the sorted list, since panels are created
                // only for non-neutral factions, so First finds a match.
                team = teamNum.Select((v, i) => Tuple.Create(v, i)).Where(a => a.Item1 == faction.Team).First().Item2;
                // Position of this faction among the world's factions of the same team, in world
                // order; each step moves its panel 160 pixels down.
                indexInTeam = world.Factions_.Where(a => a.Team == faction.Team).Select((v, i) => Tuple.Create(v, i)).Where(a => a.Item1 == faction).First().Item2;

                //本国がランダムでなければ、本国の画像を用意
                if (faction.IsRandom == false)
                {
                    // A screen width of exactly 1280 selects the large portrait and every other
                    // width uses the 800 variant; a random faction loads no portrait and OnDraw
                    // shows the shared random image instead.
                    if (Core.DisplaySize.X == 1280)
                    {
                        this.factionImg = Utls.LoadTextureDDSorPNG(faction.Parameter.ImageOnSelection1280);
                    }
                    else
                    {
                        this.factionImg = Utls.LoadTextureDDSorPNG(faction.Parameter.ImageOnSelection800);
                    }
                }

            }

            /// <summary>
            /// 毎フレームごと呼ばれる処理。
            /// </summary>
            public override void OnDraw()
            {
                //チーム数が2以下の時に処理を行う(混戦の場合は、表示しない)。
                if (teamCount == 1 || teamCount == 2)
                {
                    // Chooses the random image for a random faction, else the loaded portrait,
                    // else null, in which case no portrait is drawn.
                    Texture img = null;
                    if (faction.IsRandom == true)
                    {
                        img = randomFaction;
                    }
                    else if (factionImg != null)
                    {
                        img = factionImg;
                    }

                    //ボムの画像を取る
                    string[] bombImageNames = new string[] { "", "", "" };
                    // Up to three bomb slots: an empty string marks a slot with no icon,
                    // "random_bomb" selects the shared random icon, and anything else is a
                    // bombNameToImage key; bombs beyond the third are not shown.
                    for (int i = 0; i < Math.Min(bombImageNames.Length, faction.Bombs.Length); i++)
                    {
                        if (faction.Bombs[i] != null)
                        {
                            if (faction.Bombs[i].IsRandom)
                                bombImageNames[i] = "random_bomb";
                            else
                                bombImageNames[i] = faction.Bombs[i].Parameter.GetType().FullName;
                        }
                    }

                    // Team index 0 is the left column: the frame's top-left corner is at (40, 40 +
                    // 160 * indexInTeam), so the third member, at index 2, starts at y = 360.
                    if (team == 0)
                    {
                        //左端チームのとき
                        Texture frame_Left = Utls.LoadTextureDDSorPNG("System\\BattleSetting\\SelectWorkforce\\" + Core.DisplaySize.X + "\\window_player");
                        DrawRectangle(new Vector2D(40, 40 + 160 * indexInTeam), frame_Left, null, CenterPosition.LeftUp, 0, null, null, new Color[] { Color.White, Color.White, Color.White, Color.White }, AlphaBlend.Transparent, 5);

                        //ボム画像描画
                        for (int i = 0; i < 3; i++)
                        {
                            if (bombImageNames[i] != "")
                            {
                                int x = 0;
                                int y = 0;
                                Vector2D scl = new Vector2D(0, 0);
                                // At width 1280 the icons sit at x = 196, start 22 pixels below
                                // the frame top and step 38 pixels at scale 0.65; at any other
                                // width x = 170, the offset is 20, the step 30 and the scale 0.5.
                                if (Core.DisplaySize.X == 1280)
                                {
                                    x = 196;
                                    y = 40 + 160 * indexInTeam + 22 + i * 38;//62 100 138
                                    scl = new Vector2D(0.65f, 0.65f);
                                }
                                else
                                {
                                    x = 170;
                                    y = 40 + 160 * indexInTeam + 20 + i * 30;//60 90 120
                                    scl = new Vector2D(0.5f, 0.5f);
                                }

                                Texture bomb_texture = null;
                                // The random sentinel is checked before the dictionary; a name
                                // with no dictionary entry leaves the texture null.
                                if (bombImageNames[i] == "random_bomb")
                                    bomb_texture = randomBomb;
                                else if (bombNameToImage.ContainsKey(bombImageNames[i]))
                                    bomb_texture = bombNameToImage[bombImageNames[i]];
                                DrawRectangle(new Vector2D(x, y), bomb_texture, null, CenterPosition.LeftUp, 0, scl, null, new Color[] { Color.White, Color.White, Color.White, Color.White }, AlphaBlend.Transparent, 6);
                            }
                        }

                        //各種文字情報表示
                        DrawText(new Vector2D(50, 50 + 160 * indexInTeam), faction.PlayerName, font, CenterPosition.LeftUp, 20);

                        // The name text and portrait sit 10 pixels right of and below the frame
                        // corner, with the portrait 20 pixels under the name.
                        if (img != null)
                        {
                            DrawRectangle(new Vector2D(50, 50 + 160 * indexInTeam + 20), img, null, CenterPosition.LeftUp, 0, null, null, new Color[] { Color.White, Color.White, Color.White, Color.White }, AlphaBlend.Transparent, 10);
                        }
                        // The account name, prefixed with "@", and the rank go directly under the
                        // frame, placed by the frame texture's height, with the rank 100 pixels to
                        // the right; each is skipped when its string is empty.
                        if (faction.TwitterName != String.Empty)
                        {
                            DrawText(new Vector2D(50, 40 + 160 * indexInTeam + frame_Left.Size.Y), "@" + faction.TwitterName, font, CenterPosition.LeftUp, 20);
                        }
                        if (faction.AutomatchRank != String.Empty)
                        {
                            DrawText(new Vector2D(150, 40 + 160 * indexInTeam + frame_Left.Size.Y), faction.AutomatchRank, font, CenterPosition.LeftUp, 20);
                        }


                    }
                    // Team index 1 mirrors the left layout in a column starting 260 pixels from
                    // the right edge; with more than two teams, neither branch is reached.
                    if (team == 1)
                    {
                        //右端チームのとき
                        Texture frame_Right = Utls.LoadTextureDDSorPNG("System\\BattleSetting\\SelectWorkforce\\" + Core.DisplaySize.X + "\\window_player");
                        DrawRectangle(new Vector2D(Core.DisplaySize.X - 260, 40 + 160 * indexInTeam), frame_Right, null, CenterPosition.LeftUp, 0, null, null, new Color[] { Color.White, Color.White, Color.White, Color.White }, AlphaBlend.Transparent, 5);

                        //ボム画像描画
                        for (int i = 0; i < 3; i++)
                        {
                            if (bombImageNames[i] != "")
                            {
                                int x = 0;
                                int y = 0;
                                Vector2D scl = new Vector2D(0, 0);
                                if (Core.DisplaySize.X == 1280)
                                {
                                    // Icons start 156 pixels into the right frame at width 1280 (x
                                    // = 1176) and 130 pixels in otherwise (x = 670 at width 800).
                                    x = Core.DisplaySize.X - 260 + 156;
                                    y = 40 + 160 * indexInTeam + 22 + i * 38;//62 100 138
                                    scl = new Vector2D(0.65f, 0.65f);
                                }
                                else
                                {
                                    x = Core.DisplaySize.X - 260 + 130;
                                    y = 40 + 160 * indexInTeam + 20 + i * 30;//60 90 120
                                    scl = new Vector2D(0.5f, 0.5f);
                                }

                                Texture bomb_texture = null;
                                if (bombImageNames[i] == "random_bomb")
                                    bomb_texture = randomBomb;
                                else if (bombNameToImage.ContainsKey(bombImageNames[i]))
                                    bomb_texture = bombNameToImage[bombImageNames[i]];
                                DrawRectangle(new Vector2D(x, y), bomb_texture, null, CenterPosition.LeftUp, 0, scl, null, new Color[] { Color.White, Color.White, Color.White, Color.White }, AlphaBlend.Transparent, 6);
                            }
                        }

                        //各種文字情報表示
                        DrawText(new Vector2D(Core.DisplaySize.X - 250, 50 + 160 * indexInTeam), faction.PlayerName, font, CenterPosition.LeftUp, 20);

                        if (img != null)
                        {
                            // The portrait sits 12 pixels inside the right frame, 2 pixels further
                            // right than the name text above it.
                            DrawRectangle(new Vector2D(Core.DisplaySize.X - 248, 50 + 160 * indexInTeam + 20), img, null, CenterPosition.LeftUp, 0, null, null, new Color[] { Color.White, Color.White, Color.White, Color.White }, AlphaBlend.Transparent, 10);
                        }
                        if (faction.TwitterName != String.Empty)
                        {
                            // Same layout as the left column: the account name under the frame and
                            // the rank 100 pixels to its right.
                            DrawText(new Vector2D(Core.DisplaySize.X - 260, 40 + 160 * indexInTeam + frame_Right.Size.Y), "@" + faction.TwitterName, font, CenterPosition.LeftUp, 20);
                        }
                        if (faction.AutomatchRank != String.Empty)
                        {
                            DrawText(new Vector2D(Core.DisplaySize.X - 260 + 100, 40 + 160 * indexInTeam + frame_Right.Size.Y), faction.AutomatchRank, font, CenterPosition.LeftUp, 20);
                        }
                    }



                }
            }

        }

    }
}
