/*
 * After a press, the button turns one degree about Y each frame. Once the Y angle reads 180 or
 * more, it is set to exactly 180 and stops.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StoreButton : Button
{
	private bool _isChosen = false;

	public override void OnPointerDown(PointerEventData eventData)
	{
		base.OnPointerDown(eventData);
		_isChosen = true;
	}

	private void Update()
	{
		if (_isChosen)
		{
			gameObject.transform.Rotate(new Vector3(0f, 1f, 0f));
			if (gameObject.transform.eulerAngles.y >= 180f)
			{
				gameObject.transform.eulerAngles = new Vector3(0f, 180f, 0f);
				_isChosen = false;
			}
		}
	}
}
