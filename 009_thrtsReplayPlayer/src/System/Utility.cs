/*
 * Reads and writes a flat binary format in which values sit end to end with no tags.
 * BufferImporter moves a cursor forward by the width of each value it reads, so values must be
 * read back in the same order and types that a BufferExporter wrote them. Ints and floats take
 * four bytes and bools take one, in the byte order BitConverter uses; strings and byte arrays are
 * a four-byte length followed by that many bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace System
{
    class BufferImporter
    {
        int offset;
        byte[] buffer;

        public BufferImporter( byte[] buffer, int offset = 0 )
        {
            this.buffer = buffer;
            this.offset = offset;
        }

        public int ImportAsInt()
        {
            int ret = BitConverter.ToInt32( buffer, offset );
            offset+=4;

            return ret;
        }

        public float ImportAsFloat()
        {
            float ret = BitConverter.ToSingle( buffer, offset );
            offset+=4;

            return ret;
        }


        /// <summary>
        /// BitConverter.ToBoolean reads a single byte, so the cursor moves by one; any nonzero byte
        /// reads as true.
        /// </summary>
        public bool ImportAsBool()
        {
            bool ret = BitConverter.ToBoolean( buffer, offset );
            offset+=1;

            return ret;
        }

        public string ImportAsString()
        {
            int advance = 0;
            string ret = ImportString( buffer, offset, out advance );
            offset += advance;
            return ret;
        }

        /// <summary>
        /// Reads a four-byte length, then that many raw bytes. A negative length, or one larger
        /// than what remains after the prefix, throws ArgumentOutOfRangeException before anything
        /// is allocated.
        /// </summary>
        public byte[] ImportAsBuffer()
        {
            int size = 0;
            try
            {
                size = BitConverter.ToInt32( buffer, offset );
                offset += 4;

                if ( size < 0 || size > buffer.Length - offset )
                {
                    throw new ArgumentOutOfRangeException( "size", "Data size is " + size.ToString() );
                }

                byte[] ret = new byte[size];
                Array.Copy( buffer, offset, ret, 0, size );
                offset += size;

                return ret;
            }
            catch ( OutOfMemoryException ex )
            {
                throw new Exception( "Data size is " + size.ToString(), ex );
            }
        }

        /// <summary>
        /// True once the cursor is at or past the array length, including a starting offset beyond
        /// the end.
        /// </summary>
        public bool IsEnd()
        {
            return buffer.Length <= offset;
        }

        /// <summary>
        /// The prefix counts bytes of UTF-16 little-endian text, not characters: "ab" is stored as
        /// 4 and then four bytes, and length comes back as 8. Any failure is rethrown with the
        /// length, the start index and a hex dump of the whole buffer.
        /// </summary>
        string ImportString( byte[] buffer, int startIndex, out int length )
        {
            int len = 0;
            try
            {
                len = BitConverter.ToInt32( buffer, startIndex );

                string result = Encoding.Unicode.GetString( buffer, startIndex + 4, len );

                length = sizeof( int ) + len;

                return result;
            }
            catch ( Exception ex )
            {
                string dump = string.Empty;
                foreach ( byte b in buffer )
                {
                    dump += b.ToString( "X2" ) + ",";
                }

                throw new Exception( string.Format("ImportStringError len={0}, startIndex={1} buf={2}", len, startIndex, dump), ex );
            }
        }
    }


    class BufferExporter
    {
        List< byte[] > data = new List< byte[] >();

        public BufferExporter()
        {
        }

        public void Export( int value )
        {
            data.Add( BitConverter.GetBytes( value ) );
        }

        public void Export( float value )
        {
            data.Add( BitConverter.GetBytes( value ) );
        }

        public void Export( bool value )
        {
            data.Add( BitConverter.GetBytes( value ) );
        }

        public void Export( string value )
        {
            data.Add( ExportString( value ) );
        }

        /// <summary>
        /// Writes the length prefix that ImportAsBuffer expects, then a copy, so later changes to
        /// the caller's array do not reach the output.
        /// </summary>
        public void Export( byte[] value )
        {
            byte[] tmp = new byte[value.Length];
            data.Add( BitConverter.GetBytes( value.Length ) );
            value.CopyTo( tmp, 0 );
            data.Add( tmp );
        }

        /// <summary>
        /// Sums the chunk lengths, allocates one array and copies the chunks into it in order. If
        /// allocation runs out of memory, it forces a full collection, waits for finalizers,
        /// collects again and retries once; a second failure throws with the byte count in the
        /// message.
        /// </summary>
        public byte[] GetBuffer()
        {
            int len = 0;

            foreach ( byte[] b in data )
            {
                len += b.Length;
            }

            byte[] buffer = null;
            try
            {
                buffer = new byte[len];
            }
            catch ( OutOfMemoryException )
            {
                GC.AddMemoryPressure( len );
                GC.Collect( GC.MaxGeneration, GCCollectionMode.Forced );
                GC.WaitForPendingFinalizers();
                GC.Collect( GC.MaxGeneration, GCCollectionMode.Forced );
                GC.RemoveMemoryPressure( len );
                try
                {
                    buffer = new byte[len];
                }
                catch ( OutOfMemoryException ex )
                {
                    throw new Exception( len.ToString() + "byteのメモリを確保できませんでした。", ex );
                }
            }
            int index = 0;
            foreach ( byte[] b in data )
            {
                b.CopyTo( buffer, index );
                index += b.Length;
            }
            return buffer;
        }

        /// <summary>
        /// Concatenates lazily, so no single large array is allocated, and exports made before
        /// enumeration are included.
        /// </summary>
        public IEnumerable< byte > GetBufferAsEnumerable()
        {
            return data.SelectMany( b => b );
        }

        /// <summary>
        /// Uses the same layout ImportString reads: a four-byte count of the UTF-16 bytes, then the
        /// bytes.
        /// </summary>
        byte[] ExportString( string s )
        {
            List< byte[] > ret = new List<byte[]>();

            byte[] src = System.Text.Encoding.Unicode.GetBytes( s );

            ret.Add(BitConverter.GetBytes( src.Count() ) );
            ret.Add( src );

            return ret.SelectMany( b => b ).ToArray();
        }
    }
}
