/*
 * Extension methods that turn an int or any struct into a byte array, copying a struct's
 * marshalled layout into a managed array.
 */
using System;
using System.Text;
using umw;
using System.Runtime;
using System.Runtime.InteropServices;

namespace thrts.Extention
{
    public static class BitConverterExtensions
    {
        public static byte[] GetBytes(this int value)
        {
            var hBytes = BitConverter.GetBytes(value);
            return hBytes;
        }

         public static byte[] GetBytes<T>(this T obj) where T : struct
         {
             var size = Marshal.SizeOf(obj);
             var bytes = new byte[size];
             // Pinning keeps the array in place while StructureToPtr writes through its address.
             var gch = GCHandle.Alloc(bytes, GCHandleType.Pinned);
             Marshal.StructureToPtr(obj, gch.AddrOfPinnedObject(), false);
             gch.Free();
             return bytes;
         }
    }
}
