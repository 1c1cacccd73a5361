/*
 * A modal popup that lets the player choose between a card's two evolutions. Show fills the left
 * and right halves with each evolution template's art, name, description, attack, defence and max
 * health, stores the caller's callback and opens the popup. Picking a side records the chosen
 * template in SelectedEvolution, closes the popup and invokes the callback, which is expected to
 * read SelectedEvolution. Clicking the blocker or toggling the swipe panel cancels: the popup
 * closes and the callback is dropped without being called.
 */
using System;
using CardGame.BattleEngine;
using CardGame.ClientBll.Common;
using CardGame.SharedClientServer;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.Inventory
{
	public class PopupChooseEvolutionController : MonoBehaviour
	{
		private GameObject _container;
		private Action _evolveAction;

		private CardTemplateClient _left;
		private CardTemplateClient _right;

		#region instanse

		/// <summary>
		/// Searched for with FindObjectOfType on every access, and null when no such component
		/// exists in the scene.
		/// </summary>
		public static PopupChooseEvolutionController Instance
		{
			get
			{
				return FindObjectOfType<PopupChooseEvolutionController>();
			}
		}

		#endregion instanse

		/// <summary>
		/// Reset to null each time Show opens the popup, and set only when a side is picked.
		/// </summary>
		public CardTemplate SelectedEvolution
		{
			get;
			private set;
		}

		/// <summary>
		/// Start must run before Show, because Show relies on _container; the popup starts hidden.
		/// </summary>
		private void Start()
		{
			_container = gameObject.transform.Find("EnabledContainer").gameObject;

			VericalSwipePanel.Instance.Toggle += VerticalSwipePanel_Toggle;
			_container.FindChild("Blocker").OnClick(Blocker_Clicked);

			_container.SetActive(false);
		}

		private void VerticalSwipePanel_Toggle(object sender, EventArgs e)
		{
			Cancel();
		}

		/// <summary>
		/// Requires EvolvesTo1 and EvolvesTo2 to be set on the card's template. Both previews
		/// compute their stats with the rarity of the card being evolved, not a rarity taken from
		/// the evolved template.
		/// </summary>
		public void Show(IUserCard userCardToEvolve, Action evolveAction)
		{
			SelectedEvolution = null;
			_evolveAction = evolveAction;
			
			_left = GameHelper.Current.CardTemplates.GetById(userCardToEvolve.Template.EvolvesTo1.Id);
			_right = GameHelper.Current.CardTemplates.GetById(userCardToEvolve.Template.EvolvesTo2.Id);

			_container.transform.Find("Back/ImageLeft").GetComponent<Image>().sprite = 
				ResourceHelper.GetCardSprite(_left.Template);
			_container.transform.Find("Back/ImageRight").GetComponent<Image>().sprite = 
				ResourceHelper.GetCardSprite(_right.Template);
			
			_container.transform.Find("Back/NameLeft/Text").GetComponent<Text>().text = _left.Name;
			_container.transform.Find("Back/NameRight/Text").GetComponent<Text>().text = _right.Name;

			_container.transform.Find("Back/ParametersLeft/AttackBackground/AttackText").GetComponent<Text>().text =
				_left.Template.GetAttributeValue(CardAttributes.Attack, 1, 0, userCardToEvolve.Rarity).ToString();
			_container.transform.Find("Back/ParametersLeft/DefenceBackground/DefenceText").GetComponent<Text>().text =
				_left.Template.GetAttributeValue(CardAttributes.Defence, 1, 0, userCardToEvolve.Rarity).ToString();
			_container.transform.Find("Back/ParametersLeft/HealthBackground/HealthText").GetComponent<Text>().text =
				_left.Template.GetAttributeValue(CardAttributes.MaxHealth, 1, 0, userCardToEvolve.Rarity).ToString();

			_container.transform.Find("Back/ParametersRight/AttackBackground/AttackText").GetComponent<Text>().text =
				_right.Template.GetAttributeValue(CardAttributes.Attack, 1, 0, userCardToEvolve.Rarity).ToString();
			_container.transform.Find("Back/ParametersRight/DefenceBackground/DefenceText").GetComponent<Text>().text =
				_right.Template.GetAttributeValue(CardAttributes.Defence, 1, 0, userCardToEvolve.Rarity).ToString();
			_container.transform.Find("Back/ParametersRight/HealthBackground/HealthText").GetComponent<Text>().text =
				_right.Template.GetAttributeValue(CardAttributes.MaxHealth, 1, 0, userCardToEvolve.Rarity).ToString();

			_container.transform.Find("Back/DescriptionLeft").GetComponent<Text>().text = _left.Description;
			_container.transform.Find("Back/DescriptionRight").GetComponent<Text>().text = _right.Description;
			
			_container.SetActive(true);
		}

		/// <summary>
		/// The popup is hidden before the callback runs, and SelectedEvolution is already set when
		/// the callback reads it.
		/// </summary>
		public void EvolveLeft_Click()
		{
			SelectedEvolution = _left.Template;
			_container.SetActive(false);
			_evolveAction.Invoke();
		}

		public void EvolveRight_Click()
		{
			SelectedEvolution = _right.Template;
			_container.SetActive(false);
			_evolveAction.Invoke();
		}

		private void Cancel()
		{
			_container.SetActive(false);
			_evolveAction = null;
		}

		private void Blocker_Clicked(ControllerScreenEventArgs args)
		{
			Cancel();
		}
	}
}
