/*
 * Scene shown while waiting for disconnected clients to reconnect. The constructor loads textures
 * and the click sound for the current display width. StartScene must then be called with the world
 * to build the actors, because OnUpdating reads the state sprites it creates. Each faction with a
 * known colour gets an icon, a frame and a connection-state sprite laid out in a grid. Every
 * update sets each state sprite to the connected or disconnected texture by matching timed-out
 * client IDs against faction indexes. The ignore button disables the buttons, detaches the
 * timed-out clients and removes the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using umw;
using thrts.Actor;
using thrts.Game;
using thrts.Extention;
using thrts.Network;

namespace thrts.Scene
{
    using Utl = thrts.Game.Utls;
    using umw;
    /// <summary>
    /// 通信待ち画面
    /// </summary>
    class VSWaitReconnection : Scene2D
    {
        #region コンストラクタ・リソース読み込み

        /// <summary>
        /// The scene and ignore button use drawingPrioirty. SetActor repeats these values as the
        /// literals 30, 29 and 28 for icons and state sprites, frames, and the background.
        /// </summary>
        const byte drawingPrioirty = 30;
        const byte windowPriority = 29;
        const byte backgroundPriority = 28;

        //ワークフォースぽ
        Texture workforce_white;
        Texture workforce_red;
        Texture workforce_green;
        Texture workforce_blue;
        Texture workforce_black;

        Texture window_player;

        /// <summary>
        /// ワークフォースぽ
        /// </summary>
        Actor2DSprite[] factionActors;
        /// <summary>
        /// ワークフォースぽ枠
        /// </summary>
        Actor2DSprite[] factionWindowActors;

        Texture ignore;
        Texture ignore_over;
        ImageButtonActor ignoreActor;

        /// <summary>バトル待機画面システムの背景</summary>
        Texture background;
        Actor2DSprite backgroundActor;

        //切断したかどうかのテクスチャ
        Texture connect_state;
        Texture disconnect_state;
        Actor2DSprite[] stateActors;

        //クリック音
        umw.StaticSound clickSound;

        /// <summary>
        /// Only the display width selects the texture folders. Building the actors waits for
        /// StartScene.
        /// </summary>
        public VSWaitReconnection(IWorld _world)
            : base(false)
        {
            string windowSizeX = Core.DisplaySize.X.ToString();
            string windowSizeY = Core.DisplaySize.Y.ToString();

            this.LoadResource(windowSizeX, windowSizeY);

            Priority = drawingPrioirty;
        }

        /// <summary>
        /// Every texture path ends in a folder named after the width, so each supported width needs
        /// its own asset set.
        /// </summary>
        void LoadResource(string windowSizeX, string windowSizeY)
        {
            #region 勢力クリックの登録
            ignore = Utl.LoadTextureDDSorPNG(
                "System/BattleWaitReconnection/" + windowSizeX + "/ignore");
            ignore_over = Utl.LoadTextureDDSorPNG(
                "System/BattleWaitReconnection/" + windowSizeX + "/ignore_over");
            #endregion
            #region ワークフォースぽ
            window_player = Utl.LoadTextureDDSorPNG(
                "System/BattleSetting/SelectWorkforce/" + windowSizeX + "/window_player");
            workforce_white = Utl.LoadTextureDDSorPNG(
                "System/BattleSetting/SelectWorkforce/" + windowSizeX + "/workforce_white");
            workforce_red = Utl.LoadTextureDDSorPNG(
                "System/BattleSetting/SelectWorkforce/" + windowSizeX + "/workforce_red");
            workforce_green = Utl.LoadTextureDDSorPNG(
                "System/BattleSetting/SelectWorkforce/" + windowSizeX + "/workforce_green");
            workforce_blue = Utl.LoadTextureDDSorPNG(
                "System/BattleSetting/SelectWorkforce/" + windowSizeX + "/workforce_blue");
            workforce_black = Utl.LoadTextureDDSorPNG(
                "System/BattleSetting/SelectWorkforce/" + windowSizeX + "/workforce_black");
            #endregion
            //背景
            background = Utl.LoadTextureDDSorPNG(
                "System/BattleWaitReconnection/" + windowSizeX + "/background");
            //クリック音
            this.clickSound = SoundManager.CreateStaticSound(
                "System/SoundEffect/Click.wav", 16, 1.0f, false);

            #region 切断しているかどうかのテクスチャ
            connect_state = Utl.LoadTextureDDSorPNG(
                "System/BattleWaitReconnection/" + windowSizeX + "/connet_state");
            disconnect_state = Utl.LoadTextureDDSorPNG(
                "System/BattleWaitReconnection/" + windowSizeX + "/disconnet_state");
            #endregion
        }

        
        void SetActor(IWorld world, string windowSizeX, string windowSizeY)
        {
            ignoreActor = new ImageButtonActor(ignore, ignore_over);
            ignoreActor.DrawingPriority = drawingPrioirty;
            // At width 1280 the ignore button sits at (500, 600). Every other width places it at
            // (300, 300).
            if(windowSizeX == "1280")
            {
                ignoreActor.Position.X = 253 + 247;
                ignoreActor.Position.Y = 276 + 324;
            }
            else
            {
                ignoreActor.Position.X = 300;
                ignoreActor.Position.Y = 300;
            }
            ignoreActor.MouseDown += () =>
            {
                // Buttons are disabled before returning so no button reacts to further clicks
                // while the scene vanishes.
                SetButtonEnabled(false);
                this.ReturnScene();
            };
            ignoreActor.MouseDownSoundEffect = clickSound;
            this.AddActor(ignoreActor);


            ///◆ワークフォースぽ
            //ワークフォースぽ
            this.factionActors = new Actor2DSprite[world.Factions.Count];
            //ワークフォースぽ枠
            this.factionWindowActors = new Actor2DSprite[world.Factions.Count];

            // All three arrays are indexed by faction index. Slots for a faction without a texture
            // stay null.
            this.stateActors = new Actor2DSprite[world.Factions.Count];

            for (int i = 0; i < world.Factions.Count; i++)
            {
                IFaction faction = world.Factions[i];


                this.factionActors[i] = new Actor2DSprite();
                this.factionActors[i].Position = GetFactionPosition(i);
                this.factionActors[i].Priority = 30;
                this.AddActor(this.factionActors[i]);
                // An unknown faction name throws. The neutral faction gets no texture, so it gets
                // no frame or state sprite.
                switch (faction.Name)
                {
                    case "白勢力":
                        this.factionActors[i].Texture = workforce_white;
                        break;
                    case "赤勢力":
                        this.factionActors[i].Texture = workforce_red;
                        break;
                    case "緑勢力":
                        this.factionActors[i].Texture = workforce_green;
                        break;
                    case "青勢力":
                        this.factionActors[i].Texture = workforce_blue;
                        break;
                    case "黒勢力":
                        this.factionActors[i].Texture = workforce_black;
                        break;
                    case "中立勢力":
                        break;
                    default:
                        throw new Exception("勢力名" + faction.Name + "に未対応です");
                }
                if (this.factionActors[i].Texture != null)
                {
                    this.factionWindowActors[i] = new Actor2DSprite();
                    this.factionWindowActors[i].Texture = window_player;
                    this.factionWindowActors[i].Position = GetFactionPosition(i);
                    this.factionWindowActors[i].Priority = 29;
                    this.AddActor(this.factionWindowActors[i]);
                }

                if (this.factionActors[i].Texture != null)
                {
                    this.stateActors[i] = new Actor2DSprite();
                    this.stateActors[i].Texture = connect_state;
                    // The state sprite is offset (100, -50) from the icon. For index 5 the icon is
                    // at (300, 400) and the state sprite at (400, 350).
                    this.stateActors[i].Position = GetFactionPosition(i) + new Vector2D(100,-50);
                    this.stateActors[i].Priority = 30;
                    this.AddActor(this.stateActors[i]);
                }
            }


            ///◆背景
            backgroundActor = new Actor2DSprite();
            backgroundActor.Texture = this.background;
            backgroundActor.Priority = 28;
            backgroundActor.CenterPosition = CenterPosition.LeftTop;
            this.AddActor(backgroundActor);

            // Enables the ignore button created above.
            this.SetButtonEnabled(true);
        }

        #endregion

        #region メイン装置

        /// <summary>
        /// 開始
        /// </summary>
        /// <param name="world">ワールド</param>
        public void StartScene(IWorld world)
        {
            // Builds the actors for the given world at the current display size.
            SetActor(world,
                Core.DisplaySize.X.ToString(), Core.DisplaySize.Y.ToString());
        }
        #endregion

        #region 補助部分

        public override void OnVanish()
        {
            base.OnVanish();
        }

        #region 勢力選択UI

        /// <summary>
        /// Lays factions out in rows of four with 200-pixel spacing from (100, 200). For example,
        /// index 5 gives column 1, row 1, which is (300, 400).
        /// </summary>
        private Vector2D GetFactionPosition(int i)
        {
            int factionX = i % 4;
            int factionY = i / 4;
            return new Vector2D(
                100 + factionX * 200,
                200 + factionY * 200);
        }

        #endregion
        #endregion

        public override void OnUpdating()
        {
            base.OnUpdating();
            
            // A set gives constant-time lookups for each state sprite below.
            HashSet<int> timeoutClientIDs = new HashSet<int>();

            GameNetwork.Instance.GetTimeouteClientIDs().ForEach(i => timeoutClientIDs.Add(i));
           
            for (int i = 0; i < this.stateActors.Length; i++)
            {
                if (this.stateActors[i] != null)
                {
                    // A timed-out client ID is matched directly against the faction index i, so
                    // client IDs and faction indexes must line up.
                    if (timeoutClientIDs.Contains(i))
                        this.stateActors[i].Texture = this.disconnect_state;
                    else
                        this.stateActors[i].Texture = this.connect_state;
                }
            }
        }

        void SetButtonEnabled(bool enable)
        {
            // Toggles both text and image buttons among all of the scene's actors.
            foreach (TextButtonActor a in base.AllActors.OfType<TextButtonActor>())
                a.Enabled = enable;
            foreach (ImageButtonActor a in base.AllActors.OfType<ImageButtonActor>())
                a.Enabled = enable;
        }

        /// <summary>
        /// 戻る
        /// </summary>
        void ReturnScene()
        {
            // Timed-out IDs are fetched again here, so the clients detached are those timed out at
            // click time, not at the last update.
            GameNetwork.Instance.GetTimeouteClientIDs().ForEach(i=> GameNetwork.Instance.DetachClient(i));
            this.BeVanished();
        }

    }
}
