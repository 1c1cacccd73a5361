// Plain stand-in of Unity (UnityEngine.EventSystems) for the Player: pointer events over the object the host points at.
using System.Collections.Generic;
using System.Linq;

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

		public bool used { get; private set; }

		public void Use()
		{
			used = true;
		}
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left,
			Right,
			Middle
		}

		public PointerEventData(EventSystem eventSystem)
			: base(eventSystem)
		{
			position = Input.mousePosition;
			pointerPress = EngineHost.PointerHit();
		}

		public Vector2 position { get; set; }
		public InputButton button { get; set; }
		public int clickCount { get; set; } = 1;
		public GameObject pointerPress { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current
		{
			get { return FindObjectOfType<EventSystem>() ?? new GameObject("EventSystem").AddComponent<EventSystem>(); }
		}

		/// <summary>
		/// True when the object the host points at lies under a Canvas.
		/// </summary>
		public bool IsPointerOverGameObject()
		{
			var target = EngineHost.PointerHit();
			return target != null && target.GetComponentsInParent<Canvas>().Any();
		}

		public bool IsPointerOverGameObject(int pointerId)
		{
			return IsPointerOverGameObject();
		}

		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			var target = EngineHost.PointerHit();
			if (target != null)
				raycastResults.Add(new RaycastResult { gameObject = target });
		}
	}
}
