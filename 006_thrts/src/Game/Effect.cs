/*
 * Wraps one playing effect handle and keeps it in step with the game each frame. The setters only
 * record position, rotation and scale and mark them changed. Update then pushes those values to
 * the handle, follows a related bullet or target object, pauses or resumes with the game, and
 * recomputes the screen position. Draw uses that screen position to decide each frame whether the
 * handle is shown. It hides the handle when the effect is gone, far off screen, restricted to
 * allies, or hidden in fog. Update should run before Draw so that the screen position is current.
 */
using umw;

namespace thrts.Game
{
    /// <summary>
    /// 視覚エフェクト
    /// </summary>
    class Effect
        : IEffect
    {
        /// <summary>
        /// エフェクトが存在するか
        /// </summary>
        public bool Exists { get; private set; }
        /// <summary>
        /// エフェクト
        /// </summary>
        public EffectParameter Parameter { get; private set; }
        /// <summary>
        /// このオブジェクトが属するワールド
        /// </summary>
        public World World { get; private set; }
        /// <summary>
        /// エフェクトエリアマップチップ座標
        /// </summary>
        umw.Point2D maptipPos;
        /// <summary>
        /// エフェクトの同盟者にのみ表示するかどうか
        /// </summary>
        public bool IsShownToOnlyAlly { get; set; }
        /// <summary>
        /// エフェクトの絶対座標
        /// </summary>
        umw.Vector2D position = new umw.Vector2D();

        /// <summary>
        /// Game-space position. Update passes it to the handle as the translation and converts it
        /// into the screen position that Draw reads.
        /// </summary>
        Vector3D pos;

        /// <summary>
        /// エフェクトの絶対座標（ゲーム上の座標）
        /// </summary>
        public Vector3D Pos
        {
            get
            {
                return this.pos;
            }
            set
            {
                // Goes through SetPosition so that the handle and the screen position are
                // refreshed on the next Update.
                SetPosition(value);
            }
        }

        /// <summary>
        /// エフェクトの方向
        /// </summary>
        Vector3D rot;
        /// <summary>
        /// サイズ
        /// </summary>
        Vector3D scale = new Vector3D(1f, 1f, 1f);

        /// <summary>
        /// 情報を書き換えたかどうか
        /// </summary>
        bool changed = true;
        /// <summary>
        /// 絶対座標を書き換えたかどうか
        /// </summary>
        bool changedPosition = true;
        /// <summary>
        /// エフェクトのハンドル
        /// </summary>
        umw.EffectHandle handle;
        /// <summary>
        /// エフェクトが属する陣営
        /// </summary>
        IFaction faction;

        /// <summary>
        /// 霧の向こう側でも表示するかどうか
        /// </summary>
        public bool IsShownInFog { get; set; }

        /// <summary>
        /// 紐付ける対象オブジェクトのデータ
        /// </summary>
        public ITargetObject RelatedTargetObject { get; set; }

        /// <summary>
        /// 紐付ける対象オブジェクトのデータ
        /// </summary>
        public IBullet RelatedBullet { get; set; }

        /// <summary>
        /// 紐付ける対象オブジェクトが存在しなくなった場合にエフェクトを停止させるか
        /// </summary>
        public bool StopWhenRelatedObjectIsRemoved { get; set; }

        /// <summary>
        /// 紐付ける対象オブジェクトが存在しなくなった場合にエフェクトの Root を停止するか
        /// </summary>
        public bool StopRootWhenRelatedObjectIsRemoved { get; set; }

        /// <summary>
        /// Root が消去された時に Root の要素が見えなくなるか
        /// </summary>
        public bool IsRootRemoved { get; private set; }

        /// <summary>
        /// エフェクトを作成する
        /// </summary>
        /// <param name="world">ワールドデータ</param>
        /// <param name="parameter">エフェクトのパラメータ</param>
        /// <param name="pos">エフェクトの座標</param>
        /// <param name="faction">エフェクトが属する陣営</param>
        public Effect(World world, EffectParameterValue parameter, Vector3D pos, IFaction faction)
        {
            World = world;
            this.Parameter = parameter.Parameter;
            this.IsRootRemoved = false;
            // Playback starts as soon as the effect is constructed. The effect counts as existing
            // until it is stopped or until the handle reports that it no longer exists.
            handle = world.FieldScene.PlayEffect(parameter.Effect);
            Exists = true;
            IsShownInFog = false;
            IsShownToOnlyAlly = false;
            this.pos = pos;
            this.faction = faction;
            this.RelatedTargetObject = null;
            this.RelatedBullet = null;
            this.StopWhenRelatedObjectIsRemoved = false;
            this.StopRootWhenRelatedObjectIsRemoved = false;
        }

        /// <summary>
        /// インスタンス数を返す
        /// </summary>
        /// <returns>インスタンス数</returns>
        public int GetInstanceCount()
        {
            return handle.GetInstanceCount();
        }

        /// <summary>
        /// エフェクトハンドルの座標をエフェクトの座標に設定する
        /// </summary>
        /// <param name="pos">座標</param>
        public void SetPosition(Vector3D pos)
        {
            this.pos = pos;
            this.changed = true;
            // Two flags are set: changed makes Update push the transform to the handle, and
            // changedPosition also makes it recompute the screen position.
            this.changedPosition = true;
        }

        /// <summary>
        /// エフェクトハンドルの方向をエフェクトの方向に設定する
        /// </summary>
        /// <param name="rot">方向</param>
        public void SetRotation(Vector3D rot)
        {
            this.rot = rot;
            // Rotation and scale set only changed, so they never trigger a screen-position
            // recalculation.
            this.changed = true;
        }

        /// <summary>
        /// エフェクトハンドルの大きさをエフェクトの大きさに設定する
        /// </summary>
        /// <param name="scale">大きさ</param>
        public void SetScale(Vector3D scale)
        {
            this.scale = scale;
            this.changed = true;
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void Update()
        {
            if (World.CanProgressGames())
            {
                // When the related bullet is gone, stopping the root takes precedence over a full
                // stop. Only a full stop marks this effect as no longer existing, and with neither
                // flag set the effect keeps playing.
                if (RelatedBullet != null)
                    if (RelatedBullet.Exists == false)
                    {
                        if (StopRootWhenRelatedObjectIsRemoved)
                        {
                            handle.StopRoot();
                        }
                        else if (StopWhenRelatedObjectIsRemoved)
                        {
                            handle.Stop();
                            Exists = false;
                        }
                    }
                // A related target object gets the same handling, except that it reports its
                // existence through a method.
                if (RelatedTargetObject != null)
                    if (!RelatedTargetObject.Exists())
                    {
                        if (StopRootWhenRelatedObjectIsRemoved)
                        {
                            handle.StopRoot();
                        }
                        else if (StopWhenRelatedObjectIsRemoved)
                        {
                            handle.Stop();
                            Exists = false;
                        }
                    }

                // The effect follows whichever related objects are set. If both are set, the
                // target object's position is applied last and wins.
                if (RelatedBullet != null)
                    SetPosition(RelatedBullet.Position);

                if (RelatedTargetObject != null)
                    SetPosition(RelatedTargetObject.Pos);

                // Resumes playback on every frame where the game can progress, which undoes a
                // pause from an earlier frame where it could not.
                handle.Resume();

                UpdateGame();
            }
            else
            {
                handle.Pause();
            }

            if (changed)
            {
                // Game Y and Z are swapped when passed to the handle, for scale, rotation and
                // translation alike.
                handle.SetSRT(scale.X, scale.Z, scale.Y, rot.X, rot.Z, rot.Y, pos.X, pos.Z, pos.Y);
                if (this.changedPosition)
                {
                    // 表示する座標を更新する
                    float screenX, screenY;
                    // Converts the map position to screen coordinates and stores them in position
                    // for Draw's off-screen test.
                    Utl.MapPostoScreenPos(out screenX, out screenY, pos.X, pos.Y, pos.Z);
                    this.position.X = screenX;
                    this.position.Y = screenY;
                    changedPosition = false;
                }
                changed = false;
            }
        }

        /// <summary>
        /// ゲーム情報を更新する
        /// </summary>
        void UpdateGame()
        {
            // 死亡判定
            if (this.Exists && !handle.Exists()) this.Exists = false;
        }

        /// <summary>
        /// 描画する
        /// </summary>
        public void Draw()
        {
            if (!this.Exists) // すでに死んでいるなら
            {
                handle.Hide();
                return;
            }

            // 画面外なら描画しない
            Vector2D plotPos;
            // Works out the position relative to the current view. Anything more than 256 pixels
            // outside the screen on any side is hidden; for example, X of -300 hides the effect
            // while -200 passes.
            plotPos.X = this.position.X - World.UIScene.ViewStatus.ScreenPosition.X;
            plotPos.Y = this.position.Y - World.UIScene.ViewStatus.ScreenPosition.Y;
            if (plotPos.X < -256.0f || plotPos.X >ScreenConfiguration.ScreenWidth  + 256.0f ||
                plotPos.Y < -256.0f || plotPos.Y >ScreenConfiguration.ScreenHeight + 256.0f)
            {
                handle.Hide();
                return;
            }

            // Finds the map tile of the effect, which the fog check below uses.
            World.Map_.GetMapTipIndex(out this.maptipPos, this.pos.X, this.pos.Y);

            // 敵から見えるなら表示しない
            if (this.IsShownToOnlyAlly && this.faction != null && !World.IsSameTeam(this.faction, World.Factions[World.UIScene.CurrentPlayerID]))
            {
                // Reached only for an ally-only effect with a faction that is not on the current
                // player's team.
                handle.Hide();
                return;
            }

            // 霧の中で霧の向こう側じゃないなら表示しない
            if (IsShownInFog == false && World.Map_.BeSeen(World.Factions[World.UIScene.CurrentPlayerID], this.maptipPos.X, this.maptipPos.Y) == false)
            {
                // Reached when the effect is not meant to show in fog and the current player's
                // faction cannot see its tile.
                handle.Hide();
                return;
            }

            // Reached only after every check passes. Each failing check hides the handle, so
            // visibility is decided anew on each Draw.
            handle.Show();
        }

        /// <summary>
        /// 停止する
        /// </summary>
        public void Stop()
        {
            handle.Stop();
        }
         /// <summary>
        /// Rootを停止する
        /// </summary>
        public void StopRoot()
        {
            // Records that the root was removed before stopping it.
            this.IsRootRemoved = true;
            handle.StopRoot();
        }
    }
}
