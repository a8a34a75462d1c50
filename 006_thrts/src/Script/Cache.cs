/*
 * A static registry of script classes taken from MOD assemblies. Each public Load overload
 * compiles or takes assemblies and funnels them into the private Load. That method finds public
 * concrete classes descending from each known base type and appends a ScriptInfo per class to the
 * matching list. After the lists grow, it rebuilds mission metadata by creating every registered
 * mission. It also scans MOD/Map/ for .map files, indexed by the missions they name. Lists
 * accumulate across calls until Clear empties them.
 */
namespace thrts.Script
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.CodeDom.Compiler;
    using System.Reflection;

    /// <summary>
    /// スクリプトやマップなどの入ったMODをロードします。
    /// </summary>
    public static class Cache
    {
        /// <summary>
        /// 陣営パラメーターのリストを取得します。
        /// </summary>
        public static IEnumerable<ScriptInfo<FactionParameter>> FactionParameterInstance { get { return factionParameterInstance; } }

        /// <summary>
        /// ユニットパラメーターのリストを取得します。
        /// </summary>
        public static IEnumerable<ScriptInfo<UnitParameter>> UnitParameterInstance { get { return unitParameterInstance; } }

        /// <summary>
        /// 建物パラメーターのリストを取得します。
        /// </summary>
        public static IEnumerable<ScriptInfo<BuildingParameter>> BuildingParameterInstance { get { return buildingParameterInstance; } }

        /// <summary>
        /// 資源パラメーターのリストを取得します。
        /// </summary>
        public static IEnumerable<ScriptInfo<ResourceParameter>> ResourceParameterInstance { get { return resourceParameterInstance; } }

        /// <summary>
        /// 選択不能障害物のリストを取得します。
        /// </summary>
        public static IEnumerable<ScriptInfo<UnselectableObstacleParameter>> UnselectableObstacleParameterInstance { get { return unselectableObstacleParameterInstance; } }

        /// <summary>
        /// 弾丸パラメーターのリストを取得します。
        /// </summary>
        public static IEnumerable<ScriptInfo<BulletParameter>> BulletParameterInstance { get { return bulletParameterInstance; } }

        /// <summary>
        /// テクスチャエフェクトのリストを取得します。
        /// </summary>
        public static IEnumerable<ScriptInfo<TextureEffectParameter>> TextureEffectParameterInstance { get { return textureEffectParameterInstance; } }

        /// <summary>
        /// モデルエフェクトのリストを取得します。
        /// </summary>
        public static IEnumerable<ScriptInfo<ModelEffectParameter>> ModelEffectParameterInstance { get { return modelEffectParameterInstance; } }

        /// <summary>
        /// エフェクトのリストを取得します。
        /// </summary>
        public static IEnumerable<ScriptInfo<EffectParameter>> EffectParameterInstance { get { return effectParameterInstance; } }

        /// <summary>
        /// サウンドエフェクトのリストを取得します。
        /// </summary>
        public static IEnumerable<ScriptInfo<SoundEffectParameter>> SoundEffectParameterInstance { get { return soundEffectParameterInstance; } }

        /// <summary>
        /// ミッションのリストを取得します。
        /// </summary>
        public static IEnumerable<ScriptInfo<Mission>> MissionInstance { get { return missionInstance; } }

        /// <summary>
        /// COMのリストを取得します。
        /// </summary>
        public static IEnumerable<ScriptInfo<COM>> COMInstance { get { return comInstance; } }

        /// <summary>
        /// 爆発パラメーターのリストを取得します。
        /// </summary>
        public static IEnumerable<ScriptInfo<BombParameter>> BombParameterInstance { get { return bombParameterInstance; } }

        #region 情報

        /// <summary>
        /// ミッションの情報を取得します。
        /// </summary>
        public static MissionInformation[] MissionInformations { get; private set; }

        /// <summary>
        /// MOD/Map内のファイルパスと情報のリストを取得します。
        /// </summary>
        public static MapInformation[] ExternalMapInformations { get; private set; }

        /// <summary>
        /// MOD/Mapから作られた、ミッション名と外部マップリストのディクショナリを取得します。
        /// </summary>
        public static Dictionary<string, List<MapInformation>> MissionToExternalMapInformations { get; private set; }

        #endregion

        #region Cache保管庫

        /// <summary>
        /// Backing lists exposed by the properties above. Load appends to them and only Clear
        /// empties them.
        /// </summary>
        private static List<ScriptInfo<FactionParameter>> factionParameterInstance = new List<ScriptInfo<FactionParameter>>();
        private static List<ScriptInfo<UnitParameter>> unitParameterInstance = new List<ScriptInfo<UnitParameter>>();
        private static List<ScriptInfo<BuildingParameter>> buildingParameterInstance = new List<ScriptInfo<BuildingParameter>>();
        private static List<ScriptInfo<ResourceParameter>> resourceParameterInstance = new List<ScriptInfo<ResourceParameter>>();
        private static List<ScriptInfo<UnselectableObstacleParameter>> unselectableObstacleParameterInstance = new List<ScriptInfo<UnselectableObstacleParameter>>();
        private static List<ScriptInfo<BulletParameter>> bulletParameterInstance = new List<ScriptInfo<BulletParameter>>();
        private static List<ScriptInfo<TextureEffectParameter>> textureEffectParameterInstance = new List<ScriptInfo<TextureEffectParameter>>();
        private static List<ScriptInfo<ModelEffectParameter>> modelEffectParameterInstance = new List<ScriptInfo<ModelEffectParameter>>();
        private static List<ScriptInfo<EffectParameter>> effectParameterInstance = new List<ScriptInfo<EffectParameter>>();
        private static List<ScriptInfo<SoundEffectParameter>> soundEffectParameterInstance = new List<ScriptInfo<SoundEffectParameter>>();
        private static List<ScriptInfo<Mission>> missionInstance = new List<ScriptInfo<Mission>>();
        private static List<ScriptInfo<COM>> comInstance = new List<ScriptInfo<COM>>();
        private static List<ScriptInfo<BombParameter>> bombParameterInstance = new List<ScriptInfo<BombParameter>>();

        /// <summary>
        /// 全ての型の、Cacheを削除します。
        /// </summary>
        public static void Clear()
        {
            // Only the thirteen lists are emptied. MissionInformations, ExternalMapInformations
            // and MissionToExternalMapInformations keep their last values until the next Load.
            factionParameterInstance.Clear();
            unitParameterInstance.Clear();
            buildingParameterInstance.Clear();
            resourceParameterInstance.Clear();
            unselectableObstacleParameterInstance.Clear();
            bulletParameterInstance.Clear();
            textureEffectParameterInstance.Clear();
            modelEffectParameterInstance.Clear();
            effectParameterInstance.Clear();
            soundEffectParameterInstance.Clear();
            missionInstance.Clear();
            comInstance.Clear();
            bombParameterInstance.Clear();
        }

        #endregion

        /// <summary>
        /// 渡されたMOD用のコンパイルパラメータから全ての必要な情報を取得します。
        /// </summary>
        /// <param name="params">MOD用のコンパイルパラメータ</param>
        public static void Load(params ModCompileParameter[] @params)
        {
            // Each parameter is compiled, and null results from failed compiles are dropped.
            // ToList compiles everything once up front, since the private Load enumerates the
            // sequence many times. A List is not an array, so this resolves to the private
            // IEnumerable overload.
            Load(@params.Select(p => Script.Compile(p.ConditionalCompilationSymbols, p.ModDirectory)).Where(a => a != null).ToList());
        }

        public static void LoadFromDirectory(IEnumerable<string> conditionalCompilationSymbols, string modDirectory)
        {
            var assembly = Script.Compile(conditionalCompilationSymbols, modDirectory);
            // A failed compile still runs Load with no assemblies. That refreshes mission and map
            // info from what is already cached.
            Load(assembly == null ? new Assembly[0] : new[] { assembly });
        }

        /// <summary>
        /// 渡せされたアセンブリから全ての必要な情報を取得します。
        /// </summary>
        public static void Load(params Assembly[] scriptAssembly)
        {
            // AsEnumerable makes the call bind to the private overload. Passing the array directly
            // would call this same method again.
            Load(scriptAssembly.AsEnumerable());
        }

        /// <summary>
        /// Yields the ancestors from the direct base upward, leaving out the type itself. Example:
        /// for C : B : A, it yields B, A, then Object.
        /// </summary>
        private static IEnumerable<Type> BaseTypes(this Type type)
        {
            if (type.BaseType != null)
            {
                yield return type.BaseType;
                foreach (var __ in type.BaseType.BaseTypes())
                    yield return __;
            }
        }

        /// <summary>
        /// Matches by FullName string, not by Type identity, so a base with the same full name from
        /// another assembly also matches. Nested classes have IsPublic false and are skipped. Only
        /// the assembly and full name are stored; nothing is created here.
        /// </summary>
        private static IEnumerable<ScriptInfo<T>> CreateScriptInformations<T>(IEnumerable<Assembly> scriptAssembly, string name) where T : class
        {
            return scriptAssembly.SelectMany(a => a.GetTypes())
                                 .Where(a => a.IsPublic && !a.IsAbstract && a.IsClass && a.BaseTypes().Any(__ => __.FullName == name))
                                 .Select(a => new ScriptInfo<T>(a.Assembly, a.FullName));
        }

        /// <summary>
        /// 渡されたアセンブリから全ての必要な情報を取得します。
        /// </summary>
        private static void Load(IEnumerable<Assembly> scriptAssembly)
        {
            // Runs over the whole assembly set before any list is touched.
            Script.ScriptCheck(scriptAssembly);

            // Each kind uses the same scan. Lists are appended, so loading the same assembly twice
            // registers its classes twice.
            factionParameterInstance.AddRange(CreateScriptInformations<FactionParameter>(scriptAssembly, typeof(FactionParameter).FullName));
            unitParameterInstance.AddRange(CreateScriptInformations<UnitParameter>(scriptAssembly, typeof(UnitParameter).FullName));
            buildingParameterInstance.AddRange(CreateScriptInformations<BuildingParameter>(scriptAssembly, typeof(BuildingParameter).FullName));
            resourceParameterInstance.AddRange(CreateScriptInformations<ResourceParameter>(scriptAssembly, typeof(ResourceParameter).FullName));
            unselectableObstacleParameterInstance.AddRange(CreateScriptInformations<UnselectableObstacleParameter>(scriptAssembly, typeof(UnselectableObstacleParameter).FullName));
            bulletParameterInstance.AddRange(CreateScriptInformations<BulletParameter>(scriptAssembly, typeof(BulletParameter).FullName));
            textureEffectParameterInstance.AddRange(CreateScriptInformations<TextureEffectParameter>(scriptAssembly, typeof(TextureEffectParameter).FullName));
            modelEffectParameterInstance.AddRange(CreateScriptInformations<ModelEffectParameter>(scriptAssembly, typeof(ModelEffectParameter).FullName));
            effectParameterInstance.AddRange(CreateScriptInformations<EffectParameter>(scriptAssembly, typeof(EffectParameter).FullName));
            soundEffectParameterInstance.AddRange(CreateScriptInformations<SoundEffectParameter>(scriptAssembly, typeof(SoundEffectParameter).FullName));
            missionInstance.AddRange(CreateScriptInformations<Mission>(scriptAssembly, typeof(Mission).FullName));
            comInstance.AddRange(CreateScriptInformations<COM>(scriptAssembly, typeof(COM).FullName));
            bombParameterInstance.AddRange(CreateScriptInformations<BombParameter>(scriptAssembly, typeof(BombParameter).FullName));
            // Rebuilt from every accumulated mission, including earlier loads. Each one is created
            // with Create just to read its metadata.
            MissionInformations = missionInstance.Select(m =>
                {
                    var inst = m.Create();
                    return new MissionInformation
                    {
                        Name = inst.Name,
                        Description = inst.Description,
                        Mode = inst.Mode,
                        TheNumberOfSelectableTeams = inst.TheNumberOfSelectableTeams,
                        TheNumberOfMaximumSelectablePlayersInTeam = inst.TheNumberOfMaximumSelectablePlayersInTeam,
                        FullName = m.FullName
                    };
                }).ToArray();

            var path = string.Empty;
            // Relative path, resolved against the process's current directory.
            path = "MOD/Map/";
            if (Directory.Exists(path))
            {
                // Searches subfolders too. Files for which LoadFromExternal returns false are
                // dropped. The anonymous pair keeps each file next to the info it loads into.
                ExternalMapInformations = Directory.GetFiles(path, "*.map", SearchOption.AllDirectories)
                                   .Select(mapFile => new { mapFile, info = new MapInformation() })
                                   .Where(x => x.info.LoadFromExternal(x.mapFile))
                                   .Select(x => x.info)
                                   .ToArray();
                // A new dictionary replaces the previous one on every Load.
                MissionToExternalMapInformations = new Dictionary<string, List<MapInformation>>();
                foreach (var info in ExternalMapInformations)
                {
                    // A map naming several missions is added to each mission's list. A mission
                    // named twice in one map adds that map twice.
                    foreach (var mission in info.Mission)
                    {
                        if (!MissionToExternalMapInformations.ContainsKey(mission))
                        {
                            MissionToExternalMapInformations.Add(mission, new List<MapInformation>());
                        }
                        MissionToExternalMapInformations[mission].Add(info);
                    }
                }
            }
            else
            {
                // Without the folder, both map members are set to empty rather than left null.
                ExternalMapInformations = new MapInformation[] { };
                MissionToExternalMapInformations = new Dictionary<string, List<MapInformation>>();
            }
        }
    }

}
