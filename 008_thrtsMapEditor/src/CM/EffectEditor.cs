/*
 * Backs the effect editing panel. In the Add tab, a left click on terrain places the chosen effect
 * template at the clicked world point. In the Edit tab, the selected existing effect gets its
 * rotation, scale and height offset edited through bound properties, and Update marks it with two
 * rings. The bound parameter properties read 0 unless the Edit tab is active with an effect
 * selected. Any change to the selection or a parameter re-notifies all of them together. SetEvents
 * resets the cursor and subscribes mouse handlers only for the Add tab, sharing core.OnEventFlag
 * with the other editors.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using Vector2D = umw.Vector2D;
using Vector3D = umw.Vector3D;

/// <summary>
/// マップエディタのエフェクト編集の定義
/// </summary>
namespace thrtsMapEditor.CM
{
    /// <summary>
    /// エフェクト編集パラメータの定義
    /// </summary>
    class EffectEditor : PropertyChangedClass
    {
        /// <summary>
        /// エフェクト編集のタブの列挙値
        /// </summary>
        public enum Tab
        {
            /// <summary>
            /// Add places new effects by clicking; Edit changes an effect chosen from EffectList.
            /// </summary>
            Add,
            Edit,
        }

        private Core core;

        /// <summary>
        /// 追加対象のエフェクト
        /// </summary>
        private EffectParameter selectedEffectInAddTab;
        /// <summary>
        /// Template handed to EffectManager.Add on each click in the Add tab; with it null, clicks
        /// add nothing.
        /// </summary>
        public EffectParameter SelectedEffectInAddTab
        {
            get { return selectedEffectInAddTab; }
            set
            {
                selectedEffectInAddTab = value;
                OnPropertyChanged(nameof(SelectedEffectInAddTab));
            }
        }
        /// <summary>
        /// Returns the collection held by core.EffectManager.
        /// </summary>
        public ObservableCollection<Effect> EffectList
        {
            get { return this.core.EffectManager.Effects; }
        }

        /// <summary>
        /// 選択中のタブ
        /// </summary>
        public Tab SelectedTab { get; set; }

        /// <summary>
        /// 編集対象のエフェクト
        /// </summary>
        private Effect selectedEffectInEditTab;
        public Effect SelectedEffectInEditTab
        {
            get { return this.selectedEffectInEditTab; }
            set
            {
                // Notifies the selection and, through NotifyChangeEditedParameter, every property
                // derived from it.
                this.selectedEffectInEditTab = value;
                OnPropertyChanged(nameof(SelectedEffectInEditTab));
                NotifyChangeEditedParameter();
            }
        }

        /// <summary>
        /// 指定したエフェクトを消去
        /// </summary>
        public void DeleteSelectedEffectInEditTab()
        {
            // A null selection does nothing. Clearing goes through the property so bound controls
            // are notified.
            if (this.selectedEffectInEditTab is not null)
            {
                this.core.EffectManager.Remove(this.selectedEffectInEditTab);
                this.SelectedEffectInEditTab = null;
            }
        }

        /// <summary>
        /// 選択しているエフェクトの編集が可能か否かを返す
        /// </summary>
        public bool IsToEditParameterEnabled
        {
            // True only in the Edit tab with an effect selected. The setter ignores its value
            // because the result is always derived.
            get { return this.SelectedTab == Tab.Edit && this.SelectedEffectInEditTab is not null; }
            set
            {
                //何もしない
            }
        }

        /// <summary>
        /// Raises every derived property at once. SelectedTab raises nothing itself, which is why
        /// SetEvents also calls this after a tab switch.
        /// </summary>
        private void NotifyChangeEditedParameter()
        {
            OnPropertyChanged(nameof(IsToEditParameterEnabled));
            OnPropertyChanged(nameof(EditedParameterRotX));
            OnPropertyChanged(nameof(EditedParameterRotY));
            OnPropertyChanged(nameof(EditedParameterRotZ));
            OnPropertyChanged(nameof(EditedParameterScaleX));
            OnPropertyChanged(nameof(EditedParameterScaleY));
            OnPropertyChanged(nameof(EditedParameterScaleZ));
            OnPropertyChanged(nameof(EditedParameterHeightOffset));
        }

        /// <summary>
        /// 編集しているエフェクトのX軸回転
        /// </summary>
        public float EditedParameterRotX
        {
            // Returns 0 when editing is not enabled. The setter reads the whole Rotation, changes
            // one component and assigns it back through the Rotation setter.
            get { return this.IsToEditParameterEnabled ? this.SelectedEffectInEditTab.Rotation.X : 0.0f; }
            set
            {
                var d = this.SelectedEffectInEditTab.Rotation;
                d.X = value;
                this.SelectedEffectInEditTab.Rotation = d;
                this.NotifyChangeEditedParameter();
            }
        }

        /// <summary>
        /// 編集しているエフェクトのY軸回転
        /// </summary>
        public float EditedParameterRotY
        {
            // Same pattern as EditedParameterRotX for the Y component.
            get { return this.IsToEditParameterEnabled ? this.SelectedEffectInEditTab.Rotation.Y : 0; }
            set
            {
                var d = this.SelectedEffectInEditTab.Rotation;
                d.Y = value;
                this.SelectedEffectInEditTab.Rotation = d;
                this.NotifyChangeEditedParameter();
            }
        }

        /// <summary>
        /// 編集しているエフェクトのZ軸回転
        /// </summary>
        public float EditedParameterRotZ
        {
            get { return this.IsToEditParameterEnabled ? this.SelectedEffectInEditTab.Rotation.Z : 0.0f; }
            set
            {
                var d = this.SelectedEffectInEditTab.Rotation;
                d.Z = value;
                this.SelectedEffectInEditTab.Rotation = d;
                this.NotifyChangeEditedParameter();
            }
        }

        /// <summary>
        /// 編集しているエフェクトのX方向拡大率
        /// </summary>
        public float EditedParameterScaleX
        {
            // Scale uses the same read, change one component and write back pattern as Rotation.
            get { return this.IsToEditParameterEnabled ? this.SelectedEffectInEditTab.Scale.X : 0.0f; }
            set
            {
                var d = this.SelectedEffectInEditTab.Scale;
                d.X = value;
                this.SelectedEffectInEditTab.Scale = d;
                this.NotifyChangeEditedParameter();
            }
        }

        /// <summary>
        /// 編集しているエフェクトのY方向拡大率
        /// </summary>
        public float EditedParameterScaleY
        {
            get { return this.IsToEditParameterEnabled ? this.SelectedEffectInEditTab.Scale.Y : 0.0f; }
            set
            {
                var d = this.SelectedEffectInEditTab.Scale;
                d.Y = value;
                this.SelectedEffectInEditTab.Scale = d;
                this.NotifyChangeEditedParameter();
            }
        }

        /// <summary>
        /// 編集しているエフェクトのZ方向拡大率
        /// </summary>
        public float EditedParameterScaleZ
        {
            get { return this.IsToEditParameterEnabled ? this.SelectedEffectInEditTab.Scale.Z : 0.0f; }
            set
            {
                var d = this.SelectedEffectInEditTab.Scale;
                d.Z = value;
                this.SelectedEffectInEditTab.Scale = d;
                this.NotifyChangeEditedParameter();
            }
        }

        /// <summary>
        /// 編集しているエフェクトの高さのオフセット
        /// </summary>
        public float EditedParameterHeightOffset
        {
            // Returns 0 when editing is not enabled; the setter writes HeightOffset directly.
            get { return this.IsToEditParameterEnabled ? this.SelectedEffectInEditTab.HeightOffset : 0.0f; }
            set
            {
                this.SelectedEffectInEditTab.HeightOffset = value;
                this.NotifyChangeEditedParameter();
            }
        }

        public EffectEditor(Core core)
        {
            this.core = core;
        }

        public void Update()
        {
            // The Add tab draws nothing here.
            if (this.SelectedTab == Tab.Add) return;

            // Marks the edited effect with a black ring of radius 18 and a white ring of radius
            // 22, 4 units above its position.
            if (this.SelectedTab == Tab.Edit && this.selectedEffectInEditTab is not null)
            {
                var position = this.selectedEffectInEditTab.Position;
                this.core.CoreScene.DrawDebugCircle(new umw.Vector3D(position.X,position.Y,position.Z + 4.0f),18.0f,umw.Color.Black);
                this.core.CoreScene.DrawDebugCircle(new umw.Vector3D(position.X,position.Y,position.Z + 4.0f),22.0f,umw.Color.White);
            }
        }
        
        public void SetEvents()
        {
            // The cursor is hidden in both tabs.
            this.core.SetDefaultMouseMoveEvent();
            this.core.Cursor.Reset();

            // Only the Add tab gets mouse handlers; in the Edit tab the effect is chosen from the
            // list.
            if (this.SelectedTab == Tab.Add) this.SetEventAdd();

            // Refreshes IsToEditParameterEnabled and the parameters, since they depend on
            // SelectedTab.
            this.NotifyChangeEditedParameter();
        }
        private void SetEventAdd()
        {
            // A left press is handled only while core.OnEventFlag is clear, and sets it until
            // release.
            var mouseDown = this.core.MouseDownObservable
                .Where(d => d.Button == System.Windows.Forms.MouseButtons.Left && !this.core.OnEventFlag)
                .Subscribe(d => 
                {
                    this.core.OnEventFlag = true;
                    if (!(this.core.MapData.Terrain is null) && this.selectedEffectInAddTab is not null)
                    {
                        umw.Vector3D pos = default;
                        // Only X and Y of the picked point are passed to EffectManager.Add.
                        // Without terrain, a template or a hit, the press adds nothing but still
                        // sets the flag.
                        if (this.core.CoreScene.GetPointFromScreenPosition(new umw.Point2D(d.X, d.Y), ref pos))
                        {
                            this.core.EffectManager.Add(this.selectedEffectInAddTab, new Vector2D(pos.X,pos.Y));
                        }
                    }
                });
            // Clears the flag only if a press set it.
            var mouseUp = this.core.MouseUpObservable
                .Where(d => d.Button == System.Windows.Forms.MouseButtons.Left && this.core.OnEventFlag)
                .Subscribe(_ => 
                {
                    this.core.OnEventFlag = false;
                });

            this.core.AddResetEvent(mouseDown);    
            this.core.AddResetEvent(mouseUp);    
        }

    }
}
