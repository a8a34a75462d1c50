/*
 * Wraps up to eight raw bytes and reads them as little-endian integers.
 */
using System;
using System.Linq;

namespace InvalidMethodChecker {
    internal sealed class MetaData {
        private byte[] metaData;
        public MetaData(byte[] metaData) {
            if (metaData == null) { throw new ArgumentNullException("metaData"); }
            // More than eight bytes is rejected, since no read uses more.
            if (8 < metaData.Length) { throw new ArgumentException("metaData"); }
            this.metaData = metaData;
        }

        public UInt64 ReadUInt64() {
            // Take stops at the array's end, so a shorter array yields its zero-extended value.
            return metaData.Take(8).Reverse()
                .Aggregate(0UL, (a, __) => a << 8 | __);
        }

        public Int32 ReadInt32() {
            // Reversing puts the last byte first for the shifts, so bytes 01 02 00 00 give 0x0201,
            // which is 513.
            return metaData.Take(4).Reverse()
                .Aggregate(0, (a, __) => a << 8 | __);
        }

        public UInt32 ReadUint32() {
            return metaData.Take(4).Reverse()
                .Aggregate(0u, (a, __) => a << 8 | __);
        }
    }
}
