/*
 * Contract for story helpers: difficulty, selection checks and save-data writes.
 */
namespace thrts
{
	public interface IStoryUtilities
	{
		int GetDifficulty();

		bool IsSelected(IUnit unit);
		bool IsSelected(IBuilding building);

		void SetDataToSaveData(string key, string value);
	}
}
