using System;

using umw;

namespace thrts.Game
{
	/// <summary>
	/// StaticSoundを制御するためのオブジェクトのラッパークラス。
	/// </summary>
	internal class SoundEffectParameterValue
	{
		/// <summary>
		/// パラメータを取得します。
		/// </summary>
		/// <value>パラメータ。</value>
		public SoundEffectParameter Parameter
		{
			get; private set;
		}

		/// <summary>
		/// 制御対象の StaticSound オブジェクトを取得します。
		/// </summary>
		/// <value>制御対象の StaticSound オブジェクト。</value>
		public StaticSound Sound
		{
			get; private set;
		}

		/// <summary>
		/// インスタンスを初期化します。
		/// </summary>
		/// <param name="parameter">制御する <see cref="StaticSound"/> オブジェクトのパラメータ。</param>
		public SoundEffectParameterValue(SoundEffectParameter parameter)
		{
			this.Parameter = parameter;
		}

		/// <summary>
		/// StaticSound オブジェクトを読み込みを行います。
		/// </summary>
		public void Load()
		{
			if (this.Parameter.Path != null)
			{
				this.Sound = umw.SoundManager.CreateStaticSound(this.Parameter.Path, this.Parameter.Count, this.Parameter.Volume, false);

				if (this.Sound == null)
				{
					if (this.Parameter.Path != string.Empty)
					{
						throw new LoadException("{0} : {1} が見つかりません。", this.Parameter.GetType().FullName, this.Parameter.Path);
					}
				}
			}
		}
	}
}
