/*
 * Wraps a native collision map and forwards every query to it. Callers build it with a side length
 * and layer count, call Update to refresh it, then ask whether a line, circle or rotated rectangle
 * hits anything matching an attribute. The GetHit methods run the same query natively, read the
 * hit count and a native array of pointers, and turn each pointer into a GCHandle whose Target is
 * the managed CollisionObject. Every call goes through SwigObject, which Dispose sets to null, so
 * no call may follow Dispose.
 */
using System;

namespace Collision
{
    public class CollisionMap
    {
        internal swig.CollisionMap SwigObject { get; private set; }

        public float Length { get; private set; }

        public CollisionMap(float sideLength, byte layerCount)
        {
            this.Length = sideLength;
            SwigObject = new swig.CollisionMap(sideLength, layerCount);
        }

        /// <summary>
        /// The finalizer releases the native object when a caller never disposes it. Dispose
        /// suppresses the finalizer so the release does not run twice.
        /// </summary>
        ~CollisionMap()
        {
            Dispose();
        }

        public void Dispose()
        {
            lock (this)
            {
                SwigObject.Dispose();
                SwigObject = null;
                GC.SuppressFinalize(this);
            }
        }

        public void Update()
        {
            SwigObject.Update();
        }

        public bool IsHitLine(float sx, float sy, float ex, float ey, ref CollisionObjectAttribute attribute)
        {
            return SwigObject.IsHitLine(sx, sy, ex, ey, ref attribute);
        }

        public bool IsHitCircle(float x, float y, float radius, ref CollisionObjectAttribute attribute)
        {
            return SwigObject.IsHitCircle(x, y, radius, ref attribute);
        }

        public bool IsHitRectangle(float x, float y, float width, float height, float angle, ref CollisionObjectAttribute attribute)
        {
            return SwigObject.IsHitRectangle(x, y, width, height, angle, ref attribute);
        }

        public unsafe void GetHitLine(float sx, float sy, float ex, float ey, ref CollisionObjectAttribute attribute, CollisionObject[] collisionArray, out int count)
        {
            if (collisionArray == null) throw new ArgumentNullException();

            // This query fills the native hit list that the next two calls read, so nothing may
            // run between them.
            SwigObject.GetHitLine(sx, sy, ex, ey, ref attribute);
            count = SwigObject.GetHitCollisionObjectCount();
            // Count is clipped to the array length. With 10 hits and a 4-slot array, only the
            // first 4 are copied, count returns 4, and the rest are dropped.
            count = Math.Min(count, collisionArray.Length);
            if (count > 0)
            {
                // Each entry is a GCHandle pointer stored as the object's user data. It is turned
                // back into its Target and cast to CollisionObject.
                IntPtr* pointer = (IntPtr*)(IntPtr)SwigObject.GetHitCollisionObjectUserDataArrayPointer();
                for (int i = 0; i < count; i++)
                {
                    collisionArray[i] = (CollisionObject)System.Runtime.InteropServices.GCHandle.FromIntPtr(*(pointer + i)).Target;
                }
            }
        }

        public unsafe void GetHitCircle(float x, float y, float radius, ref CollisionObjectAttribute attribute, CollisionObject[] collisionArray, out int count)
        {
            if (collisionArray == null) throw new ArgumentNullException();

            SwigObject.GetHitCircle(x, y, radius, ref attribute);
            count = SwigObject.GetHitCollisionObjectCount();
            // This clips the count the same way as GetHitLine: the count never exceeds
            // collisionArray.Length.
            count = Math.Min(count, collisionArray.Length);
            if (count > 0)
            {
                IntPtr* pointer = (IntPtr*)(IntPtr)SwigObject.GetHitCollisionObjectUserDataArrayPointer();
                for (int i = 0; i < count; i++)
                {
                    collisionArray[i] = (CollisionObject)System.Runtime.InteropServices.GCHandle.FromIntPtr(*(pointer + i)).Target;
                }
            }
        }

        public unsafe void GetHitRectangle(float x, float y, float width, float height, float angle, ref CollisionObjectAttribute attribute, CollisionObject[] collisionArray, out int count)
        {
            if (collisionArray == null) throw new ArgumentNullException();

            SwigObject.GetHitRectangle(x, y, width, height, angle, ref attribute);
            count = SwigObject.GetHitCollisionObjectCount();
            // With zero hits, count stays 0 and the array is left untouched.
            count = Math.Min(count, collisionArray.Length);
            if (count > 0)
            {
                IntPtr* pointer = (IntPtr*)(IntPtr)SwigObject.GetHitCollisionObjectUserDataArrayPointer();
                for (int i = 0; i < count; i++)
                {
                    collisionArray[i] = (CollisionObject)System.Runtime.InteropServices.GCHandle.FromIntPtr(*(pointer + i)).Target;
                }
            }
        }
    }
}
