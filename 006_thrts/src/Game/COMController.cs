/*
 * Serves a computer opponent that belongs to one faction. It passes random draws through to the
 * world, selects units and buildings by own faction or enemy team, tests whether a square of grid
 * cells can take a building, and gathers enemy auto-attacked buildings near an ally pathway.
 * Initialize and Update are empty here. DebugMode gates both WriteLine logging and the pathway
 * drawing. The map queries cast World back to the concrete World class; the constructor only
 * accepts that class, so the cast holds for any instance built through it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using umw;

namespace thrts.Game
{
    /// <summary>
    /// COM用コアクラス
    /// </summary>
    class COMController : ICOMController
    {
        /// <summary>
        /// ワールド
        /// </summary>
        public IWorld World { get; private set; }
        /// <summary>
        /// COMが属している勢力
        /// </summary>
        public IFaction Faction { get; private set; }
        /// <summary>
        /// COMの難易度
        /// </summary>
        public COMDifficulty Difficulty { get; private set; }

        /// <summary>
        /// デバッグモードならTrue
        /// </summary>
        public bool DebugMode { get; set; }



        /// <summary>
        /// COM用コアクラスのインスタンスを初期化します
        /// </summary>
        /// <param name="world">ワールド</param>
        /// <param name="faction">COMが属している勢力</param>
        /// <param name="comDifficulty">COMの難易度</param>
        public COMController(World world, Faction faction, COMDifficulty comDifficulty)
        {
            World = world;
            Faction = faction;
            // Debug output is off until a caller sets DebugMode, so WriteLine and the pathway
            // drawing do nothing by default.
            DebugMode = false;
            Difficulty = comDifficulty;
        }

        /// <summary>
        /// COM初期化
        /// </summary>
        public void Initialize()
        {

        }

        /// <summary>
        /// COM動作
        /// </summary>
        public void Update()
        {
        }


        /// <summary>
        /// 次の乱数を返す
        /// </summary>
        /// <returns>次の乱数</returns>
        public int NextRand()
        {
            // Every draw advances the world's own random sequence, so the COM and the world share
            // one stream of numbers.
            return World.NextRand();
        }


        /// <summary>
        /// 次の乱数を返す
        /// </summary>
        /// <param name="max">最大値</param>
        /// <returns>次の乱数</returns>
        public int NextRand(int max)
        {
            return World.NextRand(max);
        }


        /// <summary>
        /// 指定した値の範囲内で次の乱数を返す
        /// </summary>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <returns>次の乱数</returns>
        public int NextRand(int min, int max)
        {
            return World.NextRand(min, max);
        }

        /// <summary>
        /// 次の乱数を返す
        /// </summary>
        /// <returns>次の乱数</returns>
        public double NextRandDouble()
        {
            return World.NextRandDouble();
        }

        /// <summary>
        /// 自軍のユニットを取得
        /// </summary>
        /// <param name="predicate">指定した条件に当てはまる場合はtrueを返すデリゲート</param>
        /// <returns>プレイヤーのユニット列</returns>
        public IEnumerable<IUnit> GetMyUnits(Func<IUnit, bool> predicate)
        {
            // "Mine" means the very same Faction, while the enemy queries below test for a
            // different Team. A faction on the same team but not this one therefore appears in
            // neither set.
            return World.UnitManager.GetUnits(x => x.Faction == this.Faction && predicate(x));
        }



        /// <summary>
        /// 敵軍のユニットを取得
        /// </summary>
        /// <param name="predicate">指定した条件に当てはまる場合はtrueを返すデリゲート</param>
        /// <returns>敵のユニット列</returns>
        public IEnumerable<IUnit> GetEnemyUnits(Func<IUnit, bool> predicate)
        {
            // Whatever the predicate says, anything on this faction's team is excluded.
            return World.UnitManager.GetUnits(x => x.Faction.Team != this.Faction.Team && predicate(x));
        }

        /// <summary>
        /// 自軍の中にある建物を取得
        /// </summary>
        /// <param name="predicate">指定した条件に当てはまる場合はtrueを返すデリゲート</param>
        /// <returns>プレイヤーの建物列</returns>
        public IEnumerable<IBuilding> GetMyBuildings(Func<IBuilding, bool> predicate)
        {
            return World.BuildingManager.GetBuildings(x => x.Faction == this.Faction && predicate(x));
        }


        /// <summary>
        /// 敵軍の建物を取得
        /// </summary>
        /// <param name="predicate">指定した条件に当てはまる場合はtrueを返すデリゲート</param>
        /// <returns>敵の建物列</returns>
        public IEnumerable<IBuilding> GetEnemyBuildings(Func<IBuilding, bool> predicate)
        {
            return World.BuildingManager.GetBuildings(x => x.Faction.Team != this.Faction.Team && predicate(x));
        }






        /// <summary>
        /// 指定した位置に建物を置けるかどうか調べる
        /// </summary>
        /// <param name="buildingParam">建物パラメータ</param>
        /// <param name="gridPos">中心のグリッド座標</param>
        /// <param name="size">中心から見た建物の大きさ(64で１)</param>
        /// <returns>置けないならtrue</returns>
        public bool HasObstacleToBuild(BuildingParameter buildingParam, Point2D gridPos, int size)
        {
            // Integer division sets the top-left cell. For centre (10,10) and size 3 the loops
            // cover cells 9 to 11 on each axis. For size 2 they cover 9 to 10, so even sizes reach
            // one cell further toward lower coordinates.
            int buildingLeft = gridPos.X - size / 2;
            int buildingTop = gridPos.Y - size / 2;
            var w = World as World;
            for (int y = buildingTop; y < buildingTop + size; y++)
            {
                for (int x = buildingLeft; x < buildingLeft + size; x++)
                {
                    var pos = new umw.Point2D(x, y);
                    //マップ外に設置不可
                    if (w.Map_.OutofMap(x, y)) { return true; }

                    // Buildings allowed on ramps skip the height test; for the others an odd
                    // height value counts as a ramp.
                    if (!buildingParam.IsBuiltOnRamp)
                    {
                        int height = w.Map_.GetHeight(x, y);
                        //坂道では建てることが出来ない
                        if (height % 2 == 1)
                        {
                            return true;
                        }
                    }

                    //平坦な地形であることを判定
                    if (!w.IsFlatFromMaptip(w.Map_, pos, 1))
                    {
                        return true;
                    }
                    //選択されない障害物（がけ、水没ゾーン（建物の設置を許可する）を除く）に阻まれている
                    if (w.HasUnselectableObstacleFromMapTip(pos, 1, 2.0f))
                    {
                        // The tests run in order and stop at the first failing cell: map edge,
                        // ramp, flatness, unselectable obstacles, then other obstacles.
                        return true;
                    }
                    //ユニット以外の障害物がある
                    var attackerObstacles = w.GetObstacleFromMapTip(pos, 1, 2.0f).Where((a) => !(a is Unit));
                    if (attackerObstacles.Any())
                    {
                        return true;
                    }
                }
            }
            // False is reached only after every cell in the square has passed every test.
            return false;
        }







        /// <summary>
        /// デバッグモードならワールドにログを出させる
        /// </summary>
        /// <param name="ind">インデント</param>
        /// <param name="format">フォーマット</param>
        /// <param name="arg">引数</param>
        public void WriteLine(int ind, string format, params object[] arg)
        {
            // When DebugMode is false the format and arguments are ignored.
            if (!DebugMode) { return; }
            World.WriteLine(ind, format, arg);
        }



        /// <summary>
        /// 指定点から指定点に向かう経路上にある建物を返す
        /// </summary>
        /// <param name="start">始点</param>
        /// <param name="end">終点</param>
        /// <returns>経路上にある建物</returns>
        public IEnumerable<IBuilding> GetEnemyBuildingsOnPathway(Vector2D start, Vector2D end)
        {
            var w = (World as World);
            //経路上にある点を取得
            var pathPoints = w.FieldScene.GridMap.GetAllyPathwayPoints(this.Faction.Team, start.X, start.Y, end.X, end.Y);

            // buildings starts as an empty sequence, so an empty path makes the method return an
            // empty sequence.
            IEnumerable<IBuilding> buildings = Enumerable.Empty<IBuilding>();
            //取得した点ひとつずつに対して円で判定をする（本気を出せば矩形って手もあるけどコストの問題がね）
            foreach (var p in pathPoints)
            {
                //点を中心に仮想的に防衛範囲300の塔を作った時に、防衛範囲内に存在する建物を取得する（防衛範囲は300だけど円の当たり判定にするときは半径を300*0.96の288にする）
                var col = w.GetObjectFromCircle(new Circle2D(300 * 0.96f, new Vector2D(p.X, p.Y)));
                // The filter runs lazily. Team and IsAttackedAutomatically are checked each time
                // the result is enumerated, and a building within range of several points appears
                // once for each of them.
                var bc = col.OfType<IBuilding>().Where(a => a.Faction.Team != this.Faction.Team && a.Parameter.IsAttackedAutomatically);
                if (buildings != null)
                {
                    //繰り返し処理で得られた建物を追加
                    buildings = buildings.Concat(bc);
                }
                else
                {
                    //一番最初は追加するコレクションが無いので置き換える
                    buildings = bc;
                }
            }


            //デバッグモードなら経路と対象の建物を描画する
            if (DebugMode)
            {
                //線
                for (int i = 0; i < pathPoints.Length - 1; i++)
                {
                    // Each pair of neighbouring points gets one segment drawn 5 units above the
                    // map height, so n points give n-1 segments.
                    w.FieldScene.DrawLine(
                        new umw.Vector3D(pathPoints[i].X, pathPoints[i].Y, w.Map.GetHeightOnPoint(pathPoints[i].X, pathPoints[i].Y) + 5.0f),
                        new umw.Vector3D(pathPoints[i + 1].X, pathPoints[i + 1].Y, w.Map.GetHeightOnPoint(pathPoints[i + 1].X, pathPoints[i + 1].Y) + 5.0f),
                        0, 6.0f, null, false);
                }
                //対象になっている建物に矩形で枠を書く
                foreach (var building in buildings)
                {
                    // The box side is Size × 32 + 10; for example, Size 2 gives 74.
                    w.FieldScene.DrawDebugRectangle(new umw.Vector3D(building.Pos.X, building.Pos.Y, building.Pos.Z + 5.0f), building.Size * 32.0f + 10.0f, building.Size * 32.0f + 10.0f, umw.Color.White);
                }
            }


            // The result is a chain of Concat calls, one link per path point, with no removal of
            // duplicates.
            return buildings;
        }
    }
}
