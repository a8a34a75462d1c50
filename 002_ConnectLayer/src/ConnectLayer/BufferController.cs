using System;
using System.Linq;
using System.Collections.Generic;

namespace ConnectLayer {

	/// <summary>
	/// データ情報クラス
	/// </summary>
	internal class BufferController {

		public static int Counter;

		/// <summary> データをバッファに変換する </summary>
		/// <param name="data"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public static BufferObject CreateData(Data data, BufferType type = BufferType.Data) {
			if (data.Buffer == null) {
				throw new Exception();
			}
			if (data.Buffer.Length > BufferObject.BufferSize - 24) {
				throw new Exception("バッファサイズが大きすぎます。");
			}
			data.Frame = Counter;
			BufferObject buf = BufferObject.Create();
			Counter++;
			int pos = 0;
			//type
			BitConverter.GetBytes((int)type).CopyTo(buf.Buffer, pos);
			pos += 4;
			//data
			{
				var c = data.Serialize();
				c.CopyTo(buf.Buffer, pos);
				pos += c.Length;
			}
			buf.AvailableSize = pos;
			return buf;
		}

		public static BufferObject CreateDataArray(List<Data> data) {
			int size = 0;
			if (data == null) {
				throw new ArgumentNullException();
			}
			foreach (var d in data) {
				if (d.Buffer == null) {
					throw new Exception();
				}
				size += 4 + 20 + d.Buffer.Length;
				d.Frame = Counter;
			}
			if (size > BufferObject.BufferSize - 8) {
				throw new Exception("バッファサイズが大きすぎます。");
			}
			BufferObject buf = BufferObject.Create();
			Counter++;
			int pos = 0;
			//type
			BitConverter.GetBytes((int)BufferType.DataArray).CopyTo(buf.Buffer, pos);
			pos += 4;
			//count
			BitConverter.GetBytes(data.Count()).CopyTo(buf.Buffer, pos);
			pos += 4;
			//data
			foreach (var d in data) {
				var bytes = d.Serialize();
				BitConverter.GetBytes(bytes.Length).CopyTo(buf.Buffer, pos);
				pos += 4;
				bytes.CopyTo(buf.Buffer, pos);
				pos += bytes.Length;
			}
			buf.AvailableSize = pos;
			return buf;
		}


		public static BufferObject Serialize(RTTData data) {
			data.Frame = Counter;
			BufferObject buf = BufferObject.Create();
			Counter++;
			int pos = 0;
			// type
			if (data.IsReturn) {
				BitConverter.GetBytes((int)BufferType.ReturnRTT).CopyTo(buf.Buffer, pos);
				pos += 4;
			}
			else {
				BitConverter.GetBytes((int)BufferType.SendRTT).CopyTo(buf.Buffer, pos);
				pos += 4;
			}
			//data
			{
				var c = data.Serialize();
				c.CopyTo(buf.Buffer, pos);
				pos += c.Length;
			}
			buf.AvailableSize = pos;
			return buf;
		}


		public static BufferObject Serialize(DataCarrier data) {
			data.Frame = Counter;
			BufferObject buf = BufferObject.Create();
			Counter++;
			int pos = 0;
			//type
			{
				BitConverter.GetBytes((int)BufferType.SpecialOperation).CopyTo(buf.Buffer, pos);
				pos += 4;
			}
			//data
			{
				var c = data.Serialize();
				c.CopyTo(buf.Buffer, pos);
				pos += c.Length;
			}
			buf.AvailableSize = pos;
			return buf;

		}




		public static BufferType GetBufferType(BufferObject buffer) {
			var ret = BufferType.Unknown;
			if (buffer.AvailableSize < 4) {
				return ret;
			}
			int pos = 0;
			ret = (BufferType)BitConverter.ToInt32(buffer.Buffer, pos);
			return ret;
		}


