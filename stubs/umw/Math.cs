// Stand-in for the umw engine, not the engine: its value types and their math.
using System;

namespace umw
{
    public struct Vector2D : IEquatable<Vector2D>
    {
        public float X, Y;
        public Vector2D(float x, float y) { X = x; Y = y; }
        public static readonly Vector2D Zero = new Vector2D(0, 0);
        public static Vector2D operator +(Vector2D a, Vector2D b) { return new Vector2D(a.X + b.X, a.Y + b.Y); }
        public static Vector2D operator -(Vector2D a, Vector2D b) { return new Vector2D(a.X - b.X, a.Y - b.Y); }
        public static Vector2D operator *(Vector2D a, float s) { return new Vector2D(a.X * s, a.Y * s); }
        public static Vector2D operator /(Vector2D a, float s) { return new Vector2D(a.X / s, a.Y / s); }
        public static bool operator ==(Vector2D a, Vector2D b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2D a, Vector2D b) { return !(a == b); }
        public bool Equals(Vector2D o) { return this == o; }
        public override bool Equals(object o) { return o is Vector2D && this == (Vector2D)o; }
        public override int GetHashCode() { return X.GetHashCode() * 397 ^ Y.GetHashCode(); }
        public override string ToString() { return "(" + X + ", " + Y + ")"; }
    }

