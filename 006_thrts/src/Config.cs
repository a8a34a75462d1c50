/*
 * Holds the game's key-binding value types and a process-wide Config singleton that wraps a
 * SettingRoot tree. The static constructor builds the single instance. Its constructor subscribes
 * static handlers so that display and sound setting changes are pushed straight into Core and
 * umw.SoundManager. Load and Save move the whole tree to and from an XML file. SetSelectKey must
 * be called with a Faction after loading to build the SelectKey list; until then SelectKey is
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Setting_ReaderWriter;
using umw;
using thrts.Game;
using System.Collections.ObjectModel;

namespace thrts
{
    /// <summary>
    /// Immutable pairing of a key with a pair of button positions; both values are fixed at
    /// construction.
    /// </summary>
    class CommandKey
    {
        public umw.KeyCode Key { get; private set; }
        public Tuple<ButtonPosition, ButtonPosition> ButtonPosition { get; private set; }

        public CommandKey(umw.KeyCode key, Tuple<ButtonPosition, ButtonPosition> buttonPosition)
        {
            this.Key = key;
            this.ButtonPosition = buttonPosition;
        }
    }

    /// <summary>
    /// Immutable pairing of a key with the kind ID it selects, as produced by SetSelectKey from a
    /// faction's unit or building lookup.
    /// </summary>
    class SelectKey
    {
        public umw.KeyCode Key { get; private set; }
        public int TargetKind { get; private set; }

        public SelectKey(umw.KeyCode key, int targetKind)
        {
            this.Key = key;
            this.TargetKind = targetKind;
        }
    }

    class MenueKey
    {
        public umw.KeyCode Key { get; private set; }
        public string MenueName { get; private set; }

        public MenueKey(umw.KeyCode key, string menueName)
        {
            this.Key = key;
            this.MenueName = menueName;
        }
    }

    class Config
    {
        public static Config Instance { get; private set; }

        /// <summary>
        /// 解像度変えたら通知する。
        /// </summary>
        private static Action<Resolution> onResolutionChanged =
            _ =>
            {
                // リサイズ失敗してたら実行してないものとする
                if (Core.IsInitialized)
                {
					// Resolution_800 maps to 800x600; every other Resolution value falls through
					// to 1280x720.
					Core.Resize( _ == Resolution.Resolution_800 ? new umw.Point2D( 800, 600 ) : new umw.Point2D( 1280, 720 ) );
                }
            };

        /// <summary>
        /// ウィンドウ状態変えたら通知する。
        /// </summary>
        private static Action<WindowMode> onWindowModeChanged =
            _ =>
            {
                // リサイズ失敗してたら実行してないものとする
                if (Core.IsInitialized)
                {
                    Core.ChangeScreenMode();
                }
            };

        /// <summary>
        /// Settings store volume as an integer scaled by ten, so a setting of 7 becomes 0.7f on the
        /// sound manager; the SE and main handlers below follow the same rule.
        /// </summary>
        private static Action<int> onBGMVolumeChanged = _ => { umw.SoundManager.StreamVolume = (float)_ / 10; };

        private static Action<int> onSEVolumeChanged = _ => { umw.SoundManager.StaticVolume = (float)_ / 10; };

        private static Action<int> onMainVolumeChanged = _ => { umw.SoundManager.MasterVolume = (float)_ / 10; };

        private static Action<bool> onPlayBGMChanged = _ => { umw.SoundManager.OutputStream = _; };

        private static Action<bool> onPlayGameMusicChanged = _ => { umw.SoundManager.OutputStatic = _; };

        static Config()
        {
            // Runs once before Config is first used, while Instance is still null, so this always
            // creates the single instance.
            Instance = Instance ?? new Config();
        }

        Config()
        {
            // The tree must exist before the handlers below are attached, since they subscribe to
            // events on its nested setting objects.
            this.ConfigRoot = new SettingRoot();
            this.ConfigRoot.BasicSetting.DisplaySetting.ResolutionChanged += onResolutionChanged;
            this.ConfigRoot.BasicSetting.DisplaySetting.WindowModeChanged += onWindowModeChanged;
            this.ConfigRoot.BasicSetting.MusicSetting.BGMVolumeChanged += onBGMVolumeChanged;
            this.ConfigRoot.BasicSetting.MusicSetting.SEVolumeChanged += onSEVolumeChanged;
            this.ConfigRoot.BasicSetting.MusicSetting.MainVolumeChanged += onMainVolumeChanged;
            this.ConfigRoot.BasicSetting.MusicSetting.PlayBGMChanged += onPlayBGMChanged;
            this.ConfigRoot.BasicSetting.MusicSetting.PlayGameMusicChanged += onPlayGameMusicChanged;
        }

        public SettingRoot ConfigRoot { get; private set; }


        public void Load(string configFilePath)
        {
            // A missing or malformed file throws from XElement.Load, and the exception reaches the
            // caller.
            this.ConfigRoot.SetValue(System.Xml.Linq.XElement.Load(configFilePath));
        }

        public void SetSelectKey(Faction faction)
        {
            // ユニットのｷｭｰｲ情報
            var unitTargetKeys = ConfigRoot.ObjectAndCommandHolder.CommandSequence
                .Where(_ => faction.ExistSelectUnitShortcutkeyword(_.Keyword))
                .Select(a => new SelectKey(a.Key, faction.GetUnitKindIDWithShortcutKeyword(a.Keyword)));

            // 建物のｷｭｰｲ情報
            var buildingTargetKeys = ConfigRoot.ObjectAndCommandHolder.CommandSequence
                .Where(_ => faction.ExistSelectBuildingShortcutkeyword(_.Keyword))
                .Select(a => new SelectKey(a.Key, faction.GetBuildingKindIDWithShortcutKeyword(a.Keyword)));

            // 2種類の情報をくっつけて格納
            this.SelectKey = new ReadOnlyCollection<SelectKey>(unitTargetKeys.Concat(buildingTargetKeys).ToList());
        }

        
        public void Save(string configFilePath)
        {
            this.ConfigRoot.GetXElement().Save(configFilePath);
        }

        public System.Collections.Generic.IEnumerable<umw.KeyCode> GroupingKey
        {
            get { return this.ConfigRoot.BasicSetting.GroupingSetting.EnumeGroupingKey; }
        }

        /// <summary>
        /// LoadでゲームロードせずにInstanceから大量のSelectKeyが手に入ってしまう
        /// →スタティックなインスタンスを使用するのをやめる、ロード後にSelectKeyが更新されるように
        /// </summary>
        public ReadOnlyCollection<SelectKey> SelectKey { get; private set; }

    }
}