		public static object ResumeData(BufferObject buffer) {
			var type = BufferType.Unknown;
			int pos = 0;
			int limit = Math.Min(buffer.AvailableSize, buffer.Buffer.Length);
			type = GetBufferType(buffer);
			pos += 4;
			if (type == BufferType.Data) {
				if (!IsValidRecord(buffer.Buffer, pos, limit)) {
					return null;
				}
				return DataCarrier.Resume(buffer.Buffer, pos);
			}
			else if (type == BufferType.DataArray) {
				if (limit - pos < 4) {
					return null;
				}
				var count = BitConverter.ToInt32(buffer.Buffer, pos);
				pos += 4;
				if (count < 0 || count > (limit - pos) / 24) {
					return null;
				}
				var data = new List<Data>(count);
				while (data.Count < count) {
					if (limit - pos < 4) {
						return null;
					}
					var size = BitConverter.ToInt32(buffer.Buffer, pos);
					pos += 4;
					if (size < 0 || size > limit - pos || !IsValidRecord(buffer.Buffer, pos, pos + size)) {
						return null;
					}
					data.Add(DataCarrier.Resume(buffer.Buffer, pos));
					pos += size;
				}
				return data;
			}
			else if (type == BufferType.ReturnRTT || type == BufferType.SendRTT) {
				if (limit - pos < 1 + 8 + 8) {
					return null;
				}
				return RTTData.Resume(buffer.Buffer, pos);
			}
			else if (type == BufferType.SpecialOperation) {
				if (!IsValidRecord(buffer.Buffer, pos, limit)) {
					return null;
				}
				return DataCarrier.Resume(buffer.Buffer, pos);
			}
			else {
				throw new Exception();
			}
		}

