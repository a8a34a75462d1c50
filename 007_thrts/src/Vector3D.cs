/*
 * A float 3D vector for scripts, with Z as height. Length is the Euclidean norm, Distance is the
 * length of the difference of two points, and the operators act on each component, taking a scalar
 * only on the right.
 */
using System;

namespace thrts
{
    /// <summary>スクリプト用の3次元ベクトル構造体</summary>
    public struct Vector3D
    {
        /// <summary >X成分</summary>
        public float X;
        /// <summary >Y成分</summary>
        public float Y;
        /// <summary >Z成分（高さ）</summary>
        public float Z;
        /// <summary >Vector3Dのコンストラクタ</summary>
        public Vector3D(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }
        /// <summary >平面上の位置と高さからのコンストラクタ</summary>
        public Vector3D(Vector2D position, float z)
            : this(position.X, position.Y, z)
        {
        }
        /// <summary >ベクトルの長さ</summary>
        public float Length
        {
            // For example (3, 4, 0) gives 5; the squares are summed in float before the square
            // root is taken in double.
            get { return (float)Math.Sqrt(this.X * this.X + this.Y * this.Y + this.Z * this.Z); }
        }
        /// <summary >長さを1にする</summary>
        public void Normalize()
        {
            // A zero vector has length 0, so each component becomes 0/0, which is NaN for float.
            float length = this.Length;
            this.X /= length;
            this.Y /= length;
            this.Z /= length;
        }
        /// <summary >二点間の距離</summary>
        public static float Distance(Vector3D v1, Vector3D v2)
        {
            return (v1 - v2).Length;
        }
        public static Vector3D operator +(Vector3D v1, Vector3D v2)
        {
            return new Vector3D(v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z);
        }
        public static Vector3D operator -(Vector3D v1, Vector3D v2)
        {
            return new Vector3D(v1.X - v2.X, v1.Y - v2.Y, v1.Z - v2.Z);
        }
        public static Vector3D operator *(Vector3D v, float scale)
        {
            return new Vector3D(v.X * scale, v.Y * scale, v.Z * scale);
        }
        public static Vector3D operator /(Vector3D v, float scale)
        {
            // Dividing by 0 gives infinity or NaN in each component, as float division does.
            return new Vector3D(v.X / scale, v.Y / scale, v.Z / scale);
        }
    }
}
