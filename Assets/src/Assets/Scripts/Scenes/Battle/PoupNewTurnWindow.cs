/*
 * Shows a "new turn" banner that fades away. Awake caches the text and hides the container. Show
 * writes the translated label and the turn number, sets alpha back to 1 and enables the component
 * so that Update runs. Update lowers alpha by 0.45 per second, so the banner fades over roughly
 * 2.2 seconds, and once alpha reaches 0 it hides the container and disables itself.
 */
using System.Globalization;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.Battle
{
	public class PoupNewTurnWindow : MonoBehaviour
	{
		private GameObject _container;
		private Text _text;

		public static PoupNewTurnWindow Instance
		{
			get { return FindObjectOfType<PoupNewTurnWindow>(); }
		}

		private void Awake()
		{
			_container = gameObject.transform.Find("EnabledContainer").gameObject;
			_text = _container.transform.Find("Text").gameObject.GetComponent<Text>();
			_container.SetActive(false);
		}

		public void Show(int turn)
		{
			var text = TranslationHelper.GetText("SceneBattle.NewTurn");

			// Invariant formatting yields "<label> 3" for turn 3.
			_text.text = string.Format(CultureInfo.InvariantCulture, "{0} {1}", text, turn);
			_text.color = new Color(_text.color.r, _text.color.g, _text.color.b, 1);

			_container.SetActive(true);
			enabled = true; // enable update
		}

		private void Update()
		{
			_text.color = new Color(_text.color.r, _text.color.g, _text.color.b, _text.color.a - 0.45f*Time.deltaTime);
			if (_text.color.a <= 0)
			{
				_container.SetActive(false);
				enabled = false; // disable update
			}
		}
	}
}
