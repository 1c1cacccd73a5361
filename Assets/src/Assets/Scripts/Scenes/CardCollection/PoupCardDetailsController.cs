/*
 * Pops up a text window for card descriptions. Start caches the container and its text, hides the
 * container, and closes the popup either when the blocker is clicked or when VericalSwipePanel
 * raises Toggle. Show writes the text and reveals the container.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using UnityEngine;
using Debug = CardGame.BattleGrid.DebugHelper;

namespace Assets.Scripts.Scenes.CardCollection
{
	public class PoupCardDetailsController : MonoBehaviour
	{
		private GameObject _text, _container;

		public static PoupCardDetailsController Instance
		{
			get { return FindObjectOfType<PoupCardDetailsController>(); }
		}

		private void Start()
		{
			VericalSwipePanel.Instance.Toggle += VerticalSwipePanel_Toggle;
			_container = gameObject.transform.Find("EnabledContainer").gameObject;
			_text = gameObject.transform.Find("EnabledContainer/Window/Text").gameObject;
			_container.FindChild("Blocker").OnClick(Blocker_Clicked);
			_container.SetActive(false);
		}

		void VerticalSwipePanel_Toggle(object sender, EventArgs e)
		{
			Close();
		}

		private void Blocker_Clicked(ControllerScreenEventArgs args)
		{
			Close();
		}

		private void Close()
		{
			_container.SetActive(false);
		}

		public void Show(string text)
		{
			_text.SetText(text);
			_container.SetActive(true);
		}
	}
}
