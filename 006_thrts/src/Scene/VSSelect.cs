/*
 * Drives a versus-match setup screen and prepares its match data. Initialize, fed either directly
 * or by a buffer in GenerateInitializeBuffer's layout, resolves the mission, loads faction, map
 * and bomb data with their textures, and pads the player list. ChangeState swaps the active child
 * scene for each state and ends by fading into a battle scene built by the subclass. Host-only
 * routines fill empty slots with COM players, place humans on teams and randomly fill unset map,
 * faction and bomb choices. The counting methods read mission and fixedParam, so they need a
 * successful Initialize first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using thrts.Extention;
using thrts.Script;
using thrts.Scene;
using umw;

namespace thrts.Scene
{
	using Utl = thrts.Game.Utls;
	internal abstract partial class VSSelect : Scene2D
	{
		/// <summary>
		/// Changed only through ChangeState, which ignores every call once EscapeForcedly has been
		/// requested.
		/// </summary>
		public ControlState State { get; private set; } = ControlState.WaitingToInitialize;
		public bool IsOnline { get; private set; }
		public VSSelectFrom From { get; private set; }
		private System.IO.StreamWriter logger;
		private FixedParameter fixedParam;
		protected Game.InitializeParameter initParam;
		/// <summary>
		/// The three faction maps are keyed by the faction type's full name and filled with Add, so
		/// a second Initialize on the same instance, or two selectable factions resolving to one
		/// type, throws on the duplicate key.
		/// </summary>
		private Dictionary<string, Texture> factionNameToImage = new Dictionary<string, Texture>();
		private Dictionary<string, Texture> factionNameToLongImage = new Dictionary<string, Texture>();
		private Dictionary<string, string> factionNameToName = new Dictionary<string, string>();
		/// <summary>
		/// Stays empty unless the mission has external maps; offline, it becomes player 0's
		/// ExternalMapKeys.
		/// </summary>
		private string[] externalMapsKeys = new string[] { };

		/// <summary>
		/// These six empty slots are replaced by the mission's own list in Initialize.
		/// </summary>
		string[] selectableBombs = new string[6];
		Dictionary<string, Texture> bombNameToImage = new Dictionary<string, Texture>();
		Dictionary<string, string> bombNameToName = new Dictionary<string, string>();
		Dictionary<string, string> bombNameToDiscription = new Dictionary<string, string>();

		bool isInitialized;
		bool escapeForcedly;
		Mission mission;
		string[] selectableFactions;
		FactionParameter[] selectableFactionParams;
		MapInformation[] selectableMaps;
		BombParameter[] selectableBombParams;
		List<byte[]> sendingCommands = new List<byte[]>();
		/// <summary>
		/// The one child scene for the current state; ChangeState retires it into disposingScene
		/// instead of dropping it at once.
		/// </summary>
		Scene childScene;
		List<Scene> disposingScene = new List<Scene>();
		protected bool saveReplay = true;
		MessageList messageList = new MessageList();
		BackgroundScene backgroundScene = new BackgroundScene();
		StreamSound bgm;
		/// <summary>
		/// Set from network callbacks; this file only records these events.
		/// </summary>
		bool networkEvent_disconnect;
		List<int> networkEvent_removedPlayer = new List<int>();

		public abstract bool SentBuffer(byte[] buffer);
		public abstract bool UpdateNetwork();
		public abstract int GetSelfID();
		public abstract int GetHostID();
		public abstract void ExportPlayerID(BufferExporter exporter);
		public abstract void ImportPlayerID(BufferImporter importer);
		public abstract void ImportPlayerID_Failed(BufferImporter importer);
		public abstract Scene2D GenerateBattleScene(Mission mission, Game.InitializeParameter initializeParam);
		public VSSelect(VSSelectFrom from) : base(false)
		{
			this.State = ControlState.WaitingToInitialize;
			this.From = from;
			// Every value of from other than Offline counts as online.
			this.IsOnline = from != VSSelectFrom.Offline;
		}
		public void RemoveAllSelectSecene()
		{
			// The null checks let this run whether or not a background or child scene exists.
			BeVanished();
			if (this.backgroundScene != null) this.backgroundScene.BeVanished();
			if (this.childScene != null) this.childScene.BeVanished();
		}
		public int GetConnectMax()
		{
			// Example: 2 teams of 4 with 2 observer slots gives 4*2+2 = 10; in coop mode the teams
			// collapse to 1, giving 4+2 = 6.
			int teams = this.mission.TheNumberOfSelectableTeams;

			// #4253 COPはマルチファクションだけど、チーム1制
			if (fixedParam.IsVsCoopMode)
				teams = 1;

			return (this.mission.TheNumberOfMaximumSelectablePlayersInTeam * teams) + this.fixedParam.ObserverMax;
		}

		/// <summary>
		/// VSSelectクラスを作らなくても接続数を取得する方法
		/// </summary>
		/// <param name="mission">作りたいミッション</param>
		public static int GetConnectMax(Mission mission, bool isVSCoopMode, int observerMax)
		{
			// Same formula as the instance method, but taken from arguments so it works without a
			// VSSelect.
			int teams = mission.TheNumberOfSelectableTeams;

			// #4253 COPはマルチファクションだけど、チーム1制
			if (isVSCoopMode)
				teams = 1;

			return (mission.TheNumberOfMaximumSelectablePlayersInTeam * teams) + observerMax;
		}

		public int GetPlayerMaxIncludingCom()
		{
			// Unlike GetPlayerMaxWithoutCom, coop mode does not reduce this to one team.
			int teams = this.mission.TheNumberOfSelectableTeams;
			return this.mission.TheNumberOfMaximumSelectablePlayersInTeam * teams;
		}

		/// <summary>
		/// 参戦組み込みの人数
		/// </summary>
		public int GetPlayerMaxIncludingComAndObserver()
		{
			// Ignores coop mode; Initialize pads the player list up to this size.
			int teams = this.mission.TheNumberOfSelectableTeams;
			return this.mission.TheNumberOfMaximumSelectablePlayersInTeam * teams + fixedParam.ObserverMax;
		}

		// COM含めない
		public int GetPlayerMaxWithoutCom()
		{
			// Example: coop mode with 4 players per team gives 4, whatever the team count.
			int teams = this.mission.TheNumberOfSelectableTeams;

			// #4253 COPはマルチファクションだけど、チーム1制
			if (fixedParam.IsVsCoopMode)
				teams = 1;

			return this.mission.TheNumberOfMaximumSelectablePlayersInTeam * teams;
		}

		public int GetHumanPlayerCount()
		{
			// COM and observer slots are excluded, as are disabled slots.
			return initParam.Players.Count(a =>
				a.IsEnable &&
				a.IsObserver == false &&
				a.IsCom == false);
		}
		public bool HasReadyToSelectFactions()
		{
			// The host is exempt from the readiness check; any other enabled human who is not
			// ready blocks faction selection.
			if (initParam.Players.Any(a =>
				a.IsEnable &&
				a.IsCom == false &&
				a.IsObserver == false &&
				a.UserID != GetHostID() &&
				a.ReadyToSelectFactions == false))
				return false;
			// A lobby with no enabled humans is never ready, even though no one failed the check.
			if (GetHumanPlayerCount() == 0)
				return false;

			return true;
		}
		public void EscapeForcedly()
		{
			this.escapeForcedly = true;
		}
		private void ChangeState(ControlState state)
		{
			if (escapeForcedly)
				return;

			this.State = state;
			OnChangeState(state);
			if (this.childScene != null)
			{
				// The outgoing child gets a rest time of 15 and OnDisposing, then waits in
				// disposingScene.
				this.childScene.RestTime = 15;
				this.childScene.OnDisposing();
				this.disposingScene.Add(this.childScene);
				this.childScene = null;
			}

			switch (this.State)
			{
				case ControlState.SendSelfPersonalData:
					// The first active state brings in the fade-in and the shared background
					// scene.
					Core.AddScene(new FadeInScene());
					Core.AddScene(this.backgroundScene);
					break;

				case ControlState.CollectingPlayers:
					this.childScene = new SceneCorrectingPlayers(this);
					Core.AddScene(this.childScene);
					break;

				case ControlState.SelectingFactions:
					this.childScene = new SceneSelectingFactions(this);
					Core.AddScene(this.childScene);
					break;

				case ControlState.StartingGame:
					// The music fades over 2 seconds while the fade-out scene runs.
					if (this.bgm != null)
						this.bgm.FadeOut(2f);
					Core.AddScene(new FadeOutScene(() =>
					{
						// Only after the fade-out finishes do this scene and the background vanish
						// and the subclass build the battle scene from the current mission and
						// initParam.
						this.BeVanished();
						this.backgroundScene.BeVanished();
						Scene2D battleScene = GenerateBattleScene(this.mission, this.initParam);
						Core.AddScene(battleScene);
					}));

					break;

				default:
					break;
			}
		}

		public void SetInitParameters(FixedParameter fixedParameter, Game.InitializeParameter selectableParameter)
		{
			// Stores only; unlike Initialize it neither validates nor loads any data.
			this.fixedParam = fixedParameter;
			this.initParam = selectableParameter;
		}
		public bool Initialize(FixedParameter fixedParameter, Game.InitializeParameter selectableParameter)
		{
			if (fixedParameter == null || selectableParameter == null)
			{
				// Sets the flag directly instead of calling EscapeForcedly; the effect is the
				// same.
				this.escapeForcedly = true;
				return false;
			}
			this.fixedParam = fixedParameter;
			this.initParam = selectableParameter;

			// Yields null when no cached mission has the requested full name, which escapes below.
			this.mission = Cache.MissionInstance.FirstOrDefault(m => m.FullName == this.fixedParam.Mission)?.Create();
			if (this.mission == null)
			{
				EscapeForcedly();
				return false;
			}
			// A team size or team count of zero makes every player limit zero, so such missions
			// escape.
			if (this.mission.TheNumberOfMaximumSelectablePlayersInTeam == 0)
			{
				EscapeForcedly();
				return false;
			}
			if (this.mission.TheNumberOfSelectableTeams == 0)
			{
				EscapeForcedly();
				return false;
			}

			this.selectableFactions = this.mission.GetSelectableFactions();
			List<FactionParameter> factionResult = new List<FactionParameter>();
			foreach (string selectableFaction in this.selectableFactions)
			{
				var wk_factions = Cache.FactionParameterInstance.Where(a => a.FullName == selectableFaction);
				ScriptInfo<FactionParameter> info = wk_factions.FirstOrDefault();
				if (info != null)
				{
					factionResult.Add(info.Create());
				}
				else
				{
					// A faction the mission lists but the cache lacks throws instead of escaping.
					throw new Exception(string.Format("{0}が見つかりません。", selectableFaction));
				}
			}
			this.selectableFactionParams = factionResult.ToArray();

			foreach (FactionParameter factionParameter in this.selectableFactionParams)
			{
				this.factionNameToName.Add(factionParameter.GetType().FullName, factionParameter.Name);
				// Only a display exactly 1280 wide gets the 1280 images; every other width uses
				// the 800 set.
				if (Core.DisplaySize.X == 1280)
				{
					Texture value = Utl.LoadTextureDDSorPNG(factionParameter.ImageOnSelection1280);
					this.factionNameToImage.Add(factionParameter.GetType().FullName, value);
				}
				else
				{
					Texture value2 = Utl.LoadTextureDDSorPNG(factionParameter.ImageOnSelection800);
					this.factionNameToImage.Add(factionParameter.GetType().FullName, value2);
				}
				if (Core.DisplaySize.X == 1280)
				{
					Texture value3 = Utl.LoadTextureDDSorPNG(factionParameter.ImageLongOnSelection1280);
					this.factionNameToLongImage.Add(factionParameter.GetType().FullName, value3);
				}
				else
				{
					Texture value4 = Utl.LoadTextureDDSorPNG(factionParameter.ImageLongOnSelection800);
					this.factionNameToLongImage.Add(factionParameter.GetType().FullName, value4);
				}
			}

			{
				List<MapInformation> mapResult = new List<MapInformation>();
				string[] mapList = this.mission.GetSelectableMaps();
				foreach (string mapPath in mapList)
				{
					MapInformation info = new MapInformation();
					// Built-in maps that fail to load are dropped without error.
					if (info.Load(mapPath))
						mapResult.Add(info);
				}

				IEnumerable<MapInformation> externalMaps = null;
				// External maps registered for this mission type go after the built-in ones.
				if (Cache.MissionToExternalMapInformations.ContainsKey(this.mission.GetType().FullName))
					externalMaps = Cache.MissionToExternalMapInformations[this.mission.GetType().FullName];
				if (externalMaps != null)
				{
					foreach (MapInformation info in externalMaps)
						mapResult.Add(info);
				}

				if (externalMaps != null)
					this.externalMapsKeys = externalMaps.Select(a => a.Key).ToArray();

				// キー制マップのために追加
				// ホストのplayer.ExternalMapKeysは、送信バッファから受け取った宣言を反映して更新する
				if (IsOnline == false)
					this.initParam.Players[0].ExternalMapKeys = this.externalMapsKeys;

				this.selectableMaps = mapResult.ToArray();
			}

			// COM含むプレイヤー人数
			while (selectableParameter.Players.Count() < this.GetPlayerMaxIncludingComAndObserver())
			{
				selectableParameter.Players.Add(new Game.InitializeParameter.PlayerInformation());
			}

			this.selectableBombs = this.mission.GetSelectableBombs();
			{
				List<BombParameter> bombResult = new List<BombParameter>();
				foreach (string selectableBomb in this.selectableBombs)
				{
					var wk_bombs = Cache.BombParameterInstance.Where(a => a.FullName == selectableBomb);
					ScriptInfo<BombParameter> info = wk_bombs.FirstOrDefault();
					if (info != null)
					{
						bombResult.Add(info.Create());
					}
					else
					{
						// A missing bomb type throws, as a missing faction does.
						throw new Exception(string.Format("{0}が見つかりません。", selectableBomb));
					}
				}
				this.selectableBombParams = bombResult.ToArray();

				foreach (BombParameter bombParameter in this.selectableBombParams)
				{
					this.bombNameToName.Add(bombParameter.GetType().FullName, bombParameter.Name);
					Texture value = Utl.LoadTextureDDSorPNG(bombParameter.ImageOnSelection);
					this.bombNameToImage.Add(bombParameter.GetType().FullName, value);
					this.bombNameToDiscription.Add(bombParameter.GetType().FullName, bombParameter.DescriptionOnSelection);
				}
			}

			isInitialized = true;
			// Offline, teams and COMs are assigned right away; AssignTeamsAndCom throws if this
			// side is not the host.
			if (IsOnline == false)
				this.AssignTeamsAndCom();

			// The replay setting is copied from the saved battle configuration on every
			// Initialize.
			this.saveReplay = SaveBattleConfig.SaveReplay;
			return true;
		}

		public VSSelectResult GetSelectResult()
		{
			// Disabled and observer slots are left out; COM players stay in.
			VSSelectResult.Player[] players = this.initParam.Players.Where(a => a.IsEnable && a.IsObserver == false).Select(a => new VSSelectResult.Player(a.Name, a.UserID, a.Team, a.PlayerIndex, a.Faction, a.IsCom)).ToArray();
			return new VSSelectResult(players);
		}


		public bool Initialize(byte[] buffer)
		{
			var fixedParameter = new FixedParameter();
			var selectableParameter = new Game.InitializeParameter();
			var importer = new BufferImporter(buffer);
			// The size prefixes are read only to step past them; each Deserialize consumes its own
			// payload.
			int size = importer.ImportAsInt();
			fixedParameter.Deserialize(importer);
			size = importer.ImportAsInt();
			selectableParameter.Deserialize(importer);
			return Initialize(fixedParameter, selectableParameter);
		}

		public byte[] GenerateInitializeBuffer()
		{
			List<byte[]> buffer = new List<byte[]>();
			var fixedBuffer = this.fixedParam.Serialize();
			var selectableBuffer = this.initParam.Serialize();
			// Layout: int length, fixed parameters, int length, selectable parameters,
			// concatenated into one array, which the buffer overload of Initialize reads.
			buffer.Add(BitConverterExtensions.GetBytes(fixedBuffer.Count()));
			buffer.Add(fixedBuffer);
			buffer.Add(BitConverterExtensions.GetBytes(selectableBuffer.Count()));
			buffer.Add(selectableBuffer);
			return buffer.SelectMany(a => a).ToArray();
		}

		//NetworkHandlerに渡されたListを処理するとしても、メインスレッド以外から処理不可能
		public void OnRemovingClient(int uid)
		{
			try
			{
				// The list itself is the lock object, so any code reading it must lock on the same
				// list.
				Monitor.Enter(this.networkEvent_removedPlayer);
				this.networkEvent_removedPlayer.Add(uid);
			}
			finally
			{
				Monitor.Exit(this.networkEvent_removedPlayer);
			}
		}
		public void OnDisconnect()
		{
			// Only records the event; nothing here acts on it.
			this.networkEvent_disconnect = true;
		}

		Action<int> AddedPlayer;
		Action<int> RemovedPlayer;

		void AssignTeamsAndCom()
		{
			// Only the host may assign teams and COMs.
			if (!this.IsHost())
				throw new Exception();

			// This is the count of non-observer entries. Example: 10 entries with 2 observers and
			// a limit of 2 teams of 4 gives 8, so the loop adds 8 - 8 = 0 slots.
			int enableObserver = this.initParam.Players.Count() - this.initParam.Players.Count(a => a.IsObserver);
			// COM含むプレイヤー人数
			for (int i = 0, max = (this.GetPlayerMaxIncludingCom() - enableObserver); i < max; i++)
			{
				this.initParam.Players.Add(new Game.InitializeParameter.PlayerInformation());
			}

			var rand = new Random();
			// With a single team, or coop mode, every enabled human goes to team 0 and COMs fill
			// the remaining places.
			if (this.mission.TheNumberOfSelectableTeams == 1 || fixedParam.IsVsCoopMode)
			// #3988 VSCOP対戦用
			{
				var enableComAndHumans = this.initParam.Players.Where(a => a.IsEnable && !a.IsObserver && !a.IsCom);
				foreach (var player in enableComAndHumans)
				{
					player.Team = 0;
				}

				var comCount = 0;
				// COMの数だけ
				this.initParam.Players
					.Where(a => !a.IsEnable)
					.Take(this.mission.TheNumberOfMaximumSelectablePlayersInTeam - this.initParam.Players.Count(a => a.IsEnable && !a.IsObserver && a.Team == 0))
					.ForEach(a =>
				{
					a.Team = 0;
					// COM IDs come from a shared table indexed by comCount; names run com00 to
					// com09, then com10 onwards.
					a.UserID = Game.InitializeParameter.PlayerInformation.comIDs[comCount];
					a.Name = (comCount <= 9 ? "com0" + comCount : "com" + comCount);
					a.IsEnable = true;
					a.IsCom = true;
					comCount++;
				});
			}
			else
			{
				// Only humans with no team yet (-1) are placed; those with a team keep it.
				var enableComAndHumans = this.initParam.Players.Where(a => a.IsEnable && !a.IsObserver && !a.IsCom && a.Team == -1);
				foreach (var player in enableComAndHumans)
				{
					int team, teamCount;
					do
					{
						// rand.Next(4) % 2 gives 0 or 1; the draw repeats while that team already
						// holds the per-team maximum, counting every entry with that team value.
						team = rand.Next(4) % 2;
						teamCount = this.initParam.Players.Count(k => k.Team == team);
					}
					while (teamCount >= this.mission.TheNumberOfMaximumSelectablePlayersInTeam);

					player.Team = team;
				}

				{
					// comCount carries over from team 0 into team 1, so IDs and names never
					// repeat. Example: team size 3, one human on team 0 and two on team 1 gives
					// com00 and com01 on team 0 and com02 on team 1.
					var comCount = 0;
					// COMの数だけ
					this.initParam.Players
						.Where(a => !a.IsEnable)
						.Take(this.mission.TheNumberOfMaximumSelectablePlayersInTeam - this.initParam.Players.Count(a => a.Team == 0))
						.ForEach(a =>
						{
							a.Team = 0;
							a.UserID = Game.InitializeParameter.PlayerInformation.comIDs[comCount];
							a.Name = (comCount <= 9 ? "com0" + comCount : "com" + comCount);
							a.IsEnable = true;
							a.IsCom = true;
							comCount++;
						});
					// COMの数だけ
					this.initParam.Players
						.Where(a => !a.IsEnable)
					// #3980 の修正により、人間がいないと真面目にCOMをセットしてくれない
						.Take(this.mission.TheNumberOfMaximumSelectablePlayersInTeam - this.initParam.Players.Count(a => a.Team == 1))
						.ForEach(a =>
						{
							// Team 1 gets COMs even when no human chose it.
							a.Team = 1;
							a.UserID = Game.InitializeParameter.PlayerInformation.comIDs[comCount];
							a.Name = (comCount <= 9 ? "com0" + comCount : "com" + comCount);
							a.IsEnable = true;
							a.IsCom = true;
							comCount++;
						});
				}
			}
		}
		public void AssignFactionAndMapAndBomb()
		{
			// Only the host picks random settings.
			if (!this.IsHost())
				throw new Exception();
			var rand = new Random();
			// A map already chosen is kept; only an empty map string triggers the random draw.
			if (this.initParam.MapString == string.Empty)
			{
				while (true)
				{
				    MapInformation info = this.selectableMaps[rand.Next(this.selectableMaps.Length)];
					// Built-in maps are accepted at once; external maps need the checks below.
					if (info.IsExternal == false)
					{
						this.initParam.MapString = info.Path;
						this.initParam.IsMapExternal = info.IsExternal;
						break;
					}

				    // An external map is referenced by its key, not a path.
				    this.initParam.MapString = info.Key;
			        this.initParam.IsMapExternal = info.IsExternal;

                    // キーを送らない人がいないか確認する
				    bool sendablePlayerFound = false;
				    foreach (Game.InitializeParameter.PlayerInformation player in this.initParam.Players)
				    {
				        if (player.IsEnable == false || player.IsCom) continue;
				        // Observers are checked too; any enabled non-COM entry lacking the key
				        // rejects this map and forces another draw.
				        if (player.ExternalMapKeys.Contains(this.initParam.MapString) == false)
				        {
				            sendablePlayerFound = true;
				            break;
				        }
				    }
				    if (sendablePlayerFound == false)
				        break;
				}
			}

			// プレイヤーのファクション割り当て
			var enableHumans = this.initParam.Players.Where(a => a.IsEnable && !a.IsObserver && a.Faction == string.Empty);
			// Only entries whose faction is empty get one, COMs included; online, the flag marks
			// the choice as random.
			foreach (var player in enableHumans)
			{
				player.Faction = this.selectableFactions[rand.Next(this.selectableFactions.Length)];
				if (IsOnline)
				{
					player.IsRandomFaction = true;
				}
			}


			// プレイヤーのボム割り当て
			foreach (var player in this.initParam.Players)
			{
				// Every entry, even disabled ones, gets its empty bomb slots filled with bombs not
				// already in that entry's slots. Example: slots [A, empty] redraw until the pick
				// differs from A.
				for (int i = 0; i < player.Bomb.Length; i++)
				{
					if (player.Bomb[i] == string.Empty)
					{
						string bomb = string.Empty;
						do
						{
							bomb = this.selectableBombs[rand.Next(this.selectableBombs.Length)];
						}
						while (player.Bomb.Any(a => a == bomb));
						player.Bomb[i] = bomb;
						if (IsOnline)
						{
							// Online, each filled slot is flagged as random, one flag per slot.
							player.IsRandomBomb[i] = true;
						}
					}
				}
			}
		}
	}
}
