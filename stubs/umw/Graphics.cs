// Stand-in for the umw engine, not the engine: textures (size read from the image header), fonts
// (text width), models, effects and renderers. Drawing is accepted and ignored; a missing image
// loads as a blank 1x1 texture.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace umw
{
    /// <summary>Frees the engine's unused cached resources; nothing is cached here.</summary>
    public static class Collector
    {
        public static void Clear() { }
    }

    public static class GraphicsManager
    {
        /// <summary>Loads an image through FileManager. A missing .dds gives null, so that a caller may
        /// try the .png next; any other missing image is a blank 1x1 texture.</summary>
        public static Texture CreateTexture(string path)
        {
            if (!FileManager.Exists(path))
                return path.EndsWith(".dds", StringComparison.OrdinalIgnoreCase) ? null : new Texture(new Point2D(1, 1));
            using (var stream = FileManager.OpenRead(path))
                return new Texture(Texture.ReadSize(stream));
        }

        public static Texture CreateTexture(Point2D size) { return new Texture(size); }

        public static Font CreateFont(string path) { return new Font(path); }

        public static Model3D CreateModel3D(string path) { return new Model3D(); }
        public static ModelObject3D CreateModelObject3D(Model3D model) { return new ModelObject3D(); }
        public static TerrainObject3D CreateTerrainObject3D() { return new TerrainObject3D(); }
        public static ShallowFogObject3D CreateShallowFogObject3D() { return new ShallowFogObject3D(); }

        public static int GetCachedTextureNoFileNamesCount() { return 0; }
        public static bool IsSupportVertexShader3() { return true; }
        public static bool IsSupportPixelShader3() { return true; }
    }

    public class Texture
    {
        TextureLockInfo locked;

        internal Texture(Point2D size) { Size = size; }

        public Point2D Size { get; private set; }

        /// <summary>Gives a 32-bit pixel buffer of the texture's size to write into.</summary>
        public bool Lock(ref TextureLockInfo info)
        {
            if (locked == null) locked = new TextureLockInfo(Size.X, Size.Y, 4);
            info = locked;
            return true;
        }

        public void Unlock() { }

        /// <summary>Width and height from a PNG or DDS header; 1x1 for any other content.</summary>
        internal static Point2D ReadSize(Stream stream)
        {
            var header = new byte[24];
            int read = stream.Read(header, 0, header.Length);
            if (read >= 24 && header[0] == 0x89 && header[1] == 'P' && header[2] == 'N' && header[3] == 'G')
                return new Point2D(BigEndian(header, 16), BigEndian(header, 20));
            if (read >= 20 && header[0] == 'D' && header[1] == 'D' && header[2] == 'S' && header[3] == ' ')
                return new Point2D(BitConverter.ToInt32(header, 16), BitConverter.ToInt32(header, 12));
            return new Point2D(1, 1);
        }

        static int BigEndian(byte[] b, int i) { return b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]; }
    }

    /// <summary>A locked pixel buffer: Pitch bytes per row.</summary>
    public class TextureLockInfo
    {
        int width, height, pixelSize;

        public TextureLockInfo() { }

        internal TextureLockInfo(int width, int height, int pixelSize)
        {
            this.width = width;
            this.height = height;
            this.pixelSize = pixelSize;
            Pitch = width * pixelSize;
            Pixels = Marshal.AllocHGlobal(Math.Max(1, Pitch * height));
        }

        public IntPtr Pixels { get; private set; }
        public int Pitch { get; private set; }

        public void FillPoint(int x, int y, uint argb)
        {
            if (pixelSize == 4 && 0 <= x && x < width && 0 <= y && y < height)
                Marshal.WriteInt32(Pixels, y * Pitch + x * 4, (int)argb);
        }

        public void FillRectangle(RectI rect, uint argb)
        {
            for (int y = rect.Y; y < rect.Y + rect.Height; y++)
                for (int x = rect.X; x < rect.X + rect.Width; x++)
                    FillPoint(x, y, argb);
        }

        public void FillRectangle(RectI rect, int argb) { FillRectangle(rect, (uint)argb); }
    }

    /// <summary>A font. Its size is the number in its file name (Font16.sff is 16), else 12; a
    /// character is half the size wide, or the whole size beyond U+00FF (full width).</summary>
    public class Font
    {
        internal Font(string path)
        {
            var digits = Regex.Match(Path.GetFileNameWithoutExtension(path ?? ""), "[0-9]+");
            FontSize = digits.Success ? int.Parse(digits.Value) : 12;
        }

        public int FontSize { get; private set; }

        public int GetTextLength(string text)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            return text.Split('\n').Max(line => line.Sum(c => c > '\u00ff' ? FontSize * 2 : FontSize) / 2);
        }
    }

    /// <summary>What a Scene3D can hold.</summary>
    public abstract class Object3D { }

    public class Model3D
    {
        public void SetEmissionColor(int material, Color color) { }
    }

    public class ModelObject3D : Object3D
    {
        public int MaterialCount { get { return 1; } }
        public void SetPosition(ref Vector3D position) { }
        public void SetRotation(ref Vector3D rotation) { }
        public void SetScale(ref Vector3D scale) { }
        public void SetVertexColor(int material, ref Color color) { }
        public void SetUVOffset(int material, ref Vector2D offset) { }
    }

    public class ShallowFogObject3D : Object3D
    {
        public Vector2D Scale { get; set; }
        public float Height { get; set; }
        public float Density { get; set; }
        public void AddArea(RectF area) { }
        public void ClearArea() { }
        public void SetTexture(Texture texture) { }
    }

    public class Effect { }

    /// <summary>A played effect. Nothing is played here, so none exists and none is counted.</summary>
    public class EffectHandle
    {
        public bool Exists() { return false; }
        public int GetInstanceCount() { return 0; }
        public void Stop() { }
        public void StopRoot() { }
        public void Pause() { }
        public void Resume() { }
        public void Show() { }
        public void Hide() { }
        public void SetSRT(float sx, float sy, float sz, float rx, float ry, float rz, float tx, float ty, float tz) { }
        public void SetBaseSRT(float sx, float sy, float sz, float rx, float ry, float rz, float tx, float ty, float tz) { }
    }

    public class SpriteRenderer3D
    {
        public bool DepthTest { get; set; }
        public bool DepthWrite { get; set; }
        public bool EnableMaterialSort { get; set; }
        public void DrawPolygon(ref Vector3D p0, ref Vector3D p1, ref Vector3D p2, ref Vector3D p3, ref Color color, ref RectF uv, Texture texture, bool a, bool b, AlphaBlend alpha) { }
    }

    public class LineRenderer3D
    {
        public void DrawLine(ref Vector3D from, ref Vector3D to, ref Color colorFrom, ref Color colorTo, AlphaBlend alpha) { }
    }

    public class Scene3DShaderFlags
    {
        public bool IsHDREnable { get; set; }
        public bool IsNormalMapEnable { get; set; }
        public bool IsSpecularEnable { get; set; }
        public bool IsGrareBloomEnable { get; set; }
        public bool IsSSAOEnable { get; set; }
        public bool FastestRendering { get; set; }
        public int TerrainMistQuality { get; set; }
        public int ShadowQuality { get; set; }
    }

    public class Scene3DSpriteRendererParamater
    {
        public Scene3DSpriteRendererParamater(SpriteRenderer3DStage stage, int order) { }
    }

    public class Polygon2DParamater { }
}
