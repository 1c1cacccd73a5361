using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using UnityEngine;

namespace Assets.Scripts.Scenes.Inventory
{
	/// <summary>
	/// A popup with the names and descriptions of a card's abilities; a click on it closes it.
	/// </summary>
	public class AbilityDetailsContoller : MonoBehaviour
	{
		private GameObject _container;

		public static AbilityDetailsContoller Instance
		{
			get { return FindObjectOfType<AbilityDetailsContoller>(); }
		}

		private void Awake()
		{
			_container = gameObject.FindChild("EnabledContainer");
			_container.OnClick(args => _container.SetActive(false));
			_container.SetActive(false);
		}

		public void Show(IEnumerable<int> abilityIds)
		{
			var abilities = abilityIds.Select(id => GameHelper.Current.Abilities.GetById(id)).Where(a => a != null);
			_container.FindChild("Text").SetText(string.Join("\n", abilities.Select(a => a.Name + ": " + string.Format(a.Description, a.Damage))));
			_container.SetActive(true);
		}
	}
}
