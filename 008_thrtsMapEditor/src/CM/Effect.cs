/*
 * Keeps one placed map effect playing at a ground point. X and Y come from the constructor, and Z
 * is recomputed as terrain height plus HeightOffset. Any change to the offset, rotation or scale
 * goes through ApplyChangedParameter, which stops the current playback and starts a new one.
 */
using thrts;
using thrts.GameCommon;
using umw;
using Vector2D = umw.Vector2D;
using Vector3D = umw.Vector3D;


namespace thrtsMapEditor.CM
{
	class Effect
	{
		Core core;
		umw.Effect effect;
		umw.EffectHandle handle;

		umw.Vector3D position;
		umw.Vector3D rotation;
		umw.Vector3D scale;
		
		float heightOffset;
		public umw.Vector3D Position{ get { return position; } }

		public EffectParameter Parameter { get; private set; }
		public float HeightOffset
		{
			get { return heightOffset; }
			set
			{
				heightOffset = value;
				ApplyChangedParameter();
			}
		}
		public umw.Vector3D Rotation
		{
			get { return rotation; }
			set
			{
				rotation = value;

				// Rotation is truncated to whole units, so 45.7 becomes 45.
				rotation.X = (int)rotation.X;
				rotation.Y = (int)rotation.Y;
				rotation.Z = (int)rotation.Z;

				ApplyChangedParameter();
			}
		}
		public umw.Vector3D Scale
		{
			get { return scale; }
			set
			{
				scale = value;

				// Scale keeps one decimal by truncation: 1.26 becomes 1.2.
				scale.X = (int)( scale.X * 10 ) / 10f;
				scale.Y = (int)( scale.Y * 10 ) / 10f;
				scale.Z = (int)( scale.Z * 10 ) / 10f;

				ApplyChangedParameter();
			}
		}

		public Effect( Core core, umw.Effect effect, Vector2D pos, EffectParameter param )
		{
			this.core = core;
			this.effect = effect;
			this.position.X = pos.X;
			this.position.Y = pos.Y;
			this.Parameter = param;

			scale = new Vector3D( 1, 1, 1 );

			ApplyChangedParameter();
		}

		public void Destroy()
		{
			if( handle != null ) handle.Stop();
		}

		public void ApplyChangedParameter()
		{
			if( handle != null ) handle.Stop();

			float h = 0f;
			core.CoreScene.GetHeight( new Vector2D( position.X, position.Y ), out h );
			this.position.Z = h + heightOffset;

			handle = core.CoreScene.PlayEffect( effect );
			// Y and Z are swapped in scale, rotation and position so that editor-side height in Z
			// becomes the engine's Y-up order.
			handle.SetSRT(scale.X , scale.Z , scale.Y,  rotation.X , rotation.Z , rotation.Y , position.X , position.Z , position.Y );
		}

		public override string ToString()
		{
			return this.Parameter.Parameter.Name;
		}

	}
}
