/*
 * Wraps a ModelEffectParameter, and Load creates its 3D model from ObjectPath. Model stays null
 * when the path is null or empty.
 */
using umw;
using umw.Extention;

namespace thrts.Game
{
	internal class ModelEffectParameterValue
	{
		public ModelEffectParameter Parameter { get; private set; }
		public umw.Model3D Model { get; private set; }

		public ModelEffectParameterValue( ModelEffectParameter parameter )
		{
			this.Parameter = parameter;
		}

		/// <summary>
		/// エフェクト読込
		/// </summary>
		/// <exception cref="LoadException"></exception>
		public void Load()
		{
			if( this.Parameter.ObjectPath != null )
			{
				this.Model = GraphicsManager.CreateModel3D( this.Parameter.ObjectPath );

				if( this.Model != null ) { return; }

				// A failed load is an error only for a non-empty path; an empty path silently
				// leaves Model null.
				if( this.Parameter.ObjectPath != string.Empty )
				{
					throw new LoadException( "{0} : {1} が見つかりません。", this.Parameter.GetType().FullName, this.Parameter.ObjectPath );
				}
			}
		}
	}
}
