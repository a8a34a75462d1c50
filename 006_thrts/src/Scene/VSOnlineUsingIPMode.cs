/*
 * Builds a development menu scene for IP-based online play from one label and three text buttons.
 * All of them share one font, are left-aligned at X 50 and are stacked by Y. The server button
 * builds a connecting object from fixed room settings and leaves this scene only if it reports
 * Connected right after Start. The client button connects to the loopback address, hands that
 * connecting scene to Core and leaves. The return button switches back to the title scene.
 */
namespace thrts.Scene
{
    using System;
    using umw;
    using thrts.Actor;

    class VSOnlineUsingIPMode : Scene2D
    {
        private Font developFont;

        public VSOnlineUsingIPMode() : base(false)
        {
            // This one font is reused by the label and every button below, so changing it restyles
            // the whole menu.
            developFont = GraphicsManager.CreateFont("System/Develop/Font.sff");
            
            #region コメント文
            Actor2DText titleCommentText = new Actor2DText();
            titleCommentText.CenterPosition = CenterPosition.Left;
            titleCommentText.Font = developFont;
            titleCommentText.Text = "IPを用いたオンライン対戦";
            titleCommentText.Position.X = 50.0f;
            titleCommentText.Position.Y = 50.0f;

            AddActor(titleCommentText);
            #endregion コメント文

            #region サーバーボタン
            TextButtonActor serverButton = new TextButtonActor();
            serverButton.CenterPosition = CenterPosition.Left;
            serverButton.Font = developFont;
            serverButton.Text = "サーバーモード";
            serverButton.Position.X = 50.0f;
            serverButton.Position.Y = 150.0f;
            serverButton.ColorOver = Color.Red;

            serverButton.MouseDown += () =>
           {
               VSOnlineRoomInformation roomInformation;
               roomInformation = new VSOnlineRoomInformation("test", "LotusCraft.LotusCraft1v1MissionForMultiplayer", 27565, 3, 0, false, false, String.Empty);

               // Uses the host-side constructor, with the port first and the room information
               // last. Unlike the client path, this object is started but never added to Core as a
               // scene.
               VSOnlineSelectConnecting server = new VSOnlineSelectConnecting(37565, 3, VSSelectFrom.IPAddress, "LotusCraft.LotusCraft2v2MissionForMultiplayer", 0, false, 0,roomInformation);
               server.Start();

               // State is read immediately after Start returns. For any value other than
               // Connected, this menu stays on screen.
               if (server.State == VSOnlineSelectConnecting.NetworkState.Connected)
               {
                   BeVanished();
               }
           };

            AddActor(serverButton);
            #endregion サーバーボタン

            #region クライアントボタン
            TextButtonActor clientButton = new TextButtonActor();
            clientButton.CenterPosition = CenterPosition.Left;
            clientButton.Font = developFont;
            clientButton.Text = "クライアントモード";
            clientButton.Position.X = 50.0f;
            clientButton.Position.Y = 200.0f;
            clientButton.ColorOver = Color.Red;

            clientButton.MouseDown += () =>
            {
                //↓にアドレスを入力する。
                VSOnlineSelectConnecting client = new VSOnlineSelectConnecting("127.0.0.1", 37565, String.Empty, VSSelectFrom.IPAddress);
                
                // Start runs before AddScene, and AddScene before BeVanished, so the next scene is
                // registered before this one vanishes.
                client.Start();
                
                Core.AddScene(client);

                BeVanished();
            };

            AddActor(clientButton);
            #endregion クライアントボタン

            #region 戻るボタン
            TextButtonActor returnButton = new TextButtonActor();
            returnButton.CenterPosition = CenterPosition.Left;
            returnButton.Font = developFont;
            returnButton.Text = "戻る";
            returnButton.Position.X = 50.0f;
            returnButton.Position.Y = 300.0f;
            returnButton.ColorOver = Color.Red;

            returnButton.MouseDown += () =>
            {
                // Follows the same order as the client button: the title scene is added first,
                // then this menu vanishes.
                Core.AddScene(new Title());
                BeVanished();
            };

            AddActor(returnButton);
            #endregion 戻るボタン
        }
    }
}
