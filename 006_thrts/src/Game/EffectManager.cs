/*
 * Keeps pools of texture effects, model effects and general effects, plus handles of effects
 * created elsewhere and a list of lines queued for drawing, and drives them all each tick. Each
 * pool is a list whose dead entries are set to null. The index of each freed entry goes into a
 * matching queue, so the Create methods and RegistUncontroledEffect refill the oldest freed slot
 * before they grow the list. Update advances living effects and frees dead ones, and Draw renders
 * the pools and then the queued lines. Reset empties only the line list, and FieldScene calls it
 * before each progressing tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace thrts.Game
{
    /// <summary>
    /// エフェクトの生成やドローを管理するマネージャーです。
    /// </summary>
    internal class EffectManager : IEffectManager
    {
        #region バインディング

        /// <summary>
        /// Supplies the field scene, parameter tables, map, factions and UI view state that the
        /// creation, drawing and export code reads.
        /// </summary>
        public World World { get; private set; }

        #endregion

        //エフェクトプールインデックス
        private List<TextureEffect> textueEffects = new List<TextureEffect>();
        /// <summary>
        /// Indices of null slots in textueEffects, filled by Update and taken first-in first-out by
        /// CreateTextureEffect. An index is queued only once per death, because Update skips slots
        /// that are already null.
        /// </summary>
        private Queue<int> emptyTextueEffectIndex = new Queue<int>();
        /// <summary>
        /// Model effects pool; its free-slot queue below works the same way as the texture one.
        /// </summary>
        private List<ModelEffect> modelEffects = new List<ModelEffect>();
        private Queue<int> emptyModelEffectsIndex = new Queue<int>();
        /// <summary>
        /// Counts Update calls. It starts at 0, so the 30-call and 900-call checks in Update both
        /// fire on the very first call.
        /// </summary>
        private int time = 0;
        /// <summary>
        /// General effects pool; GetEffects and ExportEffectInformations read only its non-null
        /// entries.
        /// </summary>
        List<Effect> effects = new List<Effect>();
        Queue<int> emptyEffectIndex = new Queue<int>();
        /// <summary>
        /// Lines requested through DrawLine since the last Reset; Draw renders all of them on every
        /// frame until the list is cleared.
        /// </summary>
        List<Line> lines = new List<Line>();
        /// <summary>
        /// Effect handles created elsewhere and only tracked here. They are not updated or drawn;
        /// Update only checks them for expiry and ExportEffectInformations lists them.
        /// </summary>
        List<umw.EffectHandle> uncontroledEffects = new List<umw.EffectHandle>();
        Queue<int> uncontroledEffectIndex = new Queue<int>();


        /// <summary>
        /// One queued line segment held in renderer types, with Y and Z swapped relative to the
        /// game Vector3D passed to DrawLine.
        /// </summary>
        class Line
        {
            public umw.Vector3D StartPos;
            public umw.Color StartColor;
            public umw.Vector3D EndPos;
            public umw.Color EndColor;
            public umw.AlphaBlend AlphaBlend;
        }


        /// <summary>
        /// Returns a snapshot array of the occupied slots. Entries whose Exists is already false
        /// stay in it until the next Update frees them.
        /// </summary>
        public Effect[] GetEffects() { return effects.Where(a => a != null).ToArray(); }
        /// <summary>
        /// Returns 0 while the field scene is not alive, and that value also meets the export
        /// threshold in Update.
        /// </summary>
        public int GetEffectRestInstanceCount()
        {
            if (World.FieldScene.IsAlive)
            {
                return World.FieldScene.GetEffectRestInstanceCount();
            }
            return 0;
        }
        /// <summary>
        /// Puts the handle into the oldest freed slot if one exists, otherwise appends it to the
        /// list.
        /// </summary>
        public void RegistUncontroledEffect(umw.EffectHandle handle)
        {
            if (uncontroledEffectIndex.Count > 0)
            {
                int id = uncontroledEffectIndex.Dequeue();
                uncontroledEffects[id] = handle;
            }
            else
            {
                uncontroledEffects.Add(handle);
            }
        }

        /// <summary>
        /// 新しいインスタンスを作成します。
        /// </summary>
        public EffectManager(World world)
        {
            this.World = world;
        }

        /// <summary>
        /// Only the line list is cleared; pooled effects live on until their own Exists turns
        /// false.
        /// </summary>
        public void Reset()
        {
            lines.Clear();
        }
        /// <summary>
        /// 更新します。
        /// </summary>
        public void Update()
        {
            // Each pass updates an entry while Exists is true and frees it once Exists is false. A
            // freed entry is neither updated nor drawn again.
            for (int i = 0; i < textueEffects.Count; ++i)
            {
                if (textueEffects[i] != null)
                {
                    //生存がtrueの場合のみ更新
                    if (textueEffects[i].Exists == true)
                    {
                        textueEffects[i].Update();
                    }
                    else
                    {
                        textueEffects[i] = null;
                        emptyTextueEffectIndex.Enqueue(i);
                    }
                }
            }

            for (int i = 0; i < modelEffects.Count; ++i)
            {
                if (modelEffects[i] != null)
                {
                    //生存がtrueの場合のみ更新
                    if (modelEffects[i].Exists == true)
                    {
                        modelEffects[i].Update();
                    }
                    else
                    {
                        // Only model effects get Destroy called before their slot is released.
                        modelEffects[i].Destroy();
                        modelEffects[i] = null;
                        emptyModelEffectsIndex.Enqueue(i);
                    }
                }
            }

            for (int i = 0; i < effects.Count; ++i)
            {
                if (effects[i] != null)
                {
                    //生存がtrueの場合のみ更新
                    if (effects[i].Exists == true)
                    {
                        effects[i].Update();
                    }
                    else
                    {
                        effects[i] = null;
                        emptyEffectIndex.Enqueue(i);
                    }
                }
            }
            // Expired handles are reclaimed only on every 30th call, so a finished handle can keep
            // its slot for up to 29 more calls.
            if (time % 30 == 0)
            {
                for (int i = 0; i < uncontroledEffects.Count; i++)
                {
                    if (uncontroledEffects[i] != null && uncontroledEffects[i].Exists() == false)
                    {
                        uncontroledEffects[i] = null;
                        uncontroledEffectIndex.Enqueue(i);
                    }
                }
            }

            // On every 900th call, when the field scene's remaining instance count is below 100
            // (or the scene is not alive, which gives 0), writes a diagnostic dump whose file name
            // includes World.CurrentTime.
            if (time % 900 == 0 && GetEffectRestInstanceCount() < 100)
            {
                ExportEffectInformations("EffectInformation_" + World.CurrentTime.ToString() + ".txt");
            }
            time++;
        }

        /// <summary>
        /// 描画します。
        /// </summary>
        public void Draw()
        {
            // Draws in a fixed order: texture effects, then model effects, then general effects,
            // then the queued lines.
            for (int i = 0; i < textueEffects.Count; ++i)
            {
                if (textueEffects[i] != null)
                {
                    textueEffects[i].Draw();
                }
            }

            for (int i = 0; i < modelEffects.Count; ++i)
            {
                if (modelEffects[i] != null)
                {
                    modelEffects[i].Draw();
                }
            }

            for (int i = 0; i < effects.Count; ++i)
            {
                if (effects[i] != null)
                {
                    effects[i].Draw();
                }
            }

            foreach (var l in lines)
            {
                // A point counts as visible up to 40 pixels outside the screen rectangle. For
                // example, sdpx = -50 marks the end as off screen, while -30 keeps it.
                const float margin = 40.0f;
                bool drawStart = true, drawEnd = true;
                // Swaps the stored Y and Z back, so the map-to-screen conversion receives the game
                // X, Y and Z of the point.
                float startDrawPosX, startDrawPosY; Utl.MapPostoScreenPos(out startDrawPosX, out startDrawPosY, l.StartPos.X, l.StartPos.Z, l.StartPos.Y);
                // Subtracting the view's screen position turns the absolute screen coordinate into
                // one relative to the visible area.
                var sdpx = startDrawPosX - this.World.UIScene.ViewStatus.ScreenPosition.X;
                var sdpy = startDrawPosY - this.World.UIScene.ViewStatus.ScreenPosition.Y;
                if (sdpx < -margin || sdpx > ScreenConfiguration.ScreenWidth + margin || sdpy < -margin || sdpy > ScreenConfiguration.ScreenHeight + margin) { drawStart = false; }

                float endDrawPosX, endDrawPosY; Utl.MapPostoScreenPos(out endDrawPosX, out endDrawPosY, l.EndPos.X, l.EndPos.Z, l.EndPos.Y);
                var edpx = endDrawPosX - this.World.UIScene.ViewStatus.ScreenPosition.X;
                var edpy = endDrawPosY - this.World.UIScene.ViewStatus.ScreenPosition.Y;
                if (edpx < -margin || edpx > ScreenConfiguration.ScreenWidth + margin || edpy < -margin || edpy > ScreenConfiguration.ScreenHeight + margin) { drawEnd = false; }

                // Draws the line when either end is within the margin and skips it only when both
                // ends fall outside.
                if (drawStart || drawEnd)
                {
                    // Map tile lookups use the game X and Y, which Line keeps in its X and Z
                    // fields.
                    var startPos = this.World.Map_.GetMapTipIndex(l.StartPos.X, l.StartPos.Z);
                    var endPos = this.World.Map_.GetMapTipIndex(l.EndPos.X, l.EndPos.Z);
                    // Visibility is tested for the faction of the local UI player, so the same
                    // line can show different ends on different clients.
                    bool beSeenStart = this.World.Map_.BeSeen(this.World.Factions[this.World.UIScene.CurrentPlayerID], startPos.X, startPos.Y);
                    bool beSeenEnd = this.World.Map_.BeSeen(this.World.Factions[this.World.UIScene.CurrentPlayerID], endPos.X, endPos.Y);

                    // These are copies of the stored colours, so the stored Line keeps its alpha
                    // for later frames. An end that the faction cannot see gets alpha 0.
                    var startColor = l.StartColor;
                    var endColor = l.EndColor;

                    if (beSeenStart == false)
                    {
                        startColor.A = 0.0f;
                    }
                    if (beSeenEnd == false)
                    {
                        endColor.A = 0.0f;
                    }
                    this.World.FieldScene.LineRenderer.DrawLine(ref l.StartPos, ref l.EndPos, ref startColor, ref endColor, l.AlphaBlend);
                }
            }
        }

        /// <summary>
        /// Looks up the named parameter, throws NotFoundException when it is absent, and pools the
        /// new effect with a default-constructed velocity. The pool releases the effect once its
        /// Exists becomes false.
        /// </summary>
        public ITextureEffect CreateTextureEffect(string parameter, Vector3D pos, IFaction belongto = null)
        {
            TextureEffectParameterValue parameterValue;
            // TryGetValue leaves parameterValue null for an unknown name, and the check below
            // turns that into the exception.
            this.World.TextureEffectParameters.TryGetValue(parameter, out parameterValue);

            if (parameterValue == null)
            {
                throw new NotFoundException("TextureEffect : {0} が見つかりません。", parameter);
            }

            var textureEffect = new TextureEffect(this.World, parameterValue, pos, new Vector3D(), belongto);
            if (emptyTextueEffectIndex.Count > 0)
            {
                var useIdx = emptyTextueEffectIndex.Dequeue();
                textueEffects[useIdx] = textureEffect;
            }
            else
            {
                textueEffects.Add(textureEffect);
            }
            return textureEffect;
        }

        /// <summary>
        /// Works like the other overload but starts the effect with the given velocity.
        /// </summary>
        public ITextureEffect CreateTextureEffect(string parameter, Vector3D pos, Vector3D velocity, IFaction belongto = null)
        {
            TextureEffectParameterValue parameterValue;
            this.World.TextureEffectParameters.TryGetValue(parameter, out parameterValue);

            if (parameterValue == null)
            {
                throw new NotFoundException("TextureEffect : {0} が見つかりません。", parameter);
            }

            var textureEffect = new TextureEffect(this.World, parameterValue, pos, velocity, belongto);
            if (emptyTextueEffectIndex.Count > 0)
            {
                var useIdx = emptyTextueEffectIndex.Dequeue();
                textueEffects[useIdx] = textureEffect;
            }
            else
            {
                textueEffects.Add(textureEffect);
            }
            return textureEffect;
        }

        /// <summary>
        /// Forwards to the overload without a faction, so the faction argument has no effect.
        /// </summary>
        public IEffect CreateEffect(string parameter, IFaction faction, Vector3D pos, IFaction belongto = null)
        {
            return CreateEffect(parameter, pos, belongto);
        }

        /// <summary>
        /// Gets its parameters from World.GetEffectParameter instead of a dictionary. A null result
        /// raises NotFoundException before anything is pooled.
        /// </summary>
        public IEffect CreateEffect(string parameter, Vector3D pos, IFaction belongto = null)
        {
            var paramValue = this.World.GetEffectParameter(parameter);

            if (paramValue == null)
            {
                throw new NotFoundException("Effect : {0} が見つかりません。", parameter);
            }

            var effect = new Effect(this.World, paramValue, pos, belongto);

            if (emptyEffectIndex.Count > 0)
            {
                var idx = emptyEffectIndex.Dequeue();
                effects[idx] = effect;
            }
            else
            {
                effects.Add(effect);
            }
            return effect;
        }

        public IModelEffect CreateModelEffect(string parameter, IFaction faction, Vector3D pos, IFaction belongto = null)
        {
            // Forwards without the faction argument, like the matching CreateEffect overload.
            return CreateModelEffect(parameter, pos, belongto);
        }

        public IModelEffect CreateModelEffect(string parameter, Vector3D pos, IFaction belongto = null)
        {
            ModelEffectParameterValue parameterValue;
            this.World.ModelEffectParameters.TryGetValue(parameter, out parameterValue);

            if (parameterValue == null)
            {
                throw new NotFoundException("ModelEffect : {0} が見つかりません。", parameter);
            }

            var effect = new ModelEffect(this.World, parameterValue, pos, new Vector3D(), belongto);

            if (emptyModelEffectsIndex.Count > 0)
            {
                var idx = emptyModelEffectsIndex.Dequeue();
                modelEffects[idx] = effect;
            }
            else
            {
                modelEffects.Add(effect);
            }
            return effect;
        }

        /// <summary>
        /// Only queues the line; Draw renders it every frame until the next Reset. Game Y and Z are
        /// swapped into the stored positions, so game (10, 20, 5) is stored as (10, 5, 20). The
        /// blend mode is cast straight to the renderer enum, so the two enums must keep matching
        /// values.
        /// </summary>
        public void DrawLine(Vector3D startPos, Color startColor, Vector3D endPos, Color endColor, AlphaBlend alphaBlend)
        {
            Line line = new Line();

            line.StartPos.X = startPos.X;
            line.StartPos.Y = startPos.Z;
            line.StartPos.Z = startPos.Y;

            line.StartColor.R = startColor.R;
            line.StartColor.G = startColor.G;
            line.StartColor.B = startColor.B;
            line.StartColor.A = startColor.A;

            line.EndPos.X = endPos.X;
            line.EndPos.Y = endPos.Z;
            line.EndPos.Z = endPos.Y;

            line.EndColor.R = endColor.R;
            line.EndColor.G = endColor.G;
            line.EndColor.B = endColor.B;
            line.EndColor.A = endColor.A;

            line.AlphaBlend = (umw.AlphaBlend)alphaBlend;
            lines.Add(line);
        }

        /// <summary>
        /// Writes a tab-separated report with the remaining instance count on the first line. Then
        /// it writes one line per live effect with Exists, parameter type name, instance count and
        /// IsRootRemoved, followed by one line per tracked handle. Uses code page 932 and replaces
        /// any existing file.
        /// </summary>
        public void ExportEffectInformations(string path)
        {
            var sw = new StringWriter();

            // This local shadows the effects field and holds only non-null entries.
            var effects = GetEffects();

            sw.WriteLine(GetEffectRestInstanceCount());
            foreach (var e in effects)
            {
                sw.Write(e.Exists); sw.Write("\t");
                sw.Write(((object)e.Parameter).GetType().FullName); sw.Write("\t");
                // Unless the root was removed, subtracts one instance, floored at 0: a count of 3
                // reports 2, and a count of 0 reports 0.
                sw.Write(e.IsRootRemoved ? e.GetInstanceCount() : Math.Max(0, e.GetInstanceCount() - 1)); sw.Write("\t");
                sw.Write(e.IsRootRemoved); sw.WriteLine();
            }
            foreach (var e in this.uncontroledEffects)
            {
                if (e != null)
                {
                    sw.Write(e.Exists()); sw.Write("\t");
                    sw.Write("Unknown"); sw.Write("\t");
                    // Tracked handles always subtract one, floored at 0, and always report
                    // "Unknown" for the type and False for the root column.
                    sw.Write(Math.Max(0, e.GetInstanceCount() - 1)); sw.Write("\t");
                    sw.Write("False"); sw.WriteLine();
                }
            }
            System.IO.File.WriteAllText(path, sw.ToString(), Encoding.GetEncoding(932));
        }
    }
}
