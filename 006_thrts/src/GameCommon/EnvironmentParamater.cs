/*
 * Stores scene lighting as integers: two rotation angles in degrees and three RGB triples from 0
 * to 255. Its properties turn these into the direction and colors that Scene3D takes, and Apply
 * sets them on a scene. Export and Import write and read the eleven integers in the same fixed
 * order.
 */
using umw;
using System;

namespace thrts.GameCommon
{
	public class EnvironmentParamater
	{
		public Vector3D DirectionalLightDirection
		{
			get
			{
				// Degrees are converted to radians using 3.14 for pi. With the default 45 and 45,
				// cos_x ≈ 0.707 and sin_x ≈ 0.707. The result is about (0.500, 0.707, 0.500): X
				// sets the height component, and Y turns the direction around the vertical axis.
				// The cos_y and sin_y locals are already scaled by cos_x.
				var cos_x = Math.Cos(DirectionalLightRotX / 180.0f * 3.14f);
				var sin_x = Math.Sin(DirectionalLightRotX / 180.0f * 3.14f);
				var cos_y = cos_x * Math.Cos(DirectionalLightRotY / 180.0f * 3.14f);
				var sin_y = cos_x * Math.Sin(DirectionalLightRotY / 180.0f * 3.14f);
				return new Vector3D((float)sin_y, (float)sin_x, (float)cos_y);
			}
		}
		public umw.Color DirectionalLightPower
		{
			get
			{
				// Each channel is divided by 255, so 255 gives 1.0 and 20 gives about 0.078. Alpha
				// is always 1.
				return new umw.Color(DirectionalLightPowerR / 255.0f, DirectionalLightPowerG / 255.0f, DirectionalLightPowerB / 255.0f, 1.0f);
			}
		}

		public umw.Color AmbientLightSky
		{
			get
			{
				return new umw.Color(AmbientLightSkyR / 255.0f, AmbientLightSkyG / 255.0f, AmbientLightSkyB / 255.0f, 1.0f);
			}
		}

		public umw.Color AmbientLightGround
		{
			get
			{
				return new umw.Color(AmbientLightGroundR / 255.0f, AmbientLightGroundG / 255.0f, AmbientLightGroundB / 255.0f, 1.0f);
			}
		}

		/// <summary>
		/// These defaults give a full-white light at 45 degrees and a dim grey ambient.
		/// </summary>
		public int DirectionalLightRotX = 45;
		public int DirectionalLightRotY = 45;
		public int DirectionalLightPowerR = 255;
		public int DirectionalLightPowerG = 255;
		public int DirectionalLightPowerB = 255;
		public int AmbientLightSkyR = 20;
		public int AmbientLightSkyG = 20;
		public int AmbientLightSkyB = 20;
		public int AmbientLightGroundR = 20;
		public int AmbientLightGroundG = 20;
		public int AmbientLightGroundB = 20;

		public void Apply( Scene3D scene)
		{
			scene.SetDirectionLight(DirectionalLightDirection, DirectionalLightPower);
			scene.SetAmbient(AmbientLightSky, AmbientLightGround);
		}

		/// <summary>
		/// Must stay in the same order as Import, which reads these values back without any labels.
		/// </summary>
		internal void Export(BufferExporter exporter)
		{
			exporter.Export(DirectionalLightRotX);
			exporter.Export(DirectionalLightRotY);
			exporter.Export(DirectionalLightPowerR);
			exporter.Export(DirectionalLightPowerG);
			exporter.Export(DirectionalLightPowerB);
			exporter.Export(AmbientLightSkyR);
			exporter.Export(AmbientLightSkyG);
			exporter.Export(AmbientLightSkyB);
			exporter.Export(AmbientLightGroundR);
			exporter.Export(AmbientLightGroundG);
			exporter.Export(AmbientLightGroundB);
		}

		internal void Import(BufferImporter importer)
		{
			DirectionalLightRotX = importer.ImportAsInt();
			DirectionalLightRotY = importer.ImportAsInt();
			DirectionalLightPowerR = importer.ImportAsInt();
			DirectionalLightPowerG = importer.ImportAsInt();
			DirectionalLightPowerB = importer.ImportAsInt();
			AmbientLightSkyR = importer.ImportAsInt();
			AmbientLightSkyG = importer.ImportAsInt();
			AmbientLightSkyB = importer.ImportAsInt();
			AmbientLightGroundR = importer.ImportAsInt();
			AmbientLightGroundG = importer.ImportAsInt();
			AmbientLightGroundB = importer.ImportAsInt();
		}
	}
}
