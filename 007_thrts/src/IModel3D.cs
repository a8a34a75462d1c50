/*
 * Contract for a 3D model: whether it exists, its material count, and a UV offset per material.
 */
namespace thrts {
	public interface IModel3D {
		bool Exists { get; }
		int MaterialCount { get; }
		void SetUVOffset(int index, Vector2D uvoffset);

	}
}
