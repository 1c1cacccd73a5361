// Plain stand-in of Unity (UnityEngine.EventSystems) for the Player: pointer events over the object the host points at.
namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem)
			: base(eventSystem)
		{
			// Unity's constructor leaves position zero and pointerPress null; this stub fills them
			// from the mouse and the host.
			position = Input.mousePosition;
			pointerPress = EngineHost.PointerHit();
		}

		public Vector2 position { get; set; }
		public GameObject pointerPress { get; set; }
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current
		{
			get { return FindObjectOfType<EventSystem>() ?? new GameObject("EventSystem").AddComponent<EventSystem>(); }
		}
	}
}