		private static bool IsValidRecord(byte[] buf, int pos, int limit) {
			if (pos < 0 || limit > buf.Length || limit - pos < 20) {
				return false;
			}
			int size = BitConverter.ToInt32(buf, pos + 16);
			return size >= 0 && size <= limit - pos - 20;
		}
	}

	/// <summary> バッファオブジェクト</summary>
	internal class BufferObject {
		/// <summary>
		/// 送受信するデータのバッファーサイズ
		/// </summary>
		public const int BufferSize = 1024 * 8;

		/// <summary> バッファ </summary>
		public byte[] Buffer { get; private set; }
		/// <summary> 格納しているサイズ </summary>
		public int AvailableSize;

		/// <summary> バッファの貯蔵庫がマネージしているかどうか</summary>
		bool is_in_manager = true;

		private class BufferObjectManager {
			static ThreadSafeQueue<BufferObject> buffers;
			static int generatedBufferCount;
			static BufferObjectManager() {
				buffers = new ThreadSafeQueue<BufferObject>();
				const int FirstBufferNum = 4;
				for (int i = 0; i < FirstBufferNum; ++i) {
					++generatedBufferCount;
					buffers.Enqueue(new BufferObject());
				}
			}

			public static bool DoesNotLeek() {
				return generatedBufferCount == buffers.Count;
			}

			public static BufferObject Pop() {
				var ret = buffers.TryDequeue();
				if (ret != null) {
					ret.Reset();
				}else {
					++generatedBufferCount;
					ret = new BufferObject();
				}
				ret.is_in_manager = false;
				return ret;
			}

			public static void Push(BufferObject buffer) {
				if (buffer == null) {
					throw new Exception();
				}
				if (buffer.is_in_manager) {
					throw new Exception();
				}
				buffer.is_in_manager = true;
				buffers.Enqueue(buffer);
			}


		}


		/// <summary>
		/// BufferObjectの生成このメソッドを利用しないと憑依します。
		/// </summary>
		/// <returns>生成されたBufferObject</returns>
		public static BufferObject Create() {
			return BufferObjectManager.Pop();
		}
		/// <summary>
		/// BufferObjectの生成このメソッドを利用しないと憑依します。
		/// バッファも含めてコピーします
		/// </summary>
		/// <returns>生成されたBufferObject</returns>
		public static BufferObject Create(BufferObject buffer) {
			if (buffer == null) {
				return null;
			}
			var ret = BufferObjectManager.Pop();
			buffer.Buffer.CopyTo(ret.Buffer, 0);
			ret.AvailableSize = buffer.AvailableSize;
			ret.UserData = buffer.UserData;
			return ret;
		}


		/// <summary>
		/// BufferObjectの破棄。
		/// </summary>
		public void Discard() {
			Reset();
			BufferObjectManager.Push(this);
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public void Reset() {
			AvailableSize = 0;
			UserData = null;
		}

		/// <summary>
		/// ユーザデータ
		/// </summary>
		public object UserData;

		private BufferObject() {
			Buffer = new byte[BufferSize];
		}

		internal static bool DoesNotLeek() {
			return BufferObjectManager.DoesNotLeek();
		}
	}

#if OLD_DATATYPE // an older copy of DataType: the build uses the current one in TransQueue.cs
	/// <summary>
	/// Dataに格納できる型
	/// </summary>
	public enum DataType {
		/// <summary> データなし</summary>
		None = 0,
		/// <summary> サーバに偏っている情報</summary>
		Save,
		/// <summary> ロードバランシングな情報</summary>
		Load,
		/// <summary> RTT測定用</summary>
		RTT,
	};
#endif
	/// <summary>
	/// 転送するデータのすべての基底となるクラスです。
	/// データを格納するBufferで基礎的なデータ型を定義しています。
	/// </summary>
	public class Data {
		/// <summary> データフレーム </summary>
		public int Frame { get; set; }
		/// <summary> 転送同期InternalターゲットのID </summary>
		public int FromID { get; set; }
		/// <summary> 転送先InternalターゲットのID </summary>
		public int ToID { get; set; }
		/// <summary> データ型 </summary>
		public DataType DType { get; set; }
		/// <summary> データ格納用バッファ </summary>
		public byte[] Buffer { get; set; }
		/// <summary> コンストラクタ</summary>
		public Data() {
			Frame = 0;
			FromID = -1;
			ToID = -1;
			DType = DataType.Load;
			Buffer = new byte[0];
		}

		/// <summary>
		/// シリアライズ
		/// </summary>
		/// <returns>シリアライズされたデータ</returns>
		public virtual byte[] Serialize() {
			byte[] dat;
			int pos = 0;
			dat = new byte[20 + Buffer.Length];
			BitConverter.GetBytes(Frame).CopyTo(dat, pos);
			pos += 4;
			BitConverter.GetBytes(FromID).CopyTo(dat, pos);
			pos += 4;
			BitConverter.GetBytes(ToID).CopyTo(dat, pos);
			pos += 4;
			BitConverter.GetBytes((int)DType).CopyTo(dat, pos);
			pos += 4;
			BitConverter.GetBytes(Buffer.Length).CopyTo(dat, pos);
			pos += 4;
			Array.Copy(Buffer, 0, dat, pos, Buffer.Length);
			pos += Buffer.Length;
			return dat;
		}
		/// <summary>
		/// デシリアライズ
		/// </summary>
		/// <param name="buf">シリアライズされたバイト列</param>
		/// <param name="pos">バイト列の位置</param>
		/// <returns>変換先のデータ</returns>
		public static Data Resume(byte[] buf, int pos = 0) {
			var ret = new Data();
			ret.Frame = BitConverter.ToInt32(buf, pos);
			pos += 4;
			ret.FromID = BitConverter.ToInt32(buf, pos);
			pos += 4;
			ret.ToID = BitConverter.ToInt32(buf, pos);
			pos += 4;
			ret.DType = (DataType)BitConverter.ToInt32(buf, pos);
			pos += 4;
			int size = BitConverter.ToInt32(buf, pos);
			pos += 4;
			if (size < 0 || size > buf.Length - pos) {
				throw new ArgumentOutOfRangeException("buf");
			}
			ret.Buffer = new byte[size];
			Array.Copy(buf, pos, ret.Buffer, 0, size);
			return ret;
		}
	};

	/// <summary>
	/// バッファを直接使える転送用クラス。
	/// IDなどを直接書き換える場合に使用します。
	/// 主にシステム用。
	/// </summary>
	public class DataCarrier : Data {

		/// <summary>
		/// デフォルトのコンストラクタ。
		/// </summary>
		public DataCarrier() :
			this(-1, DataType.None, new byte[0]) {
		}


		public DataCarrier(int fromID) :
			this(fromID, DataType.None, new byte[0]) {
		}
		/// <summary>
		/// データを直接格納
		/// </summary>
		/// <param name="fromID"></param>
		/// <param name="buf"></param>
		public DataCarrier(int fromID, byte[] buf) :
			this(fromID, DataType.Load, buf) {
		}
		public DataCarrier(int fromID, DataType type, byte[] buf) : 
			this(fromID, -1, type, buf) {
		}

		/// <summary>
		/// データを直接格納
		/// </summary>
		/// <param name="fromID"></param>
		/// <param name="toID"></param>
		/// <param name="type"></param>
		/// <param name="buf"></param>
		public DataCarrier(int fromID, int toID, DataType type, byte[] buf) {
			DType = type;
			FromID = fromID;
			ToID = toID;
			if (buf != null) {
				Buffer = new byte[buf.Length];
				buf.CopyTo(Buffer, 0);
			}
			else {
				Buffer = new byte[0];
			}
		}

		public override byte[] Serialize() {
			return base.Serialize();
		}

		public static new DataCarrier Resume(byte[] buf, int pos = 0) {
			var ret = new DataCarrier();
			ret.Frame = BitConverter.ToInt32(buf, pos);
			pos += 4;
			ret.FromID = BitConverter.ToInt32(buf, pos);
			pos += 4;
			ret.ToID = BitConverter.ToInt32(buf, pos);
			pos += 4;
			ret.DType = (DataType)BitConverter.ToInt32(buf, pos);
			pos += 4;
			int size = BitConverter.ToInt32(buf, pos);
			pos += 4;
			if (size < 0 || size > buf.Length - pos) {
				throw new ArgumentOutOfRangeException("buf");
			}
			ret.Buffer = new byte[size];
			if (size > 0) {
				Array.Copy(buf, pos, ret.Buffer, 0, size);
			}
			return ret;
		}
	}


	/// <summary>
	/// RTTを調べるための時間取得と返ってきたRTTを計算するようのデータ。
	/// </summary>
	public class RTTData : Data {
		/// <summary> 返信かどうか </summary>
		public bool IsReturn { get; set; }

		/// <summary> 送った時間 </summary>
		public Int64 PostTime { get; set; }

		/// <summary> リプライの時間 </summary>
		public Int64 ReactionTime { get; set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="isReturn">リプライかどうか</param>
		public RTTData(bool isReturn = false) {
			PostTime = DateTime.UtcNow.ToBinary();
			IsReturn = isReturn;
			DType = DataType.RTT;
		}

		/// <summary> 送信時刻を記録 </summary>
		public void StampPostTime() {
			IsReturn = false;
			PostTime = DateTime.UtcNow.ToBinary();
		}
		/// <summary> 返信時刻を記録 </summary>
		public void StampReactionTime() {
			IsReturn = true;
			ReactionTime = DateTime.UtcNow.ToBinary();
		}

		/// <summary>
		/// シリアライズ
		/// </summary>
		/// <returns>シリアライズされたデータ</returns>
		public override byte[] Serialize() {
			byte[] dat;
			int pos = 0;
			dat = new byte[1 + 8 + 8];
			BitConverter.GetBytes(IsReturn).CopyTo(dat, pos);
			pos += 1;
			BitConverter.GetBytes(PostTime).CopyTo(dat, pos);
			pos += 8;
			BitConverter.GetBytes(ReactionTime).CopyTo(dat, pos);
			pos += 8;
			return dat;
		}
		/// <summary>
		/// デシリアライズ
		/// </summary>
		/// <param name="buf">シリアライズされたバイト列</param>
		/// <param name="pos">バイト列の位置</param>
		/// <returns>変換先のデータ</returns>
		public static new RTTData Resume(byte[] buf, int pos) {
			var ret = new RTTData();
			ret.IsReturn = BitConverter.ToBoolean(buf, pos);
			pos += 1;
			ret.PostTime = BitConverter.ToInt64(buf, pos);
			pos += 8;
			ret.ReactionTime = BitConverter.ToInt64(buf, pos);
			pos += 8;
			return ret;
		}
	};
}//end of namespace
