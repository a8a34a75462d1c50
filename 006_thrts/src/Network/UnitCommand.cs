/*
 * Network commands addressed to a set of units: an abstract base holding the unit IDs and the
 * append flag, and a stop command. The stop command serializes those values, reads them back, and
 * applies Stop to each unit it finds. Serialize writes the type byte first, while Deserialize
 * begins at the append flag and does not read the type byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using thrts.Extention;
using thrts.Game;

namespace thrts.Network
{
    /// <summary>ユニットへのコマンドの基底クラス</summary>
    abstract class UnitCommandBase : NetworkCommandBase
    {
        /// <summary>ユニットのＩＤ</summary>
        public IEnumerable<int> UnitID { get; protected set; }
        /// <summary>追加モードならtrue</summary>
        public bool IsAppend { get; protected set; }

        /// <summary>デフォルトコンストラクタ</summary>
        public UnitCommandBase()
        { }

        /// <summary>メモリストリームから初期化</summary>
        public UnitCommandBase(System.IO.MemoryStream memoryStream)
            : base(memoryStream)
        { }
    }

    /// <summary>Unitを停止させるコマンド</summary>
    class UnitStopCommand : UnitCommandBase
    {
        /// <summary>コマンドタイプ</summary>
        public override CommandType CommandType { get { return CommandType.Unit_Stop; } }

        /// <summary>コンストラクタ</summary>
        public UnitStopCommand(IEnumerable<int> unitID, bool isAppend)
        {
            this.SetCommand_Unit_Stop(unitID, isAppend);
        }

        /// <summary>メモリストリームから初期化</summary>
        public UnitStopCommand(System.IO.MemoryStream memoryStream)
            : base(memoryStream)
        {
        }

        /// <summary>Unit_Stopコマンドを作る</summary>
        void SetCommand_Unit_Stop(IEnumerable<int> unitID, bool isAppend)
        {
            this.IsAppend = isAppend;
            // Stores the sequence as given, so Serialize and Execution enumerate it again each
            // time they run.
            this.UnitID = unitID;
        }

        /// <summary>シリアライズ</summary>
        public override byte[] Serialize()
        {
            // Layout is 1 byte of type, 1 byte of append flag, a 4-byte count, then 4 bytes per
            // ID; two units give 1 + 1 + 4 + 8 = 14 bytes.
            var buff = new List<byte>();

            // 1byte : コマンドタイプ
            buff.Add((byte)CommandType);
            // isAppend
            buff.AddRange(BitConverter.GetBytes(IsAppend));
            // ユニットIDの数
            buff.AddRange(BitConverter.GetBytes(UnitID.Count()));
            // ユニットID
            buff.AddRange(UnitID.SelectMany(_ => BitConverter.GetBytes(_)));

            return buff.ToArray();
        }


        /// <summary>メモリストリームから初期化</summary>
        protected override void Deserialize(System.IO.MemoryStream memoryStream)
        {
            // isAppend
            bool isAppend = memoryStream.ReadBoolean();
            // ユニットのID
            IEnumerable<int> unitID = memoryStream.ReadIDs();

            // コマンド内容の設定
            this.SetCommand_Unit_Stop(unitID, isAppend);
        }

        /// <summary>コマンドの実行</summary>
        /// <param name="world">世界</param>
        public override void Execution(World world)
        {
            // IDs that resolve to null, or to units that no longer exist, are skipped; every
            // remaining unit gets the same append flag.
            foreach (var unit in UnitID.Select(world.UnitManager_.TryGetUnitWithUniqueID).ExceptNull().Where(u => u.Exists()))
            {
                unit.Stop(IsAppend);
            }
        }
    }
}
