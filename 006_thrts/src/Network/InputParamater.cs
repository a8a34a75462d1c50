/*
 * Collects the input payloads for one frame and keeps them in a fixed sorted order. It serializes
 * them as a 4-byte count followed by length-prefixed payloads, using BitConverter's byte order.
 * Every append path (raw data, a serialized payload, another InputParamater, a serialized buffer)
 * ends in appendInput. appendInput locks Inputs, may advance FrameNum, and re-sorts the list.
 * Deserialize reads back the same layout that Serialize writes.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace thrts.Network
{
	class InputParamater
	{
		public int FrameNum { get; private set; }


		public List<InputPayload> Inputs{ get; private set; }
		/// <summary>
		/// Scratch buffer reused by Serialize. It is cleared under the lock on each call, and
		/// callers receive a copy made by ToArray.
		/// </summary>
		List<byte> buf = new List<byte>();


		public InputParamater(int flame)
		{
			this.FrameNum = flame;
			this.Inputs = new List<InputPayload>();
		}
		public InputParamater():this(-1)
		{}
		
		/// <summary>
		/// The bytes are copied, so later changes to the caller's array do not reach the payload.
		/// </summary>
		public bool appendInputByData(byte[] data)
		{
			if(data==null) return false;
			
			var payload = new InputPayload();
			
			payload.InputData = new byte[data.Length];
			Array.Copy(data,payload.InputData,data.Length);
			
			return appendInput(payload);
		}
		public bool appendInputBySerializedPayload( byte[] serializedData, int pos=0)
		{
			if( serializedData==null) return false;
			
			return appendInput(InputPayload.Deserialize(serializedData,pos));
		}
		
		
		public bool appendInput(InputPayload payload)
		{

		if( payload == null ) return false;

		lock (this.Inputs)
		{
			// FrameNum moves only forward, and only for payloads carrying the default user ID.
			if (payload.UserID == InputPayload.DefaultUserID && this.FrameNum < payload.FrameNum)
			{
				this.FrameNum = payload.FrameNum;
			}

			Inputs.Add(payload);

			// The comparison gives a total order: frame, player, payload type, data length, data
			// bytes, then user, game and time. Payloads therefore end up in the same order
			// whatever order they arrive in.
			Inputs.Sort((a, b) =>
			{
                if (a.FrameNum != b.FrameNum) return a.FrameNum - b.FrameNum;
                if (a.PlayerID != b.PlayerID) return a.PlayerID - b.PlayerID;
                if (a.PayloadType != b.PayloadType) return (int)a.PayloadType - (int)b.PayloadType;
                if (a.InputData.Length != b.InputData.Length) return a.InputData.Length - b.InputData.Length;

                for (var i = 0; i < a.InputData.Length; ++i)
                {
                    if (a.InputData[i] != b.InputData[i]) return a.InputData[i] - b.InputData[i];
                }

                if (a.FrameNum != b.FrameNum) return a.FrameNum - b.FrameNum;
                if (a.UserID != b.UserID) return a.UserID - b.UserID;
                if (a.GameID != b.GameID) return a.GameID - b.GameID;
                if (a.TimeBin != b.TimeBin)
                {
                    if (a.TimeBin > b.TimeBin) return 1;
                    else if (a.TimeBin < b.TimeBin) return -1;
                }

                return 0;
			});
		}
		return true;

		}
		
		/// <summary>
		/// Returns -1 for null; otherwise returns how many non-null payloads were appended.
		/// appendInput takes the same lock again, which Monitor allows.
		/// </summary>
		public int appendInputsByParam( InputParamater param)
		{
			if( param == null) return -1;
			
			int res = 0;
			lock( this.Inputs)
			{
				foreach( var v in param.Inputs.Where( (a) => { return a != null;}))
				{
					if( this.appendInput(v)) ++res;
				}
			}
			return res;
		}
		/// <summary>
		/// Returns -1 when the buffer is null or under 4 bytes. Reading stops at the first length
		/// prefix or payload that runs past the end, and entries with length 0 or less are skipped.
		/// Example: count 2, a 10-byte payload, then a length of 6 with only 4 bytes left gives 1.
		/// </summary>
		public int appendInputsBySerializedParam( byte[] buf)
		{
			if( buf == null || buf.Length < 4) return -1;
			
			int res = 0;
			
			int pos = 0;
			
			int count = BitConverter.ToInt32( buf, pos);
			pos += 4;
			
			for(int i=0; i<count; ++i)
			{
				if( buf.Length < pos+4) break;
				
				int length = BitConverter.ToInt32( buf, pos);
				pos += 4;
				
				if( buf.Length - pos < length) break;
				
				if( length > 0)
				{
					if( this.appendInputBySerializedPayload( buf, pos)) ++res;
					pos+=length;
				}
				
			}
			
			return res;
		}
		/// <summary>
		/// Matching uses InputPayload's equality, and only the first match is removed.
		/// </summary>
		public bool removeInput(InputPayload payload)
		{
			lock( this.Inputs)
			{
				if(!this.Inputs.Contains(payload))return false;
				this.Inputs.Remove(payload);
			}
			return true;
		}
		
		/// <summary>
		/// Drops all payloads and sets the frame number to the given value, which defaults to -1.
		/// </summary>
		public void Clear( int frame=-1)
		{
			lock( this.Inputs)
			{
				this.FrameNum = frame;
				this.Inputs.Clear();
			}
		}
		
		/// <summary>
		/// Layout: a 4-byte payload count, then for each payload a 4-byte length followed by its
		/// bytes.
		/// </summary>
		public byte[] Serialize()
		{
			lock( this.Inputs)
			{
				buf.Clear();
				
				buf.AddRange( BitConverter.GetBytes(this.Inputs.Count()));
				
				foreach( var v in this.Inputs)
				{
					var bytes = v.Serialize();
					buf.AddRange( BitConverter.GetBytes(bytes.Length));
					buf.AddRange(bytes);
				}
				
				return buf.ToArray();
			}
		}
		/// <summary>
		/// Uses the same framing rules as appendInputsBySerializedParam but ignores failed appends.
		/// A buffer under 4 bytes gives an empty result with FrameNum -1.
		/// </summary>
		public static InputParamater Deserialize( byte[] buf)
		{
			var res = new InputParamater();
			
			if( buf.Length < 4) return res;
			
			int pos = 0;
			
			int count = BitConverter.ToInt32( buf, pos);
			pos += 4;
			
			for(int i=0; i<count; ++i)
			{
				if( buf.Length < pos+4) break;
				
				int length = BitConverter.ToInt32( buf, pos);
				pos += 4;
				
				if( buf.Length - pos < length) break;
				
				if( length > 0)
				{
					res.appendInputBySerializedPayload( buf, pos);
					pos+=length;
				}
				
			}
			
			return res;
		}
	}

	
}
