// Stand-in for the Unity engine: UIBehaviour, the base of the UI and event system components.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }

		protected virtual void OnEnable() { }

		protected virtual void Start() { }

		protected virtual void OnDisable() { }

		protected virtual void OnDestroy() { }

		protected virtual void OnRectTransformDimensionsChange() { }

		protected virtual void OnTransformParentChanged() { }

		public virtual bool IsActive() { return isActiveAndEnabled; }

		public bool IsDestroyed() { return this == null; }
	}
}
