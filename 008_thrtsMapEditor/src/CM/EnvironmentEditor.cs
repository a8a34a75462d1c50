/*
 * Exposes the scene lighting as bindable integer properties backed by one EnvironmentParameter.
 * Each setter writes one component into Param and pushes either the whole directional light or the
 * sky-and-ground ambient pair to the scene. It then raises PropertyChanged with that property's
 * name. Getters read Param directly.
 */
using thrts.GameCommon;

namespace thrtsMapEditor.CM
{
	class EnvironmentEditor : PropertyChangedClass
	{
		Core core;

		/// <summary>
		/// Rotation and colour setters alike resend both the derived direction and the power, so
		/// changing any one component updates the light completely.
		/// </summary>
		public int DirectionalLightRotX
		{
			get { return Param.DirectionalLightRotX; }
			set
			{
				Param.DirectionalLightRotX = value;
				core.CoreScene.SetDirectionLight( Param.DirectionalLightDirection, Param.DirectionalLightPower );
				OnPropertyChanged( "DirectionalLightRotX" );
			}
		}
		public int DirectionalLightRotY
		{
			get { return Param.DirectionalLightRotY; }
			set
			{
				Param.DirectionalLightRotY = value;
				core.CoreScene.SetDirectionLight( Param.DirectionalLightDirection, Param.DirectionalLightPower );
				OnPropertyChanged( "DirectionalLightRotY" );
			}
		}
		public int DirectionalLightPowerR
		{
			get { return Param.DirectionalLightPowerR; }
			set
			{
				Param.DirectionalLightPowerR = value;
				core.CoreScene.SetDirectionLight( Param.DirectionalLightDirection, Param.DirectionalLightPower );
				OnPropertyChanged( "DirectionalLightPowerR" );
			}
		}
		public int DirectionalLightPowerG
		{
			get { return Param.DirectionalLightPowerG; }
			set
			{
				Param.DirectionalLightPowerG = value;
				core.CoreScene.SetDirectionLight( Param.DirectionalLightDirection, Param.DirectionalLightPower );
				OnPropertyChanged( "DirectionalLightPowerG" );
			}
		}
		public int DirectionalLightPowerB
		{
			get { return Param.DirectionalLightPowerB; }
			set
			{
				Param.DirectionalLightPowerB = value;
				core.CoreScene.SetDirectionLight( Param.DirectionalLightDirection, Param.DirectionalLightPower );
				OnPropertyChanged( "DirectionalLightPowerB" );
			}
		}
		/// <summary>
		/// Ambient setters resend sky and ground together, whichever component changed.
		/// </summary>
		public int AmbientLightSkyR
		{
			get { return Param.AmbientLightSkyR; }
			set
			{
				Param.AmbientLightSkyR = value;
				core.CoreScene.SetAmbient( Param.AmbientLightSky, Param.AmbientLightGround );
				OnPropertyChanged( "AmbientLightSkyR" );
			}
		}
		public int AmbientLightSkyG
		{
			get { return Param.AmbientLightSkyG; }
			set
			{
				Param.AmbientLightSkyG = value;
				core.CoreScene.SetAmbient( Param.AmbientLightSky, Param.AmbientLightGround );
				OnPropertyChanged( "AmbientLightSkyG" );
			}
		}
		public int AmbientLightSkyB
		{
			get { return Param.AmbientLightSkyB; }
			set
			{
				Param.AmbientLightSkyB = value;
				core.CoreScene.SetAmbient( Param.AmbientLightSky, Param.AmbientLightGround );
				OnPropertyChanged( "AmbientLightSkyB" );
			}
		}
		public int AmbientLightGroundR
		{
			get { return Param.AmbientLightGroundR; }
			set
			{
				Param.AmbientLightGroundR = value;
				core.CoreScene.SetAmbient( Param.AmbientLightSky, Param.AmbientLightGround );
				OnPropertyChanged( "AmbientLightGroundR" );
			}
		}
		public int AmbientLightGroundG
		{
			get { return Param.AmbientLightGroundG; }
			set
			{
				Param.AmbientLightGroundG = value;
				core.CoreScene.SetAmbient( Param.AmbientLightSky, Param.AmbientLightGround );
				OnPropertyChanged( "AmbientLightGroundG" );
			}
		}
		public int AmbientLightGroundB
		{
			get { return Param.AmbientLightGroundB; }
			set
			{
				Param.AmbientLightGroundB = value;
				core.CoreScene.SetAmbient( Param.AmbientLightSky, Param.AmbientLightGround );
				OnPropertyChanged( "AmbientLightGroundB" );
			}
		}

		/// <summary>
		/// Public and replaceable: the properties read and write whatever instance is here, but
		/// assigning a new one neither updates the scene nor raises PropertyChanged.
		/// </summary>
		public EnvironmentParameter Param = new EnvironmentParameter();

		public EnvironmentEditor( Core core )
		{
			this.core = core;
		}

		/// <summary>
		/// Switches input to the default mouse-move handling and resets the cursor; this editor
		/// installs no handlers of its own.
		/// </summary>
		public void SetEvents()
		{
			core.SetDefaultMouseMoveEvent();
			core.Cursor.Reset();
		}
	}
}
