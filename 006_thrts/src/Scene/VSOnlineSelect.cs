/*
 * The online form of VSSelect: the lobby commands travel through GameNetwork (one input payload per
 * command buffer, the sender's user ID as its player ID until the battle's player IDs are assigned).
 * The host hands its parameters to each client that connects, itself included, through GameNetwork's
 * init request (GetNetworkInitData / OnNetworkInit); player IDs are exported as in
 * AutoMatchConnecting (players by index, observers from 64), and the battle is a BattleOnline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
using thrts.Game;
using thrts.Network;

namespace thrts.Scene
{
	internal class VSOnlineSelect : VSSelect
	{
		public VSOnlineRoomInformation roomInformation;
		public bool registedRoom;

		/// <summary>
		/// Decides both whether this side answers init requests and whether shutdown goes through
		/// StopIfHost or Stop.
		/// </summary>
		bool isHost;

		public VSOnlineSelect(bool isHost, VSSelectFrom from, VSOnlineRoomInformation roomInformation, string password)
			: base(from)
		{
			this.isHost = isHost;
			this.roomInformation = roomInformation;
			this.registedRoom = false;
		}

		#region GameNetwork のコールバック

		/// <summary>
		/// Serializes this side's lobby parameters for GameNetwork to hand to connecting clients.
		/// </summary>
		public byte[] GetNetworkInitData()
		{
			return GenerateInitializeBuffer();
		}

		/// <summary>
		/// Applies the parameter buffer sent back by the host through Initialize.
		/// </summary>
		public void OnNetworkInit(byte[] data)
		{
			Initialize(data);
		}

		public bool OnInitRequest(int senderID, byte[] data)
		{
			// 初期化データを渡せるのはホストだけ (ホスト自身もこの返送で初期化される)
			return isHost;
		}

		/// <summary>
		/// The init request carries no data; an empty array, not null, is sent.
		/// </summary>
		public byte[] GetInitRequestData()
		{
			return new byte[0];
		}

		public void OnTimeout(List<int> ids)
		{
			foreach (int id in ids)
			{
				// Each timed-out client is detached from the network before the lobby removes it.
				GameNetwork.Instance.DetachClient(id);
				OnRemovingClient(id);
			}
		}

		#endregion

		#region ネットワークの抽象化

		public override bool SentBuffer(byte[] buffer)
		{
			// An empty buffer sends nothing and counts as success.
			if (buffer.Length == 0) return true;

			InputParameter param = new InputParameter();
			param.appendInputByData(buffer);
			return GameNetwork.Instance.SendParam(param);
		}

		public override bool UpdateNetwork()
		{
			// When the connection is gone, this returns false without touching the network.
			if (!GameNetwork.Instance.IsConnected) return false;
			return GameNetwork.Instance.Update(true);
		}

		public override bool ReceiveBuffer()
		{
			InputParameter received = GameNetwork.Instance.GetReceivedParam();
			if (received == null) return false;

			foreach (var input in received.Inputs)
			{
				// Only payloads of type Nothing that carry data are lobby buffers. The first one
				// that fails stops the loop and returns false, so later payloads are left
				// unhandled.
				if (input != null && input.PayloadType == InputPayload.InputPayloadType.Nothing && input.InputData.Length > 0)
				{
					if (!ReceiveBuffer(input.PlayerID, input.InputData)) return false;
				}
			}
			return true;
		}

		public override int GetSelfID()
		{
			return GameNetwork.Instance.SelfUID;
		}

		public override int GetHostID()
		{
			return GameNetwork.Instance.HostUID;
		}

		public override void ExportPlayerID(BufferExporter exporter)
		{
			var players = initParam.Players.Where(a => a.IsEnable).ToList();
			exporter.Export(players.Count);
			// The index counts every enabled player, observers included, and each observer gets 64
			// plus its index. For example, enabled A, observer B and C export 0, 65 and 2.
			int playerIndex = 0;
			foreach (var p in players)
			{
				exporter.Export(p.UserID);
				exporter.Export(p.IsObserver ? 64 + playerIndex : playerIndex);
				playerIndex++;
			}
		}

		public override void ImportPlayerID(BufferImporter importer)
		{
			int count = importer.ImportAsInt();
			for (int i = 0; i < count; i++)
			{
				int userID = importer.ImportAsInt();
				int playerIndex = importer.ImportAsInt();

				// Unknown user IDs are read and skipped. For this client, DefaultPlayerID takes
				// the battle ID, which GenerateBattleScene later passes to BattleOnline.
				var p = initParam.Players.Where(a => a.UserID == userID).FirstOrDefault();
				if (p != null) p.PlayerIndex = playerIndex;

				if (userID == GetSelfID()) InputPayload.DefaultPlayerID = playerIndex;
			}
		}

		public override void ImportPlayerID_Failed(BufferImporter importer)
		{
			// Consumes the same count and ID pairs as ImportPlayerID but applies none of them.
			int count = importer.ImportAsInt();
			for (int i = 0; i < count; i++)
			{
				importer.ImportAsInt();
				importer.ImportAsInt();
			}
		}

		public override void ShutdownNetwork()
		{
			// Same stop order as when leaving BattleOnline: the match is removed first.
			GameNetwork.Instance.RemoveMatch();
			if (isHost) GameNetwork.Instance.StopIfHost();
			else GameNetwork.Instance.Stop();
		}

		public override Scene2D GenerateBattleScene(Mission mission, InitializeParameter initializeParam)
		{
			// StartMatch and IsReady come before the battle is built. A lobby start returns to the
			// lounge and anything else returns to Title, never to AutoMatch.
			GameNetwork.Instance.StartMatch(GetSelectResult());
			GameNetwork.Instance.IsReady = true;
			return new BattleOnline(mission, InputPayload.DefaultPlayerID, initializeParam, saveReplay,
				From == VSSelectFrom.Lobby ? BattleOnline.ReturnTarget.Lounge : BattleOnline.ReturnTarget.Title);
		}

		#endregion
	}
}
