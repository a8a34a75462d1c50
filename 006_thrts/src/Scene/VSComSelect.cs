/*
 * Offline versus-COM selection. The constructor resets networking, builds a mission parameter and
 * a single local human player with UserID 0 and team 0, optionally adds Twitter details, and calls
 * Initialize. The network overrides loop back locally: SentBuffer keeps a copy and ReceiveBuffer
 * hands it back as if it came from player 0. Both self and host IDs are 0. The resulting battle is
 * BattleOffline, returning to the title.
 */
using System;
using System.Collections.Generic;
using umw;
using thrts.Game;

namespace thrts.Scene
{
	// 〜オフライン対戦形式のVSセレクト〜
	// 概要：プレイ人数は2人固定、COMと1対1で戦う。
	internal class VSComSelect : VSSelect
	{
		/// <summary>
		/// Holds the last buffer passed to SentBuffer; it stays null until that is called.
		/// </summary>
		byte[] internalBuffer;

		public VSComSelect(string mission)
			: base(VSSelectFrom.Offline)
		{
			// 通信を初期化
			thrts.Network.GameNetwork.Instance.Reset( true );

			// パラメータ生成
			FixedParameter fixedParam = new FixedParameter();
			fixedParam.Mission = mission;

			InitializeParameter initializeParam = new InitializeParameter();
			InitializeParameter.PlayerInformation playerInfo = new InitializeParameter.PlayerInformation();

			playerInfo.Name = Config.Instance.ConfigRoot.BasicSetting.WholeSetting.PlayerName;
			playerInfo.IsEnable = true;
			playerInfo.IsCom = false;
     
            // LoadTwitterConfirmでtwitterの設定ファイルをチェック
            LoadTwitterConfirm.Load();

            // Twitter fields are filled only when an ID is stored and a profile image URL comes
            // back non-empty.
            if (LoadTwitterConfirm.ID != "")
            {
                // 設定がある場合にprofile画像URLを取得
                TwitterInformation twitterInfo = new TwitterInformation();
                String profile_image = twitterInfo.getProfileImage(long.Parse(LoadTwitterConfirm.ID));
                if (profile_image != "")
                {
                    // 画像URLが取得できる場合にtwitterＩＤを保存
                    playerInfo.TwitterID = LoadTwitterConfirm.ID;

                    // twitterの画面上の名前をゲットして保存
                    playerInfo.TwitterName = twitterInfo.getName(long.Parse(LoadTwitterConfirm.ID));

                    // URLを保存するとアイコン表示をリクエストする。
                    if(Config.Instance.ConfigRoot.BasicSetting.WholeSetting.UseTwitterIcon)
                    {
                        playerInfo.TwitterImageURL = profile_image;
                    }
                    else
                    {
                        // With icons turned off, the Twitter ID and name are still stored but the
                        // URL is left empty.
                        playerInfo.TwitterImageURL = String.Empty;
                    }
                }
            }
			playerInfo.IsObserver = false;
			playerInfo.UserID = 0;
			playerInfo.Team   = 0;
			initializeParam.Players.Add( playerInfo );

			// 初期化
			Initialize( fixedParam, initializeParam ); 
		}


		public override bool SentBuffer(byte[] buffer)
		{
			internalBuffer = new byte[buffer.Length];
			// Copies the buffer so later changes to the caller's array do not alter what
			// ReceiveBuffer returns.
			buffer.CopyTo( internalBuffer, 0 );
			return true;
		}

		public override bool ReceiveBuffer()
		{
			this.ReceiveBuffer(0, internalBuffer);
			return true;
		}

		public override bool UpdateNetwork()
		{
			return true;
		}

		public override int GetSelfID()
		{
			return 0;
		}

		public override int GetHostID()
		{
			return 0;
		}

		public override void ExportPlayerID(BufferExporter exporter)
		{
			// Writes three ints, and both import methods read three ints and discard them, keeping
			// the buffer position aligned.
			exporter.Export( 1 );
			exporter.Export( 0 );
			exporter.Export( 0 ); 
		}

		public override void ImportPlayerID(BufferImporter importer)
		{
			importer.ImportAsInt();
			importer.ImportAsInt();
			importer.ImportAsInt();
		}

		public override void ImportPlayerID_Failed(BufferImporter importer)
		{
			importer.ImportAsInt();
			importer.ImportAsInt();
			importer.ImportAsInt();
		}

		public override Scene2D GenerateBattleScene(Mission mission, thrts.Game.InitializeParameter initializeParam)
		{
			// saveReplay is inherited from VSSelect.
			return new BattleOffline(mission, initializeParam, saveReplay,BattleOffline.ReturnTarget.Title);
		}
	}
}
