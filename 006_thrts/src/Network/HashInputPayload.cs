/*
 * Exchanges per-frame hash values as a frame-to-hash table packed into appData. The constructor
 * sizes appData from the table it receives, Serialize writes a count followed by frame and hash
 * int pairs into that buffer before the base class wraps it, and DeserializeInputData rebuilds the
 * table after the envelope is parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace thrts.Network
{
    /// <summary>
    /// Command交換の必要がなくなるのでNetworkCommandとの互換性は無視した。
    /// </summary>
    internal class HashInputPayload : InputPayload
    {
        public Dictionary<int, int> Hashes = new Dictionary<int, int>(); // Frameとハッシュ値

        public HashInputPayload(Dictionary<int, int> hashes = null)
        {
            PayloadType = InputPayloadType.HashInput;
            if (hashes != null)
            {
                this.Hashes = hashes;
                // The buffer holds one int for the count plus two ints per entry, so two entries
                // need 4 + 16 = 20 bytes; with a null argument appData stays the base class's
                // empty array.
                this.appData = new byte[sizeof(int) + sizeof(int) * 2 * this.Hashes.Count()];
            }
        }

        public override byte[] Serialize()
        {
            var p = 0;

            BitConverter.GetBytes(this.Hashes.Count()).CopyTo(appData, p); p += sizeof(int);

            foreach (var item in this.Hashes)
            {
                BitConverter.GetBytes(item.Key).CopyTo(appData, p); p += sizeof(int);

                BitConverter.GetBytes(item.Value).CopyTo(appData, p); p += sizeof(int);
            }

            return base.Serialize();
        }

        public override void DeserializeInputData()
        {
            var p = 0;

            Hashes.Clear();
            if (appData.Length - p < sizeof(int))
                return;

            int count = BitConverter.ToInt32(appData, p);
            p += sizeof(int);

            int available = (appData.Length - p) / (sizeof(int) * 2);
            // A count larger than the bytes allow is cut down; for example, 12 bytes with a count
            // of 5 gives (12 - 4) / 8 = 1 pair.
            if (count > available)
                count = available;

            for (int i = 0; i < count; i++)
            {                
                int frame = BitConverter.ToInt32(appData, p);
                p += sizeof(int);

                int hash = BitConverter.ToInt32(appData, p);
                p += sizeof(int);

                Hashes[frame] = hash;
            }

        }
    }
}
