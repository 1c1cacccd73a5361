/*
 * Shows a countdown to a deadline. Awake caches the text and hides the display, and Show stores
 * the deadline and reveals it. A coroutine started in Start wakes once a second: it hides the
 * display after the deadline has passed, and otherwise writes the remaining seconds. The deadline
 * is compared with DateTime.UtcNow, so Show expects a UTC time.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Timers;
using Assets.Scripts.UnityHelpers;
using UnityEngine;

namespace Assets.Scripts.Scenes.Battle
{
	public class TimerEndOfTurnController : MonoBehaviour
	{
		private GameObject _container;
		private TextMesh _text;
		private DateTime _till;

		public static TimerEndOfTurnController Instance
		{
			get { return FindObjectOfType<TimerEndOfTurnController>(); }
		}

		private void Awake()
		{
			_container = gameObject.transform.Find("EnabledContainer").gameObject;
			_text = _container.transform.Find("Text").gameObject.GetComponent<TextMesh>();
			Hide();
		}

		private IEnumerator CountSeconds()
		{
			while (true)
			{
				if(DateTime.UtcNow>_till)
				{
					Hide();
				}
				else
				{
					var difference = _till.Subtract(DateTime.UtcNow);
					var text = TranslationHelper.GetText("SceneBattle.Timer");
					// The translated text is used as the format string with {0} as the seconds.
					// The cast truncates, so 4.9 seconds left shows as 4.
					_text.text = string.Format(CultureInfo.InvariantCulture, text, (int)difference.TotalSeconds);
				}
				yield return new WaitForSeconds(1);
			}
		}

		/// <summary>
		/// Awake has hidden the display already, so a Show made before Start stays.
		/// </summary>
		private void Start()
		{
			StartCoroutine(CountSeconds());
		}

		public void Hide()
		{
			if (!_container.activeSelf) return;
			_container.SetActive(false);
		}

		public void Show(DateTime till)
		{
			_till = till;
			_container.SetActive(true);
		}
	}
}
