/*
 * Keeps one static dump writer and records game input parameters into it as a readable hex log.
 * InitInputDumpFile must run first: it builds the file name, closes any previous writer and opens
 * a new one. DumpInputParam and WriteLog then append to that writer, and Close flushes it.
 */
using System;
using System.Linq;
using thrts.Network;

namespace thrts.Debug
{
    class DumpInput
    {
        static readonly DumpInput instance = new DumpInput();

        static DebugDumpStreamWriter ds;
        static string inputDumpFileName = string.Empty;

        DumpInput()
        { }

        public static DumpInput Instance { get { return instance; } }

        public static string FileName
        {
            get
            {
                return inputDumpFileName;
            }
            set { }
        }

        public static void InitInputDumpFile(int uID, int pID, int mID)
        {
            string idStr = string.Empty;
            // Both ids are written as four hex digits. For example, mID 10 and uID 255 give
            // "_000A_00FF", so the file becomes InputDump_000A_00FF.log.
            idStr += "_" + mID.ToString("X4") + "_" + uID.ToString("X4");

            inputDumpFileName = "InputDump"  + idStr + ".log";

            if (ds != null)
            {
                ds.Close();
                ds = null;
            }

            ds = new DebugDumpStreamWriter(inputDumpFileName);
        }

        public static void DumpInputParam(InputParameter param)
        {
            // Does nothing until InitInputDumpFile has opened a writer.
            if (ds == null) return;
            // Any exception raised while dumping is caught and discarded below, so it does not
            // reach the caller.
            try
            {
                ds.WriteLine("gameFrame:\t" + InputPayload.DefaultFrameNum);
                ds.WriteLine("inputs:");
                {
                    // Players are listed in ascending PlayerID order, whatever order the inputs
                    // are stored in.
                    foreach (var p in param.Inputs.OrderBy(p => p.PlayerID)) // ID順でソートされたリストになる
                    {
                        ds.WriteLine("\tPlayer:\t" + p.PlayerID.ToString("D2") + " [ " + p.UserID.ToString("x4") + " ]");
                        ds.WriteLine("\tFrameNum:\t " + p.FrameNum.ToString("D2"));
                        int i = 0;
                        // Each serialized byte is written as two hex digits. A space follows every
                        // fourth byte (indices 3, 7, 11...), and a line break follows every 64th
                        // byte.
                        foreach (byte b in p.Serialize())
                        {
                            ds.Write(b.ToString("X2"));
                            if (i % 4 == 3) ds.Write(" ");
                            if (i % 64 == 63) ds.WriteLine(); // 改行
                            ++i;
                        }
                        ds.WriteLine(); // 改行
                    }
                }
            }
            catch (Exception)
            { }
        }

        public static void WriteLog(string str)
        {
            // Prefixes each line with the time of day in hours, minutes, seconds and milliseconds.
            ds.WriteLine("[ " + DateTime.Now.ToString("HH:mm:ss:fff") + " ] " + str);
        }

        public static void Close()
        {
            if (ds != null)
                ds.Close();
        }
    }
}
