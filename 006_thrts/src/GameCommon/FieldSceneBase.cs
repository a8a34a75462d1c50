/*
 * Sets up the field scene's camera, projection, grid and collision maps and sprite renderers, then
 * turns game positions into four-corner quads for those renderers. Game positions keep X and Y on
 * the ground and Z as height, and each draw helper swaps them into the renderer's X, height Y and
 * Z. Units, bullets and effects get their animation cell and corners from CalculateDrawPosition or
 * CalculateHorizontalDrawPosition. CalculateDrawPosition builds an upright quad that faces the
 * camera diagonal. CalculateHorizontalDrawPosition builds a flat quad on the ground. Both scale by
 * 1/√2 to match the camera from SetCamera and the projection from ResizeOrtho. Debug helpers draw
 * outlines as thin quads, and loaded effects are cached by path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using umw;
using Collision;

namespace thrts.GameCommon
{
    using Vector3D = umw.Vector3D;
    using RectF = umw.RectF;
    using CenterPosition = umw.CenterPosition;
    using Color = umw.Color;
    using AlphaBlend = umw.AlphaBlend;
    using Vector2D = umw.Vector2D;
	/// <summary>
	/// フィールドのシーンの基本
	/// 色付きボックス、色付き線、スプライトの描画にはこのクラスを落としてください
	/// </summary>
    public class FieldSceneBase : Scene3D
    {
        /// <summary>
        /// グリッドマップ。アセットに依存するかもしれないので500くらいにしといたほうがいいかもしれない。
        /// </summary>
        public GridMap GridMap { get; protected set; }
        
        /// <summary>
        /// 衝突判定のために使う空間分割コレクションマップ。アセットに依存するかもしれないので8192.0fくらいにしといたほうがいいかもしれない。
        /// Width,Heightに渡すときはGridMapWidth*GridMapSizePerPixel、指定する必要がある。
        /// </summary>
        public CollisionMap CollisionMap { get; protected set; }

        /// <summary>
        /// A second grid map and collision map pair, built with the same 256 by 256 cells of 32
        /// units as the ground pair and disposed with them in OnDestruct.
        /// </summary>
        public GridMap GridMapSky { get; protected set; }
        public CollisionMap CollisionMapSky { get; protected set; }

        private const float Mag = 1;
        /// <summary>
        /// √2. ResizeOrtho divides the window size by it, so each world unit covers √2 pixels, and
        /// the sprite helpers multiply sizes by InvViewMagnification so one texel still lands on
        /// about one pixel. Example: a 1280 pixel wide window gives an orthographic width of about
        /// 905 units.
        /// </summary>
        private const float ViewMagnification = 1.4142135f;
        private const float InvViewMagnification = 1.0f / 1.4142135f;
        private const float Root2 = 1.4142135f;
        /// <summary>
        /// √3 and its inverse undo the cos 30° foreshortening of upright quads seen by the 30°
        /// camera in CalculateDrawPosition.
        /// </summary>
        private const float Root3 = 1.7320508f;
        private const float InvRoot3 = 1.0f / 1.7320508f;

        /// <summary>
        /// Effects created by LoadEffect, keyed by the exact path string; GetEffect only reads from
        /// it.
        /// </summary>
        private Dictionary<string, Effect> effects = new Dictionary<string, Effect>();

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="width">ウィンドウ幅</param>
        /// <param name="height">ウィンドウ高さ</param>
        /// <param name="flags">シェーダフラグ</param>
        public FieldSceneBase(int width, int height, Scene3DShaderFlags flags)
            : base(new Scene3DSpriteRendererParamater[]{
				new Scene3DSpriteRendererParamater( SpriteRenderer3DStage.DrawMesh, (int)Scene3DStage.Main ),
				new Scene3DSpriteRendererParamater( SpriteRenderer3DStage.DrawMesh, (int)Scene3DStage.Main ),
				new Scene3DSpriteRendererParamater( SpriteRenderer3DStage.DrawMesh, (int)Scene3DStage.Main ),
				new Scene3DSpriteRendererParamater( SpriteRenderer3DStage.DrawMesh, (int)Scene3DStage.Main ),
				new Scene3DSpriteRendererParamater( SpriteRenderer3DStage.DrawMesh, (int)Scene3DStage.Main ),
				new Scene3DSpriteRendererParamater( SpriteRenderer3DStage.DrawMesh, (int)Scene3DStage.Main ),
				new Scene3DSpriteRendererParamater( SpriteRenderer3DStage.DrawMesh, (int)Scene3DStage.Main ),
				new Scene3DSpriteRendererParamater( SpriteRenderer3DStage.DrawMesh, (int)Scene3DStage.Main ),
				new Scene3DSpriteRendererParamater( SpriteRenderer3DStage.DrawMesh, (int)Scene3DStage.Main ),
				new Scene3DSpriteRendererParamater( SpriteRenderer3DStage.DrawMesh, (int)Scene3DStage.Main ),
				new Scene3DSpriteRendererParamater( SpriteRenderer3DStage.DrawMesh, (int)Scene3DStage.Main ),
				new Scene3DSpriteRendererParamater( SpriteRenderer3DStage.DrawMesh, (int)Scene3DStage.Main ),
				new Scene3DSpriteRendererParamater( SpriteRenderer3DStage.DrawMesh, (int)Scene3DStage.Main ),
				new Scene3DSpriteRendererParamater( SpriteRenderer3DStage.DrawMesh, (int)Scene3DStage.Main ),
				new Scene3DSpriteRendererParamater( SpriteRenderer3DStage.DrawMesh, (int)Scene3DStage.Main ),
				new Scene3DSpriteRendererParamater( SpriteRenderer3DStage.DrawMesh, (int)Scene3DStage.Main ),
			}, flags)
        {
            // The grid is 256 by 256 cells of 32 units, 8192 units on a side, and the collision
            // map is given that same 256 * 32 width so both cover one area.
            this.GridMap = new GridMap(256, 256, 32.0f);
            this.CollisionMap = new CollisionMap(256 * 32.0f, 7);
            // The sky pair is sized identically to the ground pair, so positions in either share
            // one coordinate range.
            this.GridMapSky = new GridMap(256, 256, 32.0f);
            this.CollisionMapSky = new CollisionMap(256 * 32.0f, 7); 

            // With frame skip on, DeltaFrame is 4.0 instead of 2.0, twice the step per update.
            if (Config.Instance.ConfigRoot.BasicSetting.GraphicSetting.UseFrameSkip == true)
            {
                this.DeltaFrame = 4.0f;
            }
            else
            {
                this.DeltaFrame = 2.0f;
            }
            // Near 200 and far 1600 bracket the eye that SetCamera places 800 units from its
            // target, so geometry around the target falls inside the depth range.
            this.ResizeOrtho(width, height, 200, 1600);

			// The base call created sixteen identical mesh renderers in the main stage; these
			// lines give the ones named by Scene3DRenderObjectSortKey their depth rules. Units
			// both test and write depth, so opaque units occlude one another.
			this.SpriteRenderers[(int)Scene3DRenderObjectSortKey.Unit].DepthTest = true;
			this.SpriteRenderers[(int)Scene3DRenderObjectSortKey.Unit].DepthWrite = true;
			this.SpriteRenderers[(int)Scene3DRenderObjectSortKey.Unit].EnableMaterialSort = true;

			// Shadows and debug markers test depth but don't write it, so overlapping transparent
			// quads of the same kind don't cut holes in each other while still being hidden by
			// units in front.
			this.SpriteRenderers[(int)Scene3DRenderObjectSortKey.Shadow].DepthTest = true;
			this.SpriteRenderers[(int)Scene3DRenderObjectSortKey.Shadow].DepthWrite = false;
			this.SpriteRenderers[(int)Scene3DRenderObjectSortKey.Shadow].EnableMaterialSort = true;

			this.SpriteRenderers[(int)Scene3DRenderObjectSortKey.DebugMarker].DepthTest = true;
			this.SpriteRenderers[(int)Scene3DRenderObjectSortKey.DebugMarker].DepthWrite = false;
			this.SpriteRenderers[(int)Scene3DRenderObjectSortKey.DebugMarker].EnableMaterialSort = true;

			// DebugNonZTest neither tests nor writes depth, so lines DrawLine sends here with
			// ztest false are never hidden by nearer geometry.
			this.SpriteRenderers[(int)Scene3DRenderObjectSortKey.DebugNonZTest].DepthTest = false;
			this.SpriteRenderers[(int)Scene3DRenderObjectSortKey.DebugNonZTest].DepthWrite = false;
			this.SpriteRenderers[(int)Scene3DRenderObjectSortKey.DebugNonZTest].EnableMaterialSort = true;

			// Four more renderers are added and kept in fields instead of being looked up by sort
			// key. Ground effects, translucent units and bullets test depth without writing it, so
			// units that write depth can hide them but they never hide each other by depth.
			this.spR_groundEffect = this.AddSpriteRenderer(SpriteRenderer3DStage.DrawMesh, (int)Scene3DStage.Main);
			this.spR_groundEffect.DepthTest = true;
			this.spR_groundEffect.DepthWrite = false;
			this.spR_groundEffect.EnableMaterialSort = true;

			this.spR_translucentUnit = this.AddSpriteRenderer(SpriteRenderer3DStage.DrawMesh, (int)Scene3DStage.Main);
			this.spR_translucentUnit.DepthTest = true;
			this.spR_translucentUnit.DepthWrite = false;
			this.spR_translucentUnit.EnableMaterialSort = true;

			this.spR_bullet = this.AddSpriteRenderer(SpriteRenderer3DStage.DrawMesh, (int)Scene3DStage.Main);
			this.spR_bullet.DepthTest = true;
			this.spR_bullet.DepthWrite = false;
			this.spR_bullet.EnableMaterialSort = true;

			// The general effect renderer runs in the PostEffect stage with depth testing off, so
			// upright quads from DrawTextureEffect and Draw3DTextureEffect are not hidden by
			// depth.
			this.spR_effect = this.AddSpriteRenderer(SpriteRenderer3DStage.PostEffect, (int)Scene3DStage.Main);
			this.spR_effect.DepthTest = false;
			this.spR_effect.DepthWrite = false;
			this.spR_effect.EnableMaterialSort = true;




            // グレア／ブルームの設定
            SetGrareBloomParamaters(0, 6f, 4f, 1f, new umw.Color(0.3f, 0.3f, 0.3f, 0.3f));
        }

        /// <summary>
        /// Set in the constructor. DrawTextureEffect and Draw3DTextureEffect choose groundEffect or
        /// effect by orientation, DrawUnit uses translucentUnit for alpha other than 1, and
        /// DrawBullet uses bullet.
        /// </summary>
        SpriteRenderer3D spR_groundEffect;
        SpriteRenderer3D spR_translucentUnit;
        SpriteRenderer3D spR_bullet;
        SpriteRenderer3D spR_effect;


        /// <summary>
        /// Window size last passed to ResizeOrtho.
        /// </summary>
        int screenWidth;
        int screenHeight;

		/// <summary>
		/// Drives viewpoint 0 over the whole window. The projection volume is the window size
		/// divided by √2, so 1280 x 720 spans about 905 x 509 world units and each world unit
		/// covers √2 pixels; the corner math in the draw helpers relies on this factor.
		/// </summary>
		public void ResizeOrtho(int width, int height, float zn, float zf)
		{
			this.screenWidth = width;
			this.screenHeight = height;
			this.SetViewpointEnable(0, true);
			this.SetViewpointTarget(0, new umw.RectI(0, 0, width, height));
			this.SetViewpointOrthographicProjection(0, width / ViewMagnification, height / ViewMagnification, zn, zf);
		}

        /// <summary>
        /// カメラ設定
        /// </summary>
		public void SetCamera(umw.Vector3D pos)
        {
            // x and y are both 400·√3/2·√2 ≈ 489.9, so the eye sits 400·√3 ≈ 692.8 units back
            // along the −X −Z diagonal and 400 up, a 30° elevation at distance 800 from the
            // target. The upright and flat quad math elsewhere assumes this angle and diagonal.
            var x = 400.0f * (float)Math.Sqrt(3.0f) / 2.0f * (float)Math.Sqrt(2.0f);
            var y = 400.0f * (float)Math.Sqrt(3.0f) / 2.0f * (float)Math.Sqrt(2.0f);

            // The target is placed at height 0 and pos.Y is not read; pos.X and pos.Z are taken as
            // render-space ground coordinates here, unlike the game X/Y pairs the draw helpers
            // receive.
            this.SetViewpointCamera(0,
                new umw.Vector3D(pos.X - x, 400, pos.Z - y),
                new umw.Vector3D(pos.X, 0, pos.Z),
                new umw.Vector3D(0, 1, 0));
        }

        /// <summary>
        /// 影を描画
        /// </summary>
        /// <param name="fx">X座標</param>
        /// <param name="fy">Y座標</param>
        /// <param name="fz">Z座標</param>
        /// <param name="texture">影のテクスチャ</param>
        public void DrawShadow(float fx, float fy, float fz, Texture texture)
        {
            // Lays a flat diamond spanning the whole texture one unit above fz, centred on (fx,
            // fy); texture must not be null since its size is read.
            Vector3D vUL, vUR, vLL, vLR;
            RectF src;

            Color color = Color.White;

            src.X = 0;
            src.Y = 0;
            src.Width = texture.Size.X;
            src.Height = texture.Size.Y;

            // px, py are the right and top half extents and dpx, dpy the left and bottom ones,
            // which come out negative; all four get 1/√2 here and again through mag below.
            float px = src.Width / 2;
            float py = (src.Height) / 2;
            float dpx = px - src.Width;
            float dpy = py - src.Height;
            px *= InvViewMagnification;
            py *= InvViewMagnification;
            dpx *= InvViewMagnification;
            dpy *= InvViewMagnification;

            // Lifted one unit above fz, the same offset CalculateHorizontalDrawPosition uses.
            vUL.Y = fz + 1;
            vUR.Y = fz + 1;
            vLL.Y = fz + 1;
            vLR.Y = fz + 1;

            float mag = InvViewMagnification;
            float x = fx;
            float y = fy;
            // Width runs along the camera-perpendicular diagonal (−X, +Z) and depth along the view
            // diagonal. Example: a 64 x 64 texture at (x, y) gives corners (x+32, y), (x, y+32),
            // (x, y−32), (x−32, y), a square of side about 45.3 turned 45°, which the 30° view
            // shows 64 pixels wide but only about 32 tall.
            vUL.X = x + (-dpx * mag) + (py * mag);
            vUL.Z = y - (-dpx * mag) + (py * mag);
            vUR.X = x - (px * mag) + (py * mag);
            vUR.Z = y + (px * mag) + (py * mag);
            vLL.X = x + (-dpx * mag) - (-dpy * mag);
            vLL.Z = y - (-dpx * mag) - (-dpy * mag);
            vLR.X = x - (px * mag) - (-dpy * mag);
            vLR.Z = y + (px * mag) - (-dpy * mag);

            // Drawn white, untinted, through the Shadow renderer, which tests depth without
            // writing it.
            SpriteRenderers[(int)Scene3DRenderObjectSortKey.Shadow].DrawPolygon(
                ref vUL, ref vUR, ref vLL, ref vLR,
                ref color, ref src, texture,
                false, false, AlphaBlend.Transparent);
        }



        #region 濃いやつ

        /// <summary>
        /// デバッグ用の円を表示する
        /// </summary>
        /// <param name="center">円の中心座標</param>
        /// <param name="radius">半径</param>
        /// <param name="color">色</param>
        public void DrawDebugCircle(Vector3D center, float radius, Color color)
        {
            // Approximates the circle with 16 chords of 22.5° each, every chord drawn as its own
            // quad two units wide.
            for (int i = 0; i < 16; i++)
            {
                double rad1 = 2 * Math.PI * i / 16;
                double rad2 = 2 * Math.PI * (i + 1) / 16;
                umw.Vector3D p1, p2;
                // center.Z becomes the height of both ends, so all chords lie in one horizontal
                // plane and dir below has no vertical part.
                p1.Y = center.Z;
                p1.X = center.X + (float)Math.Cos(rad1) * radius;
                p1.Z = center.Y + (float)Math.Sin(rad1) * radius;
                p2.Y = center.Z;
                p2.X = center.X + (float)Math.Cos(rad2) * radius;
                p2.Z = center.Y + (float)Math.Sin(rad2) * radius;

                umw.Vector3D vUL, vUR, vLL, vLR;
                umw.RectF src = new umw.RectF(0, 0, 1, 1);

                var dir = p2 - p1;
                dir.Normalize();
                // Turning dir by 90° about the vertical axis gives a unit perpendicular;
                // offsetting both ends by ±1 along it makes each chord two units wide.
                Vector3D lineD = dir;
                lineD.X = dir.Z;
                lineD.Z = -dir.X;
                vUL = new umw.Vector3D(p1.X - lineD.X, p1.Y, p1.Z - lineD.Z);
                vUR = new umw.Vector3D(p1.X + lineD.X, p1.Y, p1.Z + lineD.Z);
                vLL = new umw.Vector3D(p2.X - lineD.X, p2.Y, p2.Z - lineD.Z);
                vLR = new umw.Vector3D(p2.X + lineD.X, p2.Y, p2.Z + lineD.Z);

                SpriteRenderers[(int)Scene3DRenderObjectSortKey.DebugMarker].DrawPolygon(
                    ref vUL, ref vUR, ref vLL, ref vLR,
                    ref color, ref src, null,
                    false, false, AlphaBlend.Transparent);
            }
        }

        /// <summary>
        /// Axis-aligned outline: width along render X and height along render Z, drawn as four
        /// two-unit-wide edge quads around (center.X, center.Y) at height center.Z.
        /// </summary>
        public void DrawDebugRectangle(Vector3D center, float width, float height, Color color)
        {
            var p = center;
            var ip = new Vector3D(p.X, p.Z, p.Y);

            // Builds a quad from sp to ep by offsetting both ends ±1 along the horizontal
            // perpendicular of the segment, the same construction as the circle chords.
            var drawLine = new Action<Vector3D, Vector3D>((sp, ep) =>
            {
                umw.Vector3D vUL, vUR, vLL, vLR;
                umw.RectF src = new umw.RectF(0, 0, 1, 1);

                var dir = ep - sp;
                dir.Normalize();
                Vector3D lineD = dir;
                lineD.X = dir.Z;
                lineD.Z = -dir.X;
                vUL = new umw.Vector3D(sp.X - lineD.X, sp.Y, sp.Z - lineD.Z);
                vUR = new umw.Vector3D(sp.X + lineD.X, sp.Y, sp.Z + lineD.Z);
                vLL = new umw.Vector3D(ep.X - lineD.X, ep.Y, ep.Z - lineD.Z);
                vLR = new umw.Vector3D(ep.X + lineD.X, ep.Y, ep.Z + lineD.Z);

                SpriteRenderers[(int)Scene3DRenderObjectSortKey.DebugMarker].DrawPolygon(
                    ref vUL, ref vUR, ref vLL, ref vLR,
                    ref color, ref src, null,
                    false, false, AlphaBlend.Transparent);
            });

            {
                // Each block pairs two corners of ±width/2 and ±height/2 added to ip: bottom edge,
                // top edge, left edge, right edge.
                var a1 = new Vector3D(width / 2, 0, -height / 2);
                var a2 = new Vector3D(-width / 2, 0, -height / 2);

                drawLine(ip + a1, ip + a2);
            }

            {
                var a1 = new Vector3D(width / 2, 0, height / 2);
                var a2 = new Vector3D(-width / 2, 0, height / 2);

                drawLine(ip + a1, ip + a2);
            }

            {
                var a1 = new Vector3D(-width / 2, 0, -height / 2);
                var a2 = new Vector3D(-width / 2, 0, height / 2);

                drawLine(ip + a1, ip + a2);
            }

            {
                var a1 = new Vector3D(width / 2, 0, -height / 2);
                var a2 = new Vector3D(width / 2, 0, height / 2);

                drawLine(ip + a1, ip + a2);
            }
        }

        /// <summary>
        /// Rotated outline: the same four edges as the axis-aligned overload, with each corner
        /// offset rotated about the vertical axis before it is added to the centre.
        /// </summary>
        public void DrawDebugRectangle(Vector3D center, float width, float height,
            float angle, /* ディグリー */
            Color color)
        {
            // Degrees to radians with π taken as 3.1415, so 90 becomes about 1.57075.
            angle = (angle / 180.0f * 3.1415f);

            var drawLine = new Action<Vector3D, Vector3D>((sp, ep) =>
            {
                umw.Vector3D vUL, vUR, vLL, vLR;
                umw.RectF src = new umw.RectF(0, 0, 1, 1);

                var dir = ep - sp;
                dir.Normalize();
                Vector3D lineD = dir;
                lineD.X = dir.Z;
                lineD.Z = -dir.X;
                vUL = new umw.Vector3D(sp.X - lineD.X, sp.Y, sp.Z - lineD.Z);
                vUR = new umw.Vector3D(sp.X + lineD.X, sp.Y, sp.Z + lineD.Z);
                vLL = new umw.Vector3D(ep.X - lineD.X, ep.Y, ep.Z - lineD.Z);
                vLR = new umw.Vector3D(ep.X + lineD.X, ep.Y, ep.Z + lineD.Z);

                SpriteRenderers[(int)Scene3DRenderObjectSortKey.DebugMarker].DrawPolygon(
                    ref vUL, ref vUR, ref vLL, ref vLR,
                    ref color, ref src, null,
                    false, false, AlphaBlend.Transparent);
            });

            var p = center;
            var ip = new Vector3D(p.X, p.Z, p.Y);

            // Rotates a ground offset (px, py) to X' = cos·px + sin·py, Z' = −sin·px + cos·py at
            // height 0. At 90° the corner (w/2, −h/2) maps to about (−h/2, −w/2).
            var rot = new Func<float, float, Vector3D>((px, py) =>
            {
                var a1 = new Vector3D(px, py, 0);
                return new Vector3D(
                    (float)(Math.Cos(angle) * a1.X + Math.Sin(angle) * a1.Y),
                    0,
                    (float)(-Math.Sin(angle) * a1.X + Math.Cos(angle) * a1.Y));
            });

            // p1 and p2 share the +width side and p3, p4 the −width side, so the edges p1–p2,
            // p2–p4, p4–p3 and p3–p1 trace the perimeter once.
            var p1 = rot(width / 2, -height / 2);
            var p2 = rot(width / 2, height / 2);
            var p3 = rot(-width / 2, -height / 2);
            var p4 = rot(-width / 2, height / 2);

            {
                var a1 = p1;
                var a2 = p2;

                drawLine(ip + a1, ip + a2);
            }

            {
                var a1 = p2;
                var a2 = p4;

                drawLine(ip + a1, ip + a2);
            }

            {
                var a1 = p4;
                var a2 = p3;

                drawLine(ip + a1, ip + a2);
            }

            {
                var a1 = p1;
                var a2 = p3;

                drawLine(ip + a1, ip + a2);
            }
        }



        /// <summary>
        /// With Conditional("DEBUG") the compiler drops every call to this method, arguments
        /// included, wherever DEBUG isn't defined at the call site.
        /// </summary>
        [Conditional("DEBUG")]
        public void DrawDebugCollisions(Collision.CollisionObject[] objects, int count)
        {
            // Only the first count entries are read; a count above objects.Length throws
            // IndexOutOfRangeException.
            for (var i = 0; i < count; i++)
            {
                var o = objects[i];
                // The as casts give null for other types, so each entry is drawn as a circle, a
                // rectangle, or not at all; null entries draw nothing.
                var r = o as Collision.CollisionObjectRectangle;
                var c = o as Collision.CollisionObjectCircle;
                if (c != null)
                {
                    // Each shape is drawn at heights 0, 65 and 97, with a colour built from
                    // TypeMask and TypeGroup and alpha 0.5.
                    DrawDebugCircle(new Vector3D(c.PositionX, c.PositionY, 0),
                        c.Radius,
                        new umw.Color(
                            c.TypeMask / 255,
                            c.TypeMask % 255,
                            c.TypeGroup / 255,
                            0.5f));
                    DrawDebugCircle(new Vector3D(c.PositionX, c.PositionY, 65),
                        c.Radius,
                        new umw.Color(
                            c.TypeMask / 255,
                            c.TypeMask % 255,
                            c.TypeGroup / 255,
                            0.5f));
                    DrawDebugCircle(new Vector3D(c.PositionX, c.PositionY, 97),
                        c.Radius,
                        new umw.Color(
                            c.TypeMask / 255,
                            c.TypeMask % 255,
                            c.TypeGroup / 255,
                            0.5f));
                }
                if (r != null)
                {
                    // Rectangles go through the axis-aligned overload of DrawDebugRectangle.
                    DrawDebugRectangle(new Vector3D(r.PositionX, r.PositionY, 0),
                        r.Width, r.Height,
                        new umw.Color(
                            r.TypeMask / 255,
                            r.TypeMask % 255,
                            r.TypeGroup / 255,
                            0.5f));
                    DrawDebugRectangle(new Vector3D(r.PositionX, r.PositionY, 65),
                        r.Width, r.Height,
                        new umw.Color(
                            r.TypeMask / 255,
                            r.TypeMask % 255,
                            r.TypeGroup / 255,
                            0.5f));
                    DrawDebugRectangle(new Vector3D(r.PositionX, r.PositionY, 97),
                        r.Width, r.Height,
                        new umw.Color(
                            r.TypeMask / 255,
                            r.TypeMask % 255,
                            r.TypeGroup / 255,
                            0.5f));
                }
            }
        }

        /// <summary>
        /// デバッグ用のマーカーを表示する
        /// </summary>
        /// <param name="fx">X座標</param>
        /// <param name="fy">Y座標</param>
        /// <param name="fz">Z座標</param>
        /// <param name="color">色</param>
        public void DrawDebugMarker(float fx, float fy, float fz, Color color)
        {
            Vector3D vUL, vUR, vLL, vLR;
            RectF src;


            // A one-frame animation describing an 8 by 8 cell anchored at its middle lets
            // CalculateHorizontalDrawPosition produce the flat quad.
            var pos = new Vector3D(fx, fy, fz);
            var ta = new TextureAnimation();
            ta.Width = 8;
            ta.Height = 8;
            ta.CenterPosition = (thrts.CenterPosition)CenterPosition.Center;
            ta.FrameCount = 1;
            ta.FrameTime = 1;
            ta.Count = new Point2D(1, 1);
            ta.Center.X = 0;
            ta.Center.Y = 0;
            // time 0 and direction 0 select frame 0; with the centred anchor the 8 x 8 cell comes
            // out as a rectangle turned 45° that the 30° view shows about 8 pixels square.
            CalculateHorizontalDrawPosition(ref pos,
                 ta, 0, 0,
                 out vUL, out vUR, out vLL, out vLR, out src);

            // One more unit on top of the +1 from CalculateHorizontalDrawPosition, so the marker
            // sits above flat effects drawn at pos.Z + 1.
            vUL.Y += 1f;
            vUR.Y += 1f;
            vLL.Y += 1f;
            vLR.Y += 1f;


            SpriteRenderers[(int)Scene3DRenderObjectSortKey.DebugMarker].DrawPolygon(
                ref vUL, ref vUR, ref vLL, ref vLR,
                ref color, ref src, null,
                false, false, AlphaBlend.Transparent);
        }

        /// <summary>
        /// Unlike the other flat helpers, this quad is axis-aligned in render X and Z with no 1/√2
        /// factor: it spans texture width × mag by texture height × mag world units at height
        /// pos.Z, with no lift.
        /// </summary>
        public void DrawHorizontalMarker(Vector3D pos, float mag, Color color, Texture texture)
        {
            Vector3D vUL, vUR, vLL, vLR;
            RectF src;

            src.X = 0;
            src.Y = 0;
            src.Width = texture.Size.X;
            src.Height = texture.Size.Y;

            vUL.X = pos.X + (-(src.Width / 2) * mag);
            vUL.Y = pos.Z;
            vUL.Z = pos.Y + (-(src.Height / 2) * mag);
            vUR.X = pos.X + ((src.Width / 2) * mag);
            vUR.Y = pos.Z;
            vUR.Z = pos.Y + (-(src.Height / 2) * mag);
            vLL.X = pos.X + (-(src.Width / 2) * mag);
            vLL.Y = pos.Z;
            vLL.Z = pos.Y + ((src.Height / 2) * mag);
            vLR.X = pos.X + ((src.Width / 2) * mag);
            vLR.Y = pos.Z;
            vLR.Z = pos.Y + ((src.Height / 2) * mag);

            // Sent to the DebugMarker renderer, so it is depth tested.
            SpriteRenderers[(int)Scene3DRenderObjectSortKey.DebugMarker].DrawPolygon(
                ref vUL, ref vUR, ref vLL, ref vLR,
                ref color, ref src, texture,
                false, false, AlphaBlend.Transparent);
        }



        /// <summary>
        /// デバッグ用のマーカーを表示する
        /// </summary>
        /// <param name="fx">X座標</param>
        /// <param name="fy">Y座標</param>
        /// <param name="fz">Z座標</param>
        /// <param name="texture">テクスチャ</param>
        public void DrawMarkers(float fx, float fy, float fz, Texture texture)
        {
            Vector3D vUL, vUR, vLL, vLR;
            RectF src;
            var color = Color.White;

            // Same as DrawDebugMarker, but sized from the texture and drawn untinted with it.
            var pos = new Vector3D(fx, fy, fz);
            var ta = new TextureAnimation();
            ta.Width = texture.Size.X;
            ta.Height = texture.Size.Y;
            ta.CenterPosition = (thrts.CenterPosition)CenterPosition.Center;
            ta.FrameCount = 1;
            ta.FrameTime = 1;
            ta.Count = new Point2D(1, 1);
            ta.Center.X = 0;
            ta.Center.Y = 0;
            CalculateHorizontalDrawPosition(ref pos,
                 ta, 0, 0,
                 out vUL, out vUR, out vLL, out vLR, out src);

            vUL.Y += 1f;
            vUR.Y += 1f;
            vLL.Y += 1f;
            vLR.Y += 1f;


            SpriteRenderers[(int)Scene3DRenderObjectSortKey.DebugMarker].DrawPolygon(
                ref vUL, ref vUR, ref vLL, ref vLR,
                ref color, ref src, texture,
                false, false, AlphaBlend.Transparent);
        }

        /// <summary>
        /// 線を描画する
        /// </summary>
        /// <param name="start">始点</param>
        /// <param name="end">終点</param>
        /// <param name="linewidth">線の太さ</param>
        /// <param name="texture">テクスチャ</param>
        public void DrawLine(Vector3D start, Vector3D end, int offset, float linewidth, Texture texture, bool ztest)
        {
            // s and e are the endpoints in render space; they may lie at different heights.
            Vector3D s;
            s.Y = start.Z;
            s.X = start.X;
            s.Z = start.Y;

            Vector3D e;
            e.Y = end.Z;
            e.X = end.X;
            e.Z = end.Y;

            var len = Vector3D.Distance(s, e);

            Vector3D vUL, vUR, vLL, vLR;
            RectF src = new RectF(); ;
            if (texture != null)
            {
                // With a texture, the source rectangle is the full texture width and len texels
                // tall starting at row offset, so one texel row maps to one world unit along the
                // line; a 300-unit line with offset 10 samples rows 10 to 310.
                src = new RectF(0, offset, texture.Size.X, len);
            }
            else
            {
                src = new RectF();
            }

            // The direction is scaled to half the width and turned 90° about the vertical axis to
            // give the sideways offset of the two long edges; only its X and Z parts are used.
            var lineD1 = (e - s);
            lineD1.Normalize();
            lineD1 = lineD1 * linewidth / 2;
            Vector3D lineD = lineD1;
            lineD.X = lineD1.Z;
            lineD.Z = -lineD1.X;


            // A vertical line has no horizontal direction, so the perpendicular comes out zero; it
            // is replaced by a half-width offset along (1, −1)/√2, the diagonal across the
            // camera's view, so the quad still faces the camera with total width linewidth.
            if (lineD.X == 0 && lineD.Z == 0)
            {
                lineD.X = linewidth / 2 / (float)(Math.Sqrt(2.0));
                lineD.Z = -linewidth / 2 / (float)(Math.Sqrt(2.0));
            }

            vUL = new Vector3D(s.X - lineD.X, s.Y, s.Z - lineD.Z);
            vUR = new Vector3D(s.X + lineD.X, s.Y, s.Z + lineD.Z);
            vLL = new Vector3D(e.X - lineD.X, e.Y, e.Z - lineD.Z);
            vLR = new Vector3D(e.X + lineD.X, e.Y, e.Z + lineD.Z);

            var c = Color.White;
            // ztest picks the DebugMarker renderer, where nearer geometry hides the line, or
            // DebugNonZTest, which draws it regardless of depth.
            if (ztest == true)
            {

                SpriteRenderers[(int)Scene3DRenderObjectSortKey.DebugMarker].DrawPolygon(
                    ref vUL, ref vUR, ref vLL, ref vLR,
                    ref c, ref src, texture,
                    true, true, AlphaBlend.Transparent);
            }
            else
            {
                SpriteRenderers[(int)Scene3DRenderObjectSortKey.DebugNonZTest].DrawPolygon(
                    ref vUL, ref vUR, ref vLL, ref vLR,
                    ref c, ref src, texture,
                    true, true, AlphaBlend.Transparent);
            }
        }

        /// <summary>
        /// Colour version of DrawLine: the same quad and fallback for vertical lines, but with an
        /// empty source rectangle and no texture, tinted by color.
        /// </summary>
        public void DrawLine(Vector3D start, Vector3D end, int offset, float linewidth, Color color, bool ztest)
        {
            Vector3D s;
            s.Y = start.Z;
            s.X = start.X;
            s.Z = start.Y;

            Vector3D e;
            e.Y = end.Z;
            e.X = end.X;
            e.Z = end.Y;

            var len = Vector3D.Distance(s, e);

            Vector3D vUL, vUR, vLL, vLR;
            RectF src = new RectF(); ;

            var lineD1 = (e - s);
            lineD1.Normalize();
            lineD1 = lineD1 * linewidth / 2;
            Vector3D lineD = lineD1;
            lineD.X = lineD1.Z;
            lineD.Z = -lineD1.X;


            if (lineD.X == 0 && lineD.Z == 0)
            {
                lineD.X = linewidth / 2 / (float)(Math.Sqrt(2.0));
                lineD.Z = -linewidth / 2 / (float)(Math.Sqrt(2.0));
            }

            vUL = new Vector3D(s.X - lineD.X, s.Y, s.Z - lineD.Z);
            vUR = new Vector3D(s.X + lineD.X, s.Y, s.Z + lineD.Z);
            vLL = new Vector3D(e.X - lineD.X, e.Y, e.Z - lineD.Z);
            vLR = new Vector3D(e.X + lineD.X, e.Y, e.Z + lineD.Z);

            if (ztest == true)
            {
                SpriteRenderers[(int)Scene3DRenderObjectSortKey.DebugMarker].DrawPolygon(
                    ref vUL, ref vUR, ref vLL, ref vLR,
                    ref color, ref src, null,
                    true, true, AlphaBlend.Transparent);
            }
            else
            {
                SpriteRenderers[(int)Scene3DRenderObjectSortKey.DebugNonZTest].DrawPolygon(
                    ref vUL, ref vUR, ref vLL, ref vLR,
                    ref color, ref src, null,
                    true, true, AlphaBlend.Transparent);
            }
        }

        #endregion




        /// <summary>
        /// ユニットを描画
        /// </summary>
        /// <param name="pos">座標</param>
        /// <param name="animation">テクスチャアニメーションデータ</param>
        /// <param name="texture">テクスチャ</param>
        /// <param name="animationFrame">テクスチャアニメーションデータ(フレーム)</param>
        /// <param name="textureFrame">テクスチャ(フレーム)</param>
        /// <param name="time">カウンタ</param>
        /// <param name="color">色(α値はテクスチャに依存)</param>
        /// <param name="direction">方向</param>
        public void DrawUnit(
            ref Vector3D pos, TextureAnimation animation,
            umw.Texture texture,
            TextureAnimation animationFrame,
            umw.Texture textureFrame,
            int time, ref umw.Color color, int direction, int playerIndex
            )
        {
            // Builds two quads from one position, time and direction: the unit body from animation
            // and an overlay from animationFrame. animationFrame is read even when textureFrame is
            // null, so it must always be supplied.
            Vector3D vUL, vUR, vLL, vLR;
            RectF src;
            Vector3D vULF, vURF, vLLF, vLRF;
            RectF srcF;

            CalculateDrawPosition(ref pos, animation, time, direction, out vUL, out vUR, out vLL, out vLR, out src);
            CalculateDrawPosition(ref pos, animationFrame, time, direction, out vULF, out vURF, out vLLF, out vLRF, out srcF);

            // When the overlay is scaled horizontally it is moved 2 units in +X and +Z, away from
            // the camera along the view diagonal, so under the Unit renderer's depth test the body
            // stays in front where they overlap.
            if (animationFrame.Scale.X != 1.0f)
            {
                
                float factor = 2.0f;
                vULF.X = vULF.X + factor;
                vULF.Z = vULF.Z + factor;
                
                vURF.X = vURF.X + factor;
                vURF.Z = vURF.Z + factor;
                
                vLLF.X = vLLF.X + factor;
                vLLF.Z = vLLF.Z + factor;
                
                vLRF.X = vLRF.X + factor;
                vLRF.Z = vLRF.Z + factor;
            }

            #region 普通のやつ
            // Only an alpha of exactly 1.0 counts as opaque and goes to the Unit renderer, which
            // writes depth; any other alpha goes to spR_translucentUnit, which doesn't.
            if (color.A == 1.0f)
            {
                if (textureFrame != null)
                {
                    // The overlay is tinted with the player's colour from
                    // thrts.Game.Define.ColorsUMW, so playerIndex must be a valid index into it;
                    // it is drawn before the body in both branches.
                    SpriteRenderers[(int)Scene3DRenderObjectSortKey.Unit].DrawPolygon(ref vULF, ref vURF, ref vLLF, ref vLRF,
                        ref thrts.Game.Define.ColorsUMW[playerIndex], ref srcF, textureFrame, false, false, AlphaBlend.Transparent);
                }

                SpriteRenderers[(int)Scene3DRenderObjectSortKey.Unit].DrawPolygon(
                    ref vUL, ref vUR, ref vLL, ref vLR,
                    ref color, ref src, texture,
                    false, false, AlphaBlend.Transparent);
            }
            #endregion
            #region 半透明
            else
            {
                if (textureFrame != null)
                {
                    this.spR_translucentUnit.DrawPolygon(ref vULF, ref vURF, ref vLLF, ref vLRF,
                        ref thrts.Game.Define.ColorsUMW[playerIndex], ref srcF, textureFrame, false, false, AlphaBlend.Transparent);
                }

                this.spR_translucentUnit.DrawPolygon(
                    ref vUL, ref vUR, ref vLL, ref vLR,
                    ref color, ref src, texture,
                    false, false, AlphaBlend.Transparent);
            }
            #endregion

        }


        /// <summary>
        /// 弾を描画
        /// </summary>
        /// <param name="pos">座標</param>
        /// <param name="animation">テクスチャアニメーションデータ</param>
        /// <param name="texture">テクスチャ</param>
        /// <param name="time">カウンタ</param>
        /// <param name="color">色(α値はテクスチャに依存)</param>
        /// <param name="direction">方向</param>
        public void DrawBullet(ref Vector3D pos, TextureAnimation animation,
            umw.Texture texture, int time, ref umw.Color color, int direction = 0)
        {
            // Same upright corners and frame choice as units, drawn in spR_bullet with the blend
            // mode the animation specifies; direction defaults to 0.
            Vector3D vUL, vUR, vLL, vLR;
            RectF src;

            CalculateDrawPosition(ref pos, animation, time, direction,
                out vUL, out vUR, out vLL, out vLR, out src);

            this.spR_bullet.DrawPolygon(ref vUL, ref vUR, ref vLL, ref vLR,
                 ref color, ref src, texture, false, false, (AlphaBlend)animation.AlphaBlend);
        }

        /// <summary>
        /// テクスチャを描画
        /// </summary>
        /// <param name="pos">座標</param>
        /// <param name="animation">テクスチャアニメーションデータ</param>
        /// <param name="texture">テクスチャ</param>
        /// <param name="time">カウンタ</param>
        /// <param name="color">色(α値はテクスチャに依存)</param>
        /// <param name="direction">方向</param>
        public void DrawTextureEffect(ref Vector3D pos, TextureAnimation animation,
            umw.Texture texture, int time, ref umw.Color color, int direction, bool isHorizontal)
        {
            Vector3D vUL, vUR, vLL, vLR;
            RectF src;

            // Flat effects use the ground-effect renderer in the main stage, which tests depth;
            // upright ones use spR_effect, which has depth testing off.
            if (isHorizontal == true)
            {
                CalculateHorizontalDrawPosition(ref pos, animation, time, direction,
                    out vUL, out vUR, out vLL, out vLR, out src);
                this.spR_groundEffect.DrawPolygon(ref vUL, ref vUR, ref vLL, ref vLR,
                    ref color, ref src, texture,
                    true, false, (AlphaBlend)animation.AlphaBlend);
            }
            else
            {
                CalculateDrawPosition(ref pos, animation, time, direction,
                    out vUL, out vUR, out vLL, out vLR, out src);
                this.spR_effect.DrawPolygon(ref vUL, ref vUR, ref vLL, ref vLR,
                    ref color, ref src, texture,
                    true, false, (AlphaBlend)animation.AlphaBlend);
            }
        }

        /// <summary>
        /// A variant of the corner math with an extra scale and a rotation in degrees, taking
        /// frames, anchor and blend from param.Animation and orientation from param.IsHorizontal.
        /// Unlike CalculateDrawPosition it has no direction rows and no 1/√2 factor, so one texel
        /// spans one world unit.
        /// </summary>
        public void Draw3DTextureEffect(ref Vector3D pos, umw.Texture texture, int time, float rotation,
            float scale, ref umw.Color color, TextureEffectParameter param)
        {
            Vector3D vUL, vUR, vLL, vLR;
            RectF src;

            TextureAnimation animation = param.Animation;

            Vector2D center;
            center.X = animation.Center.X;
            center.Y = animation.Center.Y;

            // Frame selection works as in CalculateHorizontalDrawPosition; frame then always wraps
            // over the whole Count grid, since this method has no direction rows.
            int frame = time / animation.FrameTime;
            if (frame >= animation.FrameCount)
            {
                if (animation.LoopType == TextureAnimation.AnimetionLoopType.OneShot)
                {
                    frame = animation.FrameCount - 1;
                }
                else if (animation.LoopType == TextureAnimation.AnimetionLoopType.Loop)
                {
                    frame = (frame - animation.FrameLoopStart) % (animation.FrameCount - animation.FrameLoopStart) + animation.FrameLoopStart;
                }
            }

            frame %= (animation.Count.X * animation.Count.Y);
            src.X = animation.Offset.X + (animation.Width * (frame % animation.Count.X));
            src.Y = animation.Offset.Y + (animation.Height * (frame / animation.Count.X));
            src.Width = animation.Width;
            src.Height = animation.Height;

            // Same anchor table as CalculateHorizontalDrawPosition: px, py end up as the right and
            // top edges relative to the anchor.
            float px = 0;
            float py = 0;
            float dpx = 0;
            float dpy = 0;
            if ((CenterPosition)animation.CenterPosition == CenterPosition.LeftUp)
            {
                px = src.Width - center.X;
                py = center.Y;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.Up)
            {
                px = src.Width - center.X - src.Width * 0.5f;
                py = center.Y;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.RightUp)
            {
                px = src.Width - center.X - src.Width * 1;
                py = center.Y;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.Left)
            {
                px = src.Width - center.X;
                py = center.Y + src.Height * 0.5f;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.Center)
            {
                px = src.Width - center.X - src.Width * 0.5f;
                py = center.Y + src.Height * 0.5f;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.Right)
            {
                px = src.Width - center.X - src.Width * 1;
                py = center.Y + src.Height * 0.5f;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.LeftDown)
            {
                px = src.Width - center.X;
                py = center.Y + src.Height * 1;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.Down)
            {
                px = src.Width - center.X - src.Width * 0.5f;
                py = center.Y + src.Height * 1;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.RightDown)
            {
                px = src.Width - center.X - src.Width * 1;
                py = center.Y + src.Height * 1;
            }
            dpx = px - src.Width;
            dpy = py - src.Height;

            // scale multiplies all four edge offsets about the anchor; hpx in the upright branch
            // is taken from src.Width directly, so scale does not change it.
            if (scale != 1.0f)
            {
                px = px * scale;
                py = py * scale;
                dpx = dpx * scale;
                dpy = dpy * scale;
            }

            // Flat branch: an axis-aligned quad in render X/Z one unit above pos.Z, turned about
            // the vertical axis through the anchor when rotation is non-zero.
            if (param.IsHorizontal == true)
            {
                vUL.Y = pos.Z + 1;
                vUR.Y = pos.Z + 1;
                vLL.Y = pos.Z + 1;
                vLR.Y = pos.Z + 1;

                var x = pos.X;
                var y = pos.Y;
                if (rotation == 0f)
                {
                    vUL.X = x + dpx;
                    vUL.Z = y + py;
                    vUR.X = x + px;
                    vUR.Z = y + py;
                    vLL.X = x + dpx;
                    vLL.Z = y + dpy;
                    vLR.X = x + px;
                    vLR.Z = y + dpy;
                }
                else
                {
                    // Degrees to radians with π taken as 3.14; each corner offset (u, v) becomes
                    // (u·cos + v·sin, −u·sin + v·cos). At rotation 0 this equals the branch above,
                    // which skips the trigonometry.
                    float sin = (float)Math.Sin(rotation / 180 * 3.14f);
                    float cos = (float)Math.Cos(rotation / 180 * 3.14f);
                    vUL.X = x + dpx * cos + py * sin;
                    vUL.Z = y - dpx * sin + py * cos;
                    vUR.X = x + px * cos + py * sin;
                    vUR.Z = y - px * sin + py * cos;
                    vLL.X = x + dpx * cos + dpy * sin;
                    vLL.Z = y - dpx * sin + dpy * cos;
                    vLR.X = x + px * cos + dpy * sin;
                    vLR.Z = y - px * sin + dpy * cos;
                }



                this.spR_groundEffect.DrawPolygon(ref vUL, ref vUR, ref vLL, ref vLR,
                    ref color, ref src, texture,
                    true, false, (AlphaBlend)animation.AlphaBlend);
            }
            else
            {
                // Upright branch: the top edge sits py above pos.Z and the bottom edge dpy above
                // it, so the anchor height is pos.Z itself, with no √3 correction as in
                // CalculateDrawPosition.
                vUL.Y = pos.Z + py;
                vUR.Y = pos.Z + py;
                vLL.Y = pos.Z + dpy;
                vLR.Y = pos.Z + dpy;


                // Half width in world units; adding hpx·mag to X and subtracting it from Z puts
                // the side edges hpx from the anchor along the camera-perpendicular diagonal, so
                // the quad is src.Width units wide.
                var hpx = src.Width * 0.5f;
                var x = pos.X;
                var y = pos.Y;
                var mag = InvViewMagnification;
                if (rotation == 0f)
                {
                    vUL.X = x + (hpx * mag);
                    vUL.Z = y - (hpx * mag);
                    vUR.X = x - (hpx * mag);
                    vUR.Z = y + (hpx * mag);
                    vLL.X = x + (hpx * mag);
                    vLL.Z = y - (hpx * mag);
                    vLR.X = x - (hpx * mag);
                    vLR.Z = y + (hpx * mag);
                }
                else
                {
                    // Rotation spins the quad in its own upright plane: each corner's in-plane
                    // offset (u, v) becomes u' = u·cos + v·sin horizontally, spread over X and −Z
                    // by mag, and v' = −u·sin + v·cos vertically.
                    float sin = (float)Math.Sin(rotation / 180 * 3.14f);
                    float cos = (float)Math.Cos(rotation / 180 * 3.14f);
                    vUL.X = x + (hpx * cos + py * sin) * mag;
                    vUL.Z = y - (hpx * cos + py * sin) * mag;
                    vUL.Y = pos.Z - hpx * sin + py * cos;
                    vUR.X = x + (-hpx * cos + py * sin) * mag;
                    vUR.Z = y - (-hpx * cos + py * sin) * mag;
                    vUR.Y = pos.Z + hpx * sin + py * cos;
                    vLL.X = x + (hpx * cos + dpy * sin) * mag;
                    vLL.Z = y - (hpx * cos + dpy * sin) * mag;
                    vLL.Y = pos.Z - hpx * sin + dpy * cos;
                    vLR.X = x + (-hpx * cos + dpy * sin) * mag;
                    vLR.Z = y - (-hpx * cos + dpy * sin) * mag;
                    vLR.Y = pos.Z + hpx * sin + dpy * cos;
                }


                this.spR_effect.DrawPolygon(ref vUL, ref vUR, ref vLL, ref vLR,
                    ref color, ref src, texture,
                    true, false, (AlphaBlend)animation.AlphaBlend);
            }
        }

        /// <summary>
        /// Computes the source cell and the four corners of a flat quad one unit above pos.Z,
        /// shaped so the 30° camera shows it at its texel size.
        /// </summary>
        private void CalculateHorizontalDrawPosition(ref Vector3D pos, TextureAnimation animation,
            int time, int direction,
            out Vector3D dstUL, out Vector3D dstUR, out Vector3D dstLL, out Vector3D dstLR, out RectF src)
        {
            Vector2D center = new Vector2D();
            center.X = animation.Center.X;
            center.Y = animation.Center.Y;

            // Frame index from the tick counter; FrameTime must be non-zero for this integer
            // division. Past the last frame, OneShot holds FrameCount − 1 and Loop wraps into
            // FrameLoopStart through FrameCount − 1; any other loop type keeps the raw index.
            // Example: FrameCount 8, FrameLoopStart 2 and frame 10 give (10 − 2) % 6 + 2 = 4.
            int frame = time / animation.FrameTime;
            if (frame >= animation.FrameCount)
            {
                if (animation.LoopType == TextureAnimation.AnimetionLoopType.OneShot)
                {
                    frame = animation.FrameCount - 1;
                }
                else if (animation.LoopType == TextureAnimation.AnimetionLoopType.Loop)
                {
                    frame = (frame - animation.FrameLoopStart) % (animation.FrameCount - animation.FrameLoopStart) + animation.FrameLoopStart;
                }
            }

            // Directional sheets use one row per direction and one column per frame, with no wrap
            // to the grid; otherwise frames run left to right then down a Count.X by Count.Y grid,
            // so Count (4, 2) and frame 5 pick column 1, row 1.
            if (animation.HasDirection == true)
            {
                src.X = animation.Offset.X + (animation.Width * frame);
                src.Y = animation.Offset.Y + (animation.Height * direction);
            }
            else
            {
                frame %= (animation.Count.X * animation.Count.Y);
                src.X = animation.Offset.X + (animation.Width * (frame % animation.Count.X));
                src.Y = animation.Offset.Y + (animation.Height * (frame / animation.Count.X));
            }
            src.Width = animation.Width;
            src.Height = animation.Height;

            float px = 0;
            float py = 0;
            float dpx = 0;
            float dpy = 0;
            // Each CenterPosition puts the anchor at a corner, edge midpoint or middle of the
            // cell, shifted by animation.Center, and px, py become the right and top edges
            // relative to it. Example: Center on a 64 x 32 cell with Center (0, 0) gives px 32, py
            // 16. Any other value leaves px and py at 0, the same as RightUp with a zero Center.
            if ((CenterPosition)animation.CenterPosition == CenterPosition.LeftUp)
            {
                px = src.Width - center.X;
                py = center.Y;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.Up)
            {
                px = src.Width - center.X - src.Width * 0.5f;
                py = center.Y;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.RightUp)
            {
                px = src.Width - center.X - src.Width * 1;
                py = center.Y;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.Left)
            {
                px = src.Width - center.X;
                py = center.Y + src.Height * 0.5f;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.Center)
            {
                px = src.Width - center.X - src.Width * 0.5f;
                py = center.Y + src.Height * 0.5f;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.Right)
            {
                px = src.Width - center.X - src.Width * 1;
                py = center.Y + src.Height * 0.5f;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.LeftDown)
            {
                px = src.Width - center.X;
                py = center.Y + src.Height * 1;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.Down)
            {
                px = src.Width - center.X - src.Width * 0.5f;
                py = center.Y + src.Height * 1;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.RightDown)
            {
                px = src.Width - center.X - src.Width * 1;
                py = center.Y + src.Height * 1;
            }
            // dpx and dpy are the left and bottom edges, one cell width and height below px and
            // py; then all four are scaled by 1/√2.
            dpx = px - src.Width;
            dpy = py - src.Height;
            px = px * InvViewMagnification;
            py = py * InvViewMagnification;
            dpx = dpx * InvViewMagnification;
            dpy = dpy * InvViewMagnification;

            // Doubling the vertical extents lays the cell twice as deep along the view diagonal,
            // because the 30° camera shows ground depth at half scale; the quad then appears as
            // tall as it is wide in pixels.
            py = py * 2;
            dpy = dpy * 2;


            dstUL.Y = pos.Z + 1;
            dstUR.Y = pos.Z + 1;
            dstLL.Y = pos.Z + 1;
            dstLR.Y = pos.Z + 1;

            float mag = InvViewMagnification;
            float x = pos.X;
            float y = pos.Y;
            // Example for a 64 x 64 Center cell with zero Center: the corners are (x+48, y+16),
            // (x+16, y+48), (x−16, y−48) and (x−48, y−16), about 45.3 wide across the view and
            // 90.5 deep along it, shown as 64 x 64 pixels.
            dstUL.X = x + (-dpx * mag) + (py * mag);
            dstUL.Z = y - (-dpx * mag) + (py * mag);
            dstUR.X = x - (px * mag) + (py * mag);
            dstUR.Z = y + (px * mag) + (py * mag);
            dstLL.X = x + (-dpx * mag) - (-dpy * mag);
            dstLL.Z = y - (-dpx * mag) - (-dpy * mag);
            dstLR.X = x - (px * mag) - (-dpy * mag);
            dstLR.Z = y + (px * mag) - (-dpy * mag);
        }

        /// <summary>
        /// Computes the source cell and four corners of an upright quad standing at pos, spanning
        /// the diagonal across the camera's view, sized so the 30° orthographic view shows it at
        /// texel size and stretched by animation.Scale.
        /// </summary>
        private void CalculateDrawPosition(ref Vector3D pos, TextureAnimation animation,
            int time, int direction,
            out Vector3D dstUL, out Vector3D dstUR, out Vector3D dstLL, out Vector3D dstLR, out RectF src)
        {
            Vector2D center = new Vector2D();
            center.X = animation.Center.X;
            center.Y = animation.Center.Y;

            // Same frame selection as CalculateHorizontalDrawPosition.
            int frame = time / animation.FrameTime;
            if (frame >= animation.FrameCount)
            {
                if (animation.LoopType == TextureAnimation.AnimetionLoopType.OneShot)
                {
                    frame = animation.FrameCount - 1;
                }
                else if (animation.LoopType == TextureAnimation.AnimetionLoopType.Loop)
                {
                    frame = (frame - animation.FrameLoopStart) % (animation.FrameCount - animation.FrameLoopStart) + animation.FrameLoopStart;
                }
            }

            // Same cell selection as CalculateHorizontalDrawPosition, by direction row or by grid.
            if (animation.HasDirection == true)
            {
                src.X = animation.Offset.X + (animation.Width * frame);
                src.Y = animation.Offset.Y + (animation.Height * direction);
            }
            else
            {
                frame %= (animation.Count.X * animation.Count.Y);
                src.X = animation.Offset.X + (animation.Width * (frame % animation.Count.X));
                src.Y = animation.Offset.Y + (animation.Height * (frame / animation.Count.X));
            }
            src.Width = animation.Width;
            src.Height = animation.Height;

            float px = 0;
            float py = 0;
            float dpx = 0;
            float dpy = 0;
            // Same anchor table as CalculateHorizontalDrawPosition.
            if ((CenterPosition)animation.CenterPosition == CenterPosition.LeftUp)
            {
                px = src.Width - center.X;
                py = center.Y;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.Up)
            {
                px = src.Width - center.X - src.Width * 0.5f;
                py = center.Y;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.RightUp)
            {
                px = src.Width - center.X - src.Width * 1;
                py = center.Y;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.Left)
            {
                px = src.Width - center.X;
                py = center.Y + src.Height * 0.5f;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.Center)
            {
                px = src.Width - center.X - src.Width * 0.5f;
                py = center.Y + src.Height * 0.5f;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.Right)
            {
                px = src.Width - center.X - src.Width * 1;
                py = center.Y + src.Height * 0.5f;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.LeftDown)
            {
                px = src.Width - center.X;
                py = center.Y + src.Height * 1;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.Down)
            {
                px = src.Width - center.X - src.Width * 0.5f;
                py = center.Y + src.Height * 1;
            }
            else if ((CenterPosition)animation.CenterPosition == CenterPosition.RightDown)
            {
                px = src.Width - center.X - src.Width * 1;
                py = center.Y + src.Height * 1;
            }
            // Left and bottom edges, then the 1/√2 scaling; the multiplications by 1 that follow
            // leave the values unchanged.
            dpx = px - src.Width;
            dpy = py - src.Height;
            px = px * InvViewMagnification;
            py = py * InvViewMagnification;
            dpx = dpx * InvViewMagnification;
            dpy = dpy * InvViewMagnification;

            px = px * 1f;
            py = py * 1f;
            dpx = dpx * 1f;
            dpy = dpy * 1f;


            // The anchor's bottom offset does not lower the quad; instead dpz slides every corner
            // along the view diagonal by −dpy·√3, towards the camera when dpy is negative.
            float dpz = -dpy * Root3;
            // The top edge stands the cell height py − dpy, already divided by √2, times 2/√3
            // above pos.Z + 1, making up for the cos 30° foreshortening. Scale.Y other than 1
            // moves the top by py·(Scale.Y − 1) and the bottom by dpy·(Scale.Y − 1). Example: a
            // 64-texel-tall Center cell with Scale.Y 1 reaches about 45.25 · 1.1547 ≈ 52.3 units
            // above pos.Z + 1.
            dstUL.Y = pos.Z + 1 + (py - dpy) * 2 * InvRoot3 + py * (animation.Scale.Y - 1);
            dstUR.Y = pos.Z + 1 + (py - dpy) * 2 * InvRoot3 + py * (animation.Scale.Y - 1);
            dstLL.Y = pos.Z + 1 + 0 + dpy * (animation.Scale.Y - 1);
            dstLR.Y = pos.Z + 1 + 0 + dpy * (animation.Scale.Y - 1);

            // Half the cell width over √2, times Scale.X; the corners move ±hpx/√2 in X and the
            // opposite in Z, so the edge runs across the camera's view and, at Scale.X 1, appears
            // src.Width pixels wide.
            float hpx = src.Width * 0.5f * InvViewMagnification * animation.Scale.X * 1f;
            float x = pos.X;
            float y = pos.Y;
            float mag = InvViewMagnification;
            // Example for a 64 x 64 Center cell with zero Center and Scale 1: hpx·mag is 16 and
            // dpz·mag about 27.7, so the top-left corner lands at (x − 11.7, y − 43.7) and the
            // top-right at (x − 43.7, y − 11.7).
            dstUL.X = x + (hpx * mag) - (dpz * mag);
            dstUL.Z = y - (hpx * mag) - (dpz * mag);
            dstUR.X = x - (hpx * mag) - (dpz * mag);
            dstUR.Z = y + (hpx * mag) - (dpz * mag);
            dstLL.X = x + (hpx * mag) - (dpz * mag);
            dstLL.Z = y - (hpx * mag) - (dpz * mag);
            dstLR.X = x - (hpx * mag) - (dpz * mag);
            dstLR.Z = y + (hpx * mag) - (dpz * mag);
        }





        #region リソース系

        /// <summary>
        /// 解放
        /// </summary>
		public override void OnDestruct()
        {
            // Releases the four maps made in the constructor.
            this.GridMap.Dispose();
            this.CollisionMap.Dispose();
            this.GridMapSky.Dispose();
            this.CollisionMapSky.Dispose();
        }

		/// <summary>
		/// Loads an effect at most once per path: a cached path returns true without reloading, and
		/// a null result from CreateEffect returns false and caches nothing, so a later call tries
		/// again. A null path makes the dictionary throw.
		/// </summary>
		public bool LoadEffect(string path)
		{
			if ( effects.ContainsKey( path ) ) return true;
			var e = CreateEffect( path, false );
			if ( e == null ) return false;
			effects.Add( path, e );
			return true;
		}

		/// <summary>
		/// Returns the cached effect, or null when LoadEffect has not succeeded for this exact path
		/// string.
		/// </summary>
		public Effect GetEffect( string path )
		{
			return effects.ContainsKey(path)? effects[path]: null;
		}

	    #endregion リソース系
    }
}
