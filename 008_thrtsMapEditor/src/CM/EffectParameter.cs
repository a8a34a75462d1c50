/*
 * Wraps a script effect parameter so lists and views show it by its name.
 */
namespace thrtsMapEditor.CM
{
	class EffectParameter
	{
		public thrts.EffectParameter Parameter { get; private set; }
		public EffectParameter( thrts.EffectParameter param)
		{
			Parameter = param;
		}

		public override string ToString()
		{
			return Parameter.Name;
		}
	}
}
