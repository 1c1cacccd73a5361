/*
 * A panel that shows one consumable ability's image, name, damage, duration, class and sell price,
 * and raises SellClick when its sell button is pressed. Its child objects are resolved once by
 * Initialize, which runs from Awake and again from DisplayCard. Visibility is simply the active
 * state of EnabledContainer.
 */
using System;
using CardGame.ClientBll.Common;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.Inventory
{
	public class SpellInfoController : MonoBehaviour
	{
		public event EventHandler SellClick;

		private Ability _ability;
		private GameObject _container;
		private GameObject _image;
		private GameObject _title;
		private GameObject _damageText;
		private GameObject _durationText;
		private GameObject _classText;
		private GameObject _priceText;
		private bool _initialized;

		/// <summary>
		/// Resolved by a fixed scene path on every access.
		/// </summary>
		public static SpellInfoController Instance
		{
			get
			{
				var canvas = GameObject.Find("SpellCanvas");
				return canvas.transform.Find("SpellsContainer/SpellInfo").GetComponent<SpellInfoController>();
			}
		}

		public Ability DisplayedAbility
		{
			get
			{
				return _ability;
			}
		}

		/// <summary>
		/// The getter resolves the container lazily, so Visible works before Awake has run. The
		/// setter goes through the getter, which guarantees the container is set.
		/// </summary>
		public bool Visible
		{
			get
			{
				if (_container == null)
				{
					_container = gameObject.transform.Find("EnabledContainer").gameObject;
				}
				return _container.activeSelf;
			}
			set
			{
				if (Visible != value)
				{
					_container.SetActive(value);
				}
			}
		}

		void Awake()
		{
			Initialize();
		}

		private void Initialize()
		{
			if (_initialized)
				return;
			_container = gameObject.FindChild("EnabledContainer");
			_image = _container.FindChild("Image");
			_title = _container.FindChild("TitleImage");
			_damageText = _container.FindChild("Attributes/DamageImageText");
			_durationText = _container.FindChild("Attributes/DurationImageText");
			_classText = _container.FindChild("Attributes/ClassText");
			_priceText = _container.FindChild("Attributes/PriceImageText");
			_initialized = true;
		}

		/// <summary>
		/// A null ability hides the panel and keeps the previous _ability. The material is copied
		/// before its texture is changed, so only this image shows the new texture and the shared
		/// material is left untouched.
		/// </summary>
		public void DisplayCard(Ability ability)
		{
			if (ability == null)
			{
				Visible = false;
				return;
			}
			Initialize();
			Visible = true;
			_ability = ability;
			var material = new Material(_image.GetComponent<Image>().material);
			material.SetTexture("_MainTex", ResourceHelper.GetConsumableAbilityCardTexture(ability.Id));
			_image.GetComponent<Image>().material = material;

			_title.SetChildText(ability.Name);
			_damageText.SetChildText(ability.Damage);
			_durationText.SetChildText(ability.Duration);
			_priceText.SetChildText(ability.SellPrice.ToString());
			_classText.SetChildText(ability.ClassText);
		}

		public void Sell_Click()
		{
			if (SellClick != null)
				SellClick(this, EventArgs.Empty);
		}
	}
}
