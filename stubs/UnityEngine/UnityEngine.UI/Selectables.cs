// Plain stand-in of Unity (UnityEngine.UI) for the Player: buttons, input fields and toggles as plain state and events.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		public bool interactable { get; set; } = true;

		public virtual bool IsInteractable()
		{
			// Only the flag counts here; Unity's IsInteractable also honours an enclosing
			// CanvasGroup that blocks interaction.
			return interactable;
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		/// <summary>
		/// Invokes onClick when the button is active and interactable, as a click does.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// Unity also requires the left mouse button before this check; this stub accepts any
			// click.
			if (IsActive() && IsInteractable())
				onClick.Invoke();
		}
	}

	public class InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		string _text = "";

		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

		public string text
		{
			get
			{
				return _text;
			}
			set
			{
				value = value ?? "";
				if (_text == value)
					return;
				_text = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		bool _isOn;

		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

		public bool isOn
		{
			get
			{
				return _isOn;
			}
			set
			{
				if (_isOn == value)
					return;
				_isOn = value;
				onValueChanged.Invoke(value);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable())
				isOn = !isOn;
		}
	}
}
