/*
 * Holds the lighting settings for a 3D scene as integer degrees and 0–255 color channels. Its
 * properties convert these to a direction vector and float colors, and Apply passes them to a
 * Scene3D. Export and Import write and read the eleven ints in one fixed order.
 */
using System;

using umw;
using umw.Extention;

namespace thrts.GameCommon
{
	using Vector3D = umw.Vector3D;
	using Color = umw.Color;
	public class EnvironmentParameter
	{
		// data が追加されたらここも編集して下さい

		// ディレクショナル・ライト / directional light
		public int DirectionalLightRotX = 45;
		/// <summary>
		/// Angles are in degrees: RotX sets the vertical component, RotY rotates around the
		/// vertical axis.
		/// </summary>
		public int DirectionalLightRotY = 45;
		public int DirectionalLightPowerR = 255;
		public int DirectionalLightPowerG = 255;
		public int DirectionalLightPowerB = 255;

		// 環境光 / ambient light
		public int AmbientLightSkyR = 20;
		public int AmbientLightSkyG = 20;
		public int AmbientLightSkyB = 20;
		public int AmbientLightGroundR = 20;
		public int AmbientLightGroundG = 20;
		public int AmbientLightGroundB = 20;

		/// <summary>ディレクショナルライトの方向</summary>
		public Vector3D DirectionalLightDirection
		{
			get
			{
				// Degrees are turned into radians with 3.14f. With both angles at 45: r ≈ 0.707, y
				// ≈ 0.707, x ≈ 0.5, z ≈ 0.5, returned as (z, y, x).
				double r = Math.Cos( this.DirectionalLightRotX / 180f * 3.14f );
				double y = Math.Sin( this.DirectionalLightRotX / 180f * 3.14f );

				double x = r * Math.Cos( this.DirectionalLightRotY / 180f * 3.14f );
				double z = r * Math.Sin( this.DirectionalLightRotY / 180f * 3.14f );

				return new Vector3D( (float)z, (float)y, (float)x );
			}
		}

		/// <summary>ディレクショナルライトの色</summary>
		public Color DirectionalLightPower
		{
			get
			{
				// Each channel is divided by 255, so 255 gives 1.0 and 20 gives about 0.078; alpha
				// is always 1.
				return
					new Color( this.DirectionalLightPowerR / 255f, this.DirectionalLightPowerG / 255f, this.DirectionalLightPowerB / 255f, 1f );
			}
		}

		/// <summary>空の色</summary>
		public Color AmbientLightSky
		{
			get
			{
				return
					new Color( this.AmbientLightSkyR / 255f, this.AmbientLightSkyG / 255f, this.AmbientLightSkyB / 255f, 1f );
			}
		}

		/// <summary>地面の色</summary>
		public Color AmbientLightGround
		{
			get
			{
				return
					new Color( this.AmbientLightGroundR / 255f, this.AmbientLightGroundG / 255f, this.AmbientLightGroundB / 255f, 1f );
			}
		}

		/// <summary>値を反映させる</summary>
		public void Apply( Scene3D scene )
		{
			scene.SetDirectionLight( this.DirectionalLightDirection, this.DirectionalLightPower );
			scene.SetAmbient( this.AmbientLightSky, this.AmbientLightGround );
		}

		/// <summary>
		/// Order must match Import exactly; values are stored as written, without range checks.
		/// </summary>
		internal void Export( BufferExporter exporter )
		{
			exporter.Export( this.DirectionalLightRotX );
			exporter.Export( this.DirectionalLightRotY );
			exporter.Export( this.DirectionalLightPowerR );
			exporter.Export( this.DirectionalLightPowerG );
			exporter.Export( this.DirectionalLightPowerB );

			exporter.Export( this.AmbientLightSkyR );
			exporter.Export( this.AmbientLightSkyG );
			exporter.Export( this.AmbientLightSkyB );
			exporter.Export( this.AmbientLightGroundR );
			exporter.Export( this.AmbientLightGroundG );
			exporter.Export( this.AmbientLightGroundB );
		}

		internal void Import( BufferImporter importer )
		{
			this.DirectionalLightRotX = importer.ImportAsInt();
			this.DirectionalLightRotY = importer.ImportAsInt();
			this.DirectionalLightPowerR = importer.ImportAsInt();
			this.DirectionalLightPowerG = importer.ImportAsInt();
			this.DirectionalLightPowerB = importer.ImportAsInt();

			this.AmbientLightSkyR = importer.ImportAsInt();
			this.AmbientLightSkyG = importer.ImportAsInt();
			this.AmbientLightSkyB = importer.ImportAsInt();
			this.AmbientLightGroundR = importer.ImportAsInt();
			this.AmbientLightGroundG = importer.ImportAsInt();
			this.AmbientLightGroundB = importer.ImportAsInt();
		}
	}
}
