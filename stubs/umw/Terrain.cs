// Stand-in for the umw engine, not the engine: the terrain as a grid of tiles (32 units square),
// each on a layer (-1..2) or a ramp up from its layer. Its own data format (Save/Load) is written
// here; the engine's own terrain data is not read. Textures, vision and brushes are ignored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace umw
{
    public class TerrainObject3D : Object3D
    {
        const float TipSize = 32;
        /// <summary>The height of one level; a layer is two levels, a ramp is the level between.</summary>
        const float LevelHeight = 16;
        static readonly byte[] Magic = { (byte)'U', (byte)'M', (byte)'W', (byte)'T' };

        int width, height;
        sbyte[] layers = new sbyte[0];
        bool[] ramps = new bool[0];
        TextureLockInfo specialMaterial;
        readonly List<KeyValuePair<int, string>> tipParts = new List<KeyValuePair<int, string>>();

        public void AddTipParts(int layer, string path) { tipParts.Add(new KeyValuePair<int, string>(layer, path)); }

        public bool Initialize(int width, int height)
        {
            if (width <= 0 || height <= 0) return false;
            this.width = width;
            this.height = height;
            layers = new sbyte[width * height];
            ramps = new bool[width * height];
            return true;
        }

        public void Generate(bool glue) { }
        public void BakeHeight() { }
        public void OptimizeToRendering() { }

        public void SetLayer(int x, int y, int layer, int material)
        {
            if (Inside(x, y)) layers[x + y * width] = (sbyte)layer;
        }

        public void SetRamp(int x, int y) { if (Inside(x, y)) ramps[x + y * width] = true; }
        public void RemoveRamp(int x, int y) { if (Inside(x, y)) ramps[x + y * width] = false; }

        /// <summary>Per tile, row by row: twice the layer, plus one on a ramp.</summary>
        public int[] GetLayerHeights()
        {
            var result = new int[width * height];
            for (int i = 0; i < result.Length; i++) result[i] = Level(i);
            return result;
        }

        /// <summary>The centres of the tiles that block: those below ground, and those beside a tile
        /// of another level where neither is a ramp.</summary>
        public Vector2D[] GetCollisionPositions()
        {
            var result = new List<Vector2D>();
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = x + y * width;
                    bool blocks = layers[i] < 0;
                    for (int dy = -1; dy <= 1 && !blocks && !ramps[i]; dy++)
                        for (int dx = -1; dx <= 1 && !blocks; dx++)
                            if (Inside(x + dx, y + dy))
                            {
                                int j = x + dx + (y + dy) * width;
                                blocks = !ramps[j] && layers[j] != layers[i];
                            }
                    if (blocks) result.Add(new Vector2D(x * TipSize + TipSize / 2, y * TipSize + TipSize / 2));
                }
            return result.ToArray();
        }

        /// <summary>The ground height at a point of the map plane; 0 off the map.</summary>
        public float GetHeightOnPoint(float x, float y)
        {
            int tx = (int)Math.Floor(x / TipSize), ty = (int)Math.Floor(y / TipSize);
            return Inside(tx, ty) ? Level(tx + ty * width) * LevelHeight : 0;
        }

        /// <summary>The first point from 'from' to 'to' at or under the ground, in the terrain's own
        /// axes (X and Z on the map plane, Y up). False when the segment meets no tile.</summary>
        public bool RayCast(ref Vector3D from, ref Vector3D to, out Vector3D result)
        {
            const int steps = 1024;
            Vector3D previous = from;
            for (int s = 0; s <= steps; s++)
            {
                Vector3D p = from + (to - from) * ((float)s / steps);
                if (Below(p))
                {
                    Vector3D low = previous, high = p;
                    for (int k = 0; k < 20; k++)
                    {
                        Vector3D mid = (low + high) / 2;
                        if (Below(mid)) high = mid; else low = mid;
                    }
                    result = high;
                    result.Y = GetHeightOnPoint(high.X, high.Z);
                    return true;
                }
                previous = p;
            }
            result = to;
            return false;
        }

        bool Below(Vector3D p)
        {
            int tx = (int)Math.Floor(p.X / TipSize), ty = (int)Math.Floor(p.Z / TipSize);
            return Inside(tx, ty) && p.Y <= GetHeightOnPoint(p.X, p.Z);
        }

        public byte[] Save()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Magic);
                writer.Write(width);
                writer.Write(height);
                for (int i = 0; i < layers.Length; i++) writer.Write(layers[i]);
                for (int i = 0; i < ramps.Length; i++) writer.Write(ramps[i]);
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>Reads what Save wrote; other data (the engine's own format) is refused.</summary>
        public void Load(byte[] data)
        {
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                var magic = reader.ReadBytes(4);
                if (magic.Length != 4 || magic[0] != Magic[0] || magic[1] != Magic[1] || magic[2] != Magic[2] || magic[3] != Magic[3])
                    throw new InvalidDataException("The terrain data is not in the umw stand-in's format.");
                Initialize(reader.ReadInt32(), reader.ReadInt32());
                for (int i = 0; i < layers.Length; i++) layers[i] = reader.ReadSByte();
                for (int i = 0; i < ramps.Length; i++) ramps[i] = reader.ReadBoolean();
            }
        }

        /// <summary>A byte per tile, Pitch bytes per row, for the special material's mask.</summary>
        public void LockSpecialMaterial(out TextureLockInfo info)
        {
            if (specialMaterial == null) specialMaterial = new TextureLockInfo(width, height, 1);
            info = specialMaterial;
        }

        public void UnlockSpecialMaterial() { }

        public void SetTextureToTop(int index, Texture color, Texture normal, Texture specular) { }
        public void SetTextureToSide(int index, Texture color, Texture normal, Texture specular) { }
        public void SetTextureToSpecial(Texture color, Texture normal, Texture specular) { }
        public void LockVision() { }
        public void SetVision(byte[] visions) { }
        public void UnlockVision() { }
        public void GenerateBrush(float size, float fallout, int value) { }
        public void AddBlendUsingBrush(int target, float x, float y) { }

        bool Inside(int x, int y) { return 0 <= x && x < width && 0 <= y && y < height; }
        int Level(int i) { return layers[i] * 2 + (ramps[i] ? 1 : 0); }
    }
}
