/*
 * Describes a class in a loaded assembly by its full name and creates instances of it as IScript.
 * Both constructor arguments are required.
 */
using System;
using System.Reflection;
using umw;
using Twitterizer;

namespace thrts.Script
{
	public sealed class ScriptInfo<IScript> where IScript : class
	{
		public Assembly Assembly { get; private set; }

		public string FullName { get; private set; }

		public ScriptInfo( Assembly assembly, string className )
		{
			if ( assembly == null ) throw new ArgumentNullException( "assembly" );
			if ( className == null ) throw new ArgumentNullException( "className" );

			Assembly = assembly;
			FullName = className;
			Load();
		}
		public IScript Create()
		{
			try
			{
				// CreateInstance yields null when no type has that name, and the as cast yields
				// null when the instance is not an IScript, so callers can receive null.
				return this.Assembly.CreateInstance( FullName ) as IScript;
			} catch ( TargetInvocationException ex )
			{
				// A constructor exception is rethrown as InvalidProgramException, with the inner
				// exception's text included in the message.
				throw new InvalidProgramException( String.Format( "{0} : コンストラクタで例外が発生しました。\n{1}", FullName, ex.InnerException ) );
			}
		}

		private void Load()
		{
		}

		public void ReLoad()
		{
			this.Load();
		}
	}
}
