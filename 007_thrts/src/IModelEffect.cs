/*
 * Contract for a placed model effect: transform setters, stopping, and ally-only visibility.
 */
namespace thrts {
	public interface IModelEffect {
        void SetPosition(Vector3D pos);
        void SetRotation(Vector3D rot);
        void SetScale(Vector3D scale);
		void Stop();
		bool IsShownToOnlyAlly { get; set; }

	}
}
