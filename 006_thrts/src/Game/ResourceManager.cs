/*
 * Keeps the resources placed on a grid map in three indexes that always change together: 256
 * spatial buckets, each covering 16×16 grid cells, a flat list, and a dictionary keyed by unique
 * ID. Create adds a resource to all three. Removal is deferred: AddRemovingQueue only queues the
 * resource, and Update later disposes it and removes it from each index. Draw only visits buckets
 * near the visible screen and records which resources report a successful draw. The next Update
 * resets those resources, so each frame is expected to call Draw and then Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace thrts.Game {
    /// <summary>
    /// 資源管理を担当するクラスです。
    /// </summary>
    /// <remarks>
    /// it's not thread safe.
    /// </remarks>
    class ResourceManager : IResourceManager, IDisposable {
        /// <summary>
        /// 分割数
        /// </summary>
        private const int DivisionCount = 16;

        /// <summary>
        /// そのワールド
        /// </summary>
        public World World { get; private set; }

        /// <summary>
        /// 時間を得ます
        /// </summary>
        private int time;

        /// <summary>
        /// 資源を取得します
        /// </summary>
        private List<Resource>[] resources = new List<Resource>[16*16];

        /// <summary>
        /// 全資源を取得します
        /// </summary>
        private List<Resource> allResources = new List<Resource>();

        /// <summary>
        /// 削除要請がされているResourceを得ます
        /// </summary>
        private Queue<Resource> removingQueue = new Queue<Resource>();

        /// <summary>
        /// 一意の番号から
        /// </summary>
        private Dictionary<int, Resource> uniqueIDtoResource = new Dictionary<int, Resource>();

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="world"></param>
        public ResourceManager(World world) {
            this.World = world;
            // Each of the 256 buckets gets an empty list, so Create, Draw and Update can use any
            // bucket without a null check.
            for(int i=0; i<resources.Length; i++) {
                resources[i] = new List<Resource>();
            }
        }

        /// <summary>
        /// 一意のIDから資源を取得します
        /// </summary>
        /// <param name="uniqueID"></param>
        /// <returns></returns>
        public Resource GetResourceWithUniqueID(int uniqueID) {
            // Throws KeyNotFoundException when the ID was never created or has already been
            // removed by Update; TryGetResourceWithUniqueID returns null instead.
            return this.uniqueIDtoResource[uniqueID];
        }
        
        /// <summary>
        /// 一意のIDから資源を取得します
        /// </summary>
        /// <param name="uniqueID"></param>
        /// <returns></returns>
        public Resource TryGetResourceWithUniqueID(int uniqueID) {
            if (!this.uniqueIDtoResource.ContainsKey(uniqueID)) return null;

            return this.GetResourceWithUniqueID(uniqueID);
        }

        /// <summary>
        /// 全資源を取得します
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Resource> GetAllResources() {
            // Returns the dictionary's live value collection, so resources queued for removal
            // still appear until Update runs. Enumerating it while Create or Update changes the
            // dictionary throws.
            return this.uniqueIDtoResource.Values;
        }

        /// <summary>
        /// 特定の資源を取得します。
        /// </summary>
        /// <param name="predicate">述語</param>
        /// <returns></returns>
        public IEnumerable<IResource> GetResources(Func<IResource, bool> predicate) {
            // Unlike GetAllResources, this skips null entries and resources whose Exists() is
            // false before applying the predicate. Evaluation is lazy, at enumeration time.
            return allResources.Where(a => a != null && a.Exists()).Where(predicate);
        }

        /// <summary>
        /// 資源を作成します
        /// </summary>
        /// <param name="parameter">引数</param>
        /// <param name="gridX">マップのグリッド位置X</param>
        /// <param name="gridY">マップのグリッド位置Y</param>
        /// <returns></returns>
        public IResource Create(ResourceParameterValue parameter, int gridX, int gridY) {

            // Bucket index is row × 16 + column; for example, grid cell (40, 20) gives column 2,
            // row 1 and area 18. Grid coordinates from 0 to 255 map onto buckets 0 to 255.
            int divisionX = gridX / DivisionCount;
            int divisionY = gridY / DivisionCount;
            int area = divisionY * 16 + divisionX;
            int uniqueID = this.World.GetUniqueID();

            Resource resource = new Resource(this.World, uniqueID, parameter, parameter.ResourceKindID, area, gridX, gridY);
            resources[area].Add(resource);
            // Dictionary.Add throws on a repeated ID, and by then the resource is already in its
            // bucket.
            this.uniqueIDtoResource.Add(uniqueID, resource);
            this.allResources.Add(resource);

            // The callback runs after registration, so it can already look the resource up by its
            // ID.
            parameter.Parameter.OnCreated(resource);

            return resource;
        }

        /// <summary>
        /// 資源を作成します
        /// </summary>
        /// <param name="parameter">引数</param>
        /// <param name="gridX">マップのグリッド位置X</param>
        /// <param name="gridY">マップのグリッド位置Y</param>
        /// <returns></returns>
        public IResource Create(String parameter, int gridX, int gridY) {

            // Matches the full type name of each parameter's object. When none matches, param is
            // null and the Create call throws when it reads param's fields.
            var param = this.World.Map_.ResourceParameters.FirstOrDefault(r => r.Parameter.GetType().FullName == parameter);
            var ret = this.Create(param, gridX, gridY);

            return ret;
        }

        /// <summary>
        /// リソースを更新します。
        /// </summary>
        public void Update() {

            // Resets the resources recorded by the previous Draw.
            foreach(var item in drawn) {
                item.Reset();
            }
            this.drawn.Clear();

            // Each queued resource is disposed and removed from all three indexes; its stored
            // ResourceArea locates its bucket. List removal is linear in the list's size.
            foreach (var item in this.removingQueue) {
                item.Dispose();
                this.uniqueIDtoResource.Remove(item.UniqueID);
                resources[item.ResourceArea].Remove(item);
                this.allResources.Remove(item);
            }
            this.removingQueue.Clear();
        }

        /// <summary>
        /// 削除要請をします
        /// </summary>
        /// <param name="resource"></param>
        public void AddRemovingQueue(Resource resource) {
            this.removingQueue.Enqueue(resource);
        }

        /// <summary>
        /// 正常に描画されたリソース
        /// </summary>
        private List<Resource> drawn = new List<Resource>();

        /// <summary>
        /// すべての資源を描画します
        /// </summary>
        public void Draw() {
            float gridL, gridU;
            float gridR, gridD;
            // Projects the top-left and bottom-right screen corners into map coordinates.
            Utl.ScreenPostoMapPos(World.UIScene.ViewStatus.ScreenPosition.X, World.UIScene.ViewStatus.ScreenPosition.Y, out gridL, out gridU);
            Utl.ScreenPostoMapPos(World.UIScene.ViewStatus.ScreenPosition.X + ScreenConfiguration.ScreenWidth, World.UIScene.ViewStatus.ScreenPosition.Y + ScreenConfiguration.ScreenHeight, out gridR, out gridD);

            // Divides by 32 to get grid cells, then by 16 to get a bucket; for example, map x 1100
            // gives cell 34 and bucket 2.
            int iL = (int)(gridL / 32f) / DivisionCount;
            int iU = (int)(gridU / 32f) / DivisionCount;
            int iR = (int)(gridR / 32f) / DivisionCount;
            int iD = (int)(gridD / 32f) / DivisionCount;


            // Min and max keep the range ordered whichever way the projection orders the corners.
            int minL = Math.Min(iL, iR);
            int maxR = Math.Max(iL, iR);
            int minU = Math.Min(iU, iD);
            int maxD = Math.Max(iU, iD);

            // Widens the range by one bucket on each side so resources just outside the view are
            // still drawn. The range is then clamped to 0..15.
            minL--;
            minU--;
            maxR++;
            maxD++;

            minL = Math.Max(0, minL);
            minU = Math.Max(0, minU);
            maxR = Math.Min(15, maxR);
            maxD = Math.Min(15, maxD);

            for (int y = minU; y <= maxD; y++) {
                for (int x = minL; x <= maxR; x++) {
                    foreach (var resource in resources[y * DivisionCount + x]) {
                        // time counts Draw calls and goes up by one per call.
                        if (resource.Draw(this.time)) {
                            this.drawn.Add(resource);
                        }
                    }
                }
            }

            time++;
        }

        /// <summary>
        /// デストラクタです
        /// </summary>
        ~ResourceManager() {
            // The finalizer runs the same cleanup when Dispose was never called.
            Dispose();
        }

        /// <summary>
        /// 破棄処理を行います
        /// </summary>
        public void Dispose() {
            // Disposes every bucketed resource but leaves all indexes filled. SuppressFinalize
            // stops the finalizer from repeating the work.
            lock (this) {
                foreach (var item in this.resources) {
                    foreach (var res in item) {
                        if (res != null) res.Dispose();
                    }
                }

                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// ミニマップの描画を行います
        /// </summary>
        public void DrawMiniMap() {
            // The minimap visits every bucket, with no screen culling.
            foreach (var item in this.resources) {
                foreach (var res in item) {
                    if (res != null) res.DrawMiniMap();
                }
            }
        }
    }
}