    public struct Vector3D : IEquatable<Vector3D>
    {
        public float X, Y, Z;
        public Vector3D(float x, float y, float z) { X = x; Y = y; Z = z; }
        public float Length { get { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); } }
        public void Normalize()
        {
            float l = Length;
            if (l > 0) { X /= l; Y /= l; Z /= l; }
        }
        public static float Distance(Vector3D a, Vector3D b) { return (a - b).Length; }
        /// <summary>(v, 1) times m, row-vector style; w is the fourth component, not divided out.</summary>
        public static void Transform(out Vector3D result, out float w, ref Vector3D v, ref Matrix44 m)
        {
            result = new Vector3D(
                v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
            w = v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + m.M44;
        }
        public static Vector3D operator +(Vector3D a, Vector3D b) { return new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3D operator -(Vector3D a, Vector3D b) { return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3D operator *(Vector3D a, float s) { return new Vector3D(a.X * s, a.Y * s, a.Z * s); }
        public static Vector3D operator /(Vector3D a, float s) { return new Vector3D(a.X / s, a.Y / s, a.Z / s); }
        public static bool operator ==(Vector3D a, Vector3D b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3D a, Vector3D b) { return !(a == b); }
        public bool Equals(Vector3D o) { return this == o; }
        public override bool Equals(object o) { return o is Vector3D && this == (Vector3D)o; }
        public override int GetHashCode() { return (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode(); }
        public override string ToString() { return "(" + X + ", " + Y + ", " + Z + ")"; }
    }

    public struct Point2D : IEquatable<Point2D>
    {
        public int X, Y;
        public Point2D(int x, int y) { X = x; Y = y; }
        public static bool operator ==(Point2D a, Point2D b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Point2D a, Point2D b) { return !(a == b); }
        public bool Equals(Point2D o) { return this == o; }
        public override bool Equals(object o) { return o is Point2D && this == (Point2D)o; }
        public override int GetHashCode() { return X * 397 ^ Y; }
        public override string ToString() { return "(" + X + ", " + Y + ")"; }
    }

    public struct Point3D
    {
        public int X, Y, Z;
        public Point3D(int x, int y, int z) { X = x; Y = y; Z = z; }
    }

    public struct Color
    {
        public float R, G, B, A;
        public Color(float r, float g, float b, float a) { R = r; G = g; B = b; A = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public static Color White { get { return new Color(1, 1, 1, 1); } }
        public static Color Black { get { return new Color(0, 0, 0, 1); } }
        public static Color Red { get { return new Color(1, 0, 0, 1); } }
        public static Color Green { get { return new Color(0, 1, 0, 1); } }
        public static Color Blue { get { return new Color(0, 0, 1, 1); } }
        public static Color Gray { get { return new Color(0.5f, 0.5f, 0.5f, 1); } }
        public static Color LightGray { get { return new Color(0.75f, 0.75f, 0.75f, 1); } }
    }

    public struct RectF
    {
        public float X, Y, Width, Height;
        public RectF(float x, float y, float width, float height) { X = x; Y = y; Width = width; Height = height; }
        /// <summary>Left and top edges inside, right and bottom edges outside.</summary>
        public bool Contains(float x, float y) { return X <= x && x < X + Width && Y <= y && y < Y + Height; }
    }

    public struct RectI
    {
        public int X, Y, Width, Height;
        public RectI(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
        /// <summary>Left and top edges inside, right and bottom edges outside.</summary>
        public bool Contains(int x, int y) { return X <= x && x < X + Width && Y <= y && y < Y + Height; }
    }

    /// <summary>A 4x4 matrix in row-vector style (a point is the row (x, y, z, 1) times the matrix).</summary>
    public struct Matrix44
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        /// <summary>Sets this to a right-handed view matrix looking from eye at target.</summary>
        public void LookAtRH(ref Vector3D eye, ref Vector3D at, ref Vector3D up)
        {
            Vector3D z = eye - at; z.Normalize();
            Vector3D x = Cross(up, z); x.Normalize();
            Vector3D y = Cross(z, x);
            M11 = x.X; M12 = y.X; M13 = z.X; M14 = 0;
            M21 = x.Y; M22 = y.Y; M23 = z.Y; M24 = 0;
            M31 = x.Z; M32 = y.Z; M33 = z.Z; M34 = 0;
            M41 = -Dot(x, eye); M42 = -Dot(y, eye); M43 = -Dot(z, eye); M44 = 1;
        }

        /// <summary>Sets this to a right-handed perspective projection (depth 0 at zn, 1 at zf).</summary>
        public void PerspectiveFovRH(float fovY, float aspect, float zn, float zf)
        {
            float yScale = 1f / (float)Math.Tan(fovY / 2), xScale = yScale / aspect;
            this = new Matrix44();
            M11 = xScale; M22 = yScale;
            M33 = zf / (zn - zf); M34 = -1;
            M43 = zn * zf / (zn - zf);
        }

        public static void Mul(ref Matrix44 result, ref Matrix44 a, ref Matrix44 b)
        {
            float[] x = a.ToArray(), y = b.ToArray(), r = new float[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
            result = FromArray(r);
        }

        /// <summary>Gauss-Jordan inverse; a singular matrix leaves result as the identity.</summary>
        public static void Inverse(ref Matrix44 result, ref Matrix44 m)
        {
            float[] a = m.ToArray(), r = new float[16];
            for (int i = 0; i < 4; i++) r[i * 5] = 1;
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int i = c + 1; i < 4; i++) if (Math.Abs(a[i * 4 + c]) > Math.Abs(a[p * 4 + c])) p = i;
                if (a[p * 4 + c] == 0) { result = FromArray(Identity()); return; }
                for (int j = 0; j < 4; j++)
                {
                    float t = a[c * 4 + j]; a[c * 4 + j] = a[p * 4 + j]; a[p * 4 + j] = t;
                    t = r[c * 4 + j]; r[c * 4 + j] = r[p * 4 + j]; r[p * 4 + j] = t;
                }
                float d = a[c * 4 + c];
                for (int j = 0; j < 4; j++) { a[c * 4 + j] /= d; r[c * 4 + j] /= d; }
                for (int i = 0; i < 4; i++)
                {
                    if (i == c) continue;
                    float f = a[i * 4 + c];
                    for (int j = 0; j < 4; j++) { a[i * 4 + j] -= f * a[c * 4 + j]; r[i * 4 + j] -= f * r[c * 4 + j]; }
                }
            }
            result = FromArray(r);
        }

        static float[] Identity() { var r = new float[16]; for (int i = 0; i < 4; i++) r[i * 5] = 1; return r; }
        static Vector3D Cross(Vector3D a, Vector3D b) { return new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X); }
        static float Dot(Vector3D a, Vector3D b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        float[] ToArray() { return new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 }; }
        static Matrix44 FromArray(float[] v)
        {
            return new Matrix44 { M11 = v[0], M12 = v[1], M13 = v[2], M14 = v[3], M21 = v[4], M22 = v[5], M23 = v[6], M24 = v[7],
                M31 = v[8], M32 = v[9], M33 = v[10], M34 = v[11], M41 = v[12], M42 = v[13], M43 = v[14], M44 = v[15] };
        }
    }
}
