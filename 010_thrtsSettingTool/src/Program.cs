/*
 * Picks the starting form by whether serial.xml exists in the working directory, ConfigForm if it
 * does and Serial if not, and runs either under one shared ApplicationContext. Unhandled
 * exceptions on the UI thread go to Application_ThreadException. That handler buffers the
 * exception text in ErrorLog, appends it to a timestamped text file, shows two message boxes and
 * ends the message loop.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;

namespace thrtsSettingTool
{
    static class Program
    {
        /// <summary>
        /// Assigned once at the start of Main, before either form is created, and passed to
        /// Application.Run.
        /// </summary>
        public static ApplicationContext Context { get; private set; }
        [STAThread]
        static void Main()
        {
            Context = new ApplicationContext();
            // The path is relative, so it resolves against the process's current working
            // directory.
            if (File.Exists("serial.xml"))
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Context.MainForm = new ConfigForm();
                // The handler is attached before Application.Run so that exceptions raised during
                // the message loop reach it.
                Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
                Application.Run(Context);
            }
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Context.MainForm = new Serial();
                Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
                Application.Run(Context);
            }
        }

		static void Application_ThreadException(object sender,System.Threading.ThreadExceptionEventArgs e)
		{
			string filen = string.Empty;
			DateTime dt = DateTime.Now;
			// Every part is zero-padded, so hour 9, minute 5 and second 7 end the name with
			// _09_05_07.txt. Two errors in the same second share a file, and append mode keeps
			// both.
			filen = "error_config_" + dt.Year.ToString("0000") + "_" + dt.Month.ToString("00") + "_" + dt.Day.ToString("00") + "_" + dt.Hour.ToString("00") + "_" + dt.Minute.ToString("00") + "_" + dt.Second.ToString("00") + ".txt";
			try
			{
				ErrorLog.WriteLine(e.Exception.ToString());
				ErrorLog.WriteLine();
				ErrorLog.Save(filen, true);
				MessageBox.Show("エラーが発生しました。ログを書き込み中です。");
				MessageBox.Show(filen + " にログを書き込みました。Dorsarexの掲示板かメールに送信お願いします。");
			}
			catch
			{
				// This path runs when Save throws. The buffered lines stay in ErrorLog, because
				// Save clears them only after the writer closes.
				MessageBox.Show("エラーが発生しました。ログを書き込み中です。");
				MessageBox.Show(filen + " に書き込むことができません。");
			}
			// Ends the message loop on this thread after either branch.
			Application.ExitThread();
		}

		public class ErrorLog
		{
			private static List<string> log = new List<string>();

			public static void WriteLine(string s)
			{
				log.Add(s);
			}

			public static void WriteLine()
			{
				log.Add("");
			}

			public static string[] GetLog()
			{
				return log.ToArray();
			}

			public static void Clear()
			{
				log.Clear();
			}

			/// <summary>
			/// Writes each buffered line in order, then clears the buffer. Passing true for append
			/// keeps earlier content in an existing file.
			/// </summary>
			public static void Save(string path, bool append)
			{
				StreamWriter sw = new StreamWriter(path, append);
				foreach (string s in log)
				{
					sw.WriteLine(s);
				}
				sw.Flush();
				sw.Close();
				Clear();
			}
		}
    }
}
