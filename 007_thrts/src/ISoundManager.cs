/*
 * Contract for playing a named sound effect, optionally at a 3D position.
 */
namespace thrts
{
	/// <summary>
	/// 効果音の再生
	/// </summary>
	public interface ISoundManager
	{
		void PlaySoundEffect(string name,Vector3D pos);
		void PlaySoundEffect(string name);
	}
}
