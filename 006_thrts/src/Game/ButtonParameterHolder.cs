/*
 * Holds the button parameters for one button. UserButtonParameterHolder tracks the current
 * parameter and its upgrade list. It keeps no auto-cast or progress callbacks itself: it stores
 * and fetches them on the holder object through IEnableButton, using the key from
 * UpgradeButtonKey. IndivisualButtonHolderParameter simply pairs an auto-cast getter with a
 * progress callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using thrts.Extention;

using umw;
using umw.Extention;

namespace thrts.Game
{
	internal class IndivisualButtonHolderParameter<ButtonHolder>
	{
		public Func< ButtonHolder, AutoCast<ButtonHolder> > GetAutoCast { get; set; }
		public Func< float > Progress { get; set; }
	}




	internal class UserButtonParameterHolder<ButtonHolder>
	{
		public bool Visible { get; set; }
		public UserButtonParameter<ButtonHolder> Current { get; set; }
		public List< UserButtonParameter<ButtonHolder> > UpgradeButtonParameterList { get; set; }
		
		public Func< ButtonHolder, AutoCast<ButtonHolder> > GetAutoCast( ButtonHolder holder )
		{
			// Every accessor here requires holder to implement IEnableButton<ButtonHolder>;
			// otherwise it throws ArgumentException.
			var holderEnableButton = holder as IEnableButton<ButtonHolder>;

			if( holderEnableButton == null )
			{
				throw new ArgumentException( "holder がボタンを持っていません" );
			}

			return holderEnableButton.GetButtonAutoCast( this.UpgradeButtonKey() );
		}

		public void SetAutoCast( ButtonHolder holder, Func< ButtonHolder, AutoCast<ButtonHolder> > value )
		{
			var holderEnableButton = holder as IEnableButton<ButtonHolder>;

			if( holderEnableButton == null )
			{
				throw new ArgumentException( "holder がボタンを持っていません" );
			}

			holderEnableButton.SetButtonAutoCast( this.UpgradeButtonKey(), value );
		}

		public Func< float > GetProgress( ButtonHolder holder )
		{
			var holderEnableButton = holder as IEnableButton<ButtonHolder>;

			if( holderEnableButton == null )
			{
				throw new ArgumentException( "holder がボタンを持っていません" );
			}

			return holderEnableButton.GetButtonProgress( this.UpgradeButtonKey() );
		}

		public void SetProgress( ButtonHolder holder, Func< float > value )
		{
			var holderEnableButton = holder as IEnableButton<ButtonHolder>;

			if( holderEnableButton == null )
			{
				throw new ArgumentException( "holder がボタンを持っていません" );
			}

			holderEnableButton.SetButtonProgress( this.UpgradeButtonKey(), value );
		}

		public UserButtonParameterHolder()
		{
			this.Visible = true;	// 表示状態 / Display state
		}


		/// <summary>
		/// Sums the HashKey pairs component-wise, starting from (0,0), over the sequence EndWith
		/// yields from the upgrade list and Current. For example, (1,2), (3,0) and (5,1) give
		/// (9,3). Changing Current or the list changes which slot the getters and setters address.
		/// </summary>
		public Tuple< int, int > UpgradeButtonKey()
		{
			return UpgradeButtonParameterList.EndWith( new[] { this.Current } ).Aggregate( Tuple.Create( 0, 0 ), ( s, b ) => Tuple.Create( s.Item1 + b.HashKey.Item1, s.Item2 + b.HashKey.Item2 ) );
		}
	}
}
