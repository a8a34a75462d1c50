/*
 * Holds the effects placed on the map and the parameters of effects marked usable in maps; the
 * parameter list is built once from the script cache at construction. Add loads each effect file
 * at most once, keyed by its path, and each new Effect starts playing at once.
 */
using System.Collections.Generic;
using System.Linq;
using thrts.GameCommon;
using System.Collections.ObjectModel;
using umw;

namespace thrtsMapEditor.CM
{
	class EffectManager
	{
		Core core;

		public ObservableCollection<Effect> Effects { get { return effects; } }
		public EffectParameter[] EffectParameters { get; private set; }

		ObservableCollection<Effect> effects = new ObservableCollection<Effect>();

		private Dictionary<string,umw.Effect> loadedEffects=new Dictionary<string, umw.Effect>();
		public EffectManager( Core core )
		{
			this.core = core;
			
			List<EffectParameter> list = new List<EffectParameter>();
			foreach( var p in thrts.Script.Cache.EffectParameterInstance )
			{
				var instance=p.Create();
				if( instance.IsEnabledInMap )
				{
					list.Add( new EffectParameter( instance ) );
				}
			}
			EffectParameters = list.ToArray();
		}

		public Effect Add( EffectParameter param, Vector2D position )
		{
			umw.Effect uef = null;

			if(loadedEffects.ContainsKey(param.Parameter.EffectPath))
			{
				uef = loadedEffects[ param.Parameter.EffectPath ];
			}
			else
			{
				uef = core.CoreScene.CreateEffect( param.Parameter.EffectPath,false );
				loadedEffects.Add( param.Parameter.EffectPath, uef );
			}

			var ef = new Effect( core, uef, position, param );
			effects.Add( ef );
			return ef;
		}

		/// <summary>
		/// Drops the effect from the bound list, then stops its playback.
		/// </summary>
		public void Remove( Effect effect )
		{
			effects.Remove( effect );
			effect.Destroy();
		}

		public void RemoveAll()
		{
			foreach( var e in effects )
			{
				e.Destroy();
			}
			effects.Clear();
		}

		/// <summary>
		/// Clears the loaded-effect cache, so later Adds load files again, then stops and removes
		/// every placed effect.
		/// </summary>
		public void Destroy()
		{
			loadedEffects.Clear();
			RemoveAll();
		}
	}
}
