/*
 * Reads a method body's IL bytes and yields one opcode and its raw operand bytes per instruction,
 * looking each opcode up by value in a table built from every public static field of OpCodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace InvalidMethodChecker {
    internal static class MSILReader {
        private static readonly Dictionary<short, OpCode> opCodes = typeof(OpCodes)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (OpCode)f.GetValue(null))
            .ToDictionary(o => o.Value);

        /// <summary> メソッドのILを読み、命令ごとにオペコードとオペランドを返す</summary>
        /// <param name="methodBase">読むメソッド</param>
        /// <returns>オペコードとオペランド (switchは分岐先の数)</returns>
        public static IEnumerable<Tuple<OpCode, MetaData>> ReadAll(MethodBase methodBase) {
            var il = methodBase.GetMethodBody().GetILAsByteArray();
            var pos = 0;
            while (pos < il.Length) {
                short value = il[pos++];
                // A 0xFE byte is the prefix of a two-byte opcode, so it and the next byte form the
                // key; as a short, 0xFE01 matches OpCode.Value for ceq.
                if (value == 0xFE) {
                    value = (short)(0xFE00 | il[pos++]);
                }
                var opCode = opCodes[value];
                var operand = new byte[OperandSize(opCode.OperandType)];
                Array.Copy(il, pos, operand, 0, operand.Length);
                pos += operand.Length;
                if (opCode.OperandType == OperandType.InlineSwitch) {
                    // A switch operand is only the target count; the 4-byte targets after it are
                    // skipped, so a count of 3 advances pos by 12 more bytes.
                    pos += 4 * BitConverter.ToInt32(operand, 0);
                }
                yield return Tuple.Create(opCode, new MetaData(operand));
            }
        }

        private static int OperandSize(OperandType operandType) {
            switch (operandType) {
            case OperandType.InlineNone:
                return 0;
            case OperandType.ShortInlineBrTarget:
            case OperandType.ShortInlineI:
            case OperandType.ShortInlineVar:
                return 1;
            case OperandType.InlineVar:
                return 2;
            case OperandType.InlineI8:
            case OperandType.InlineR:
                return 8;
            default:
                // Four bytes covers tokens, InlineI, InlineBrTarget, ShortInlineR and the switch
                // count.
                return 4;
            }
        }
    }
}
