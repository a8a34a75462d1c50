/*
 * Runs the updater when thrts.exe is older than the server's version, polls until State returns to
 * None, then launches thrts.exe.
 */
using System;
using System.Diagnostics;
using System.Threading;
using UpdateDataExpander;

namespace PrivoRix
{
	class Program
	{
		
		static void Main(string[] args)
		{
			
			PrivoRix updater = new PrivoRix();

			if(!updater.CheckVersion())
			{
				updater.Update();
				while(updater.State!=PrivoRix.UpdateState.None)
				{
					Thread.Sleep(15);
				}
				Console.ReadLine();
			}
			try{
				Process.Start(@".\thrts.exe");
			}
			catch(Exception ex){
				Console.WriteLine(ex.Message);
				Console.ReadLine();
				
			}
		} 


	}
}
