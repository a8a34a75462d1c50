/*
 * Starts the map editor as a WPF application. If config.xml is missing it shows a notice, launches
 * the settings tool and exits; otherwise it loads the config, shows the main window and runs the
 * dispatcher loop. Unhandled UI exceptions are marked handled so the app keeps running.
 */
using System;
using System.IO;
using System.Diagnostics;

using thrtsMapEditor.GUI;
using thrts;

namespace thrtsMapEditor
{
	class Program
	{
		/// <summary>
		/// WPF windows and the WinForms message box require a single-threaded apartment.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
            // The relative path resolves against the current working directory.
            if (!File.Exists("config.xml"))
            {
                System.Windows.Forms.MessageBox.Show("「config.xml」が見つかりません。\n「thrtsSettingTool.exe」を起動し、設定を行ってください。");
                Process.Start("thrtsSettingTool.exe");
                return;
            }
            ConfigExternal.Load("config.xml");
			int count = 0;
			args = Environment.GetCommandLineArgs();
            args.ForEach(d=>{count++;});
			var application = new System.Windows.Application();
			application.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(application_DispatcherUnhandledException);
            var window = new MainWindow();
			window.Show ();
			application.Run();
		}
		
		static void application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			//アプリケーションを終了せずに処理
			e.Handled = true;
		}

		static public string GetStartupPath()
		{
			// Element 0 of the command-line arguments is the program path, so this returns its
			// directory.
			return Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]);
		}
	}
}
