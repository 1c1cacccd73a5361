/*
 * Drives the inventory's card detail panel. DisplayCard stores the selected card, clears any
 * staged attribute points and fills either the normal layout (attack, defence, health, sell price)
 * or the hero layout (five hero attributes plus point spending). Clicking the card image leads to
 * a max-level message, an evolution chooser or an upgrade prompt, depending on level, hero flag
 * and coins. Upgrades, evolutions and point spending run inside a progress window in multiplayer
 * (upgrades always do), then redraw the panel and raise CardChanged. Hero points are staged in
 * _attrChanges by the plus and minus buttons and are committed only by AcceptPoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using CardGame.ClientBll.Common;
using CardGame.SharedClientServer;
using CardGame.BattleEngine;
using Assets.Scripts.Tutorial;
using System.Globalization;

namespace Assets.Scripts.Scenes.Inventory
{
	public class CardInfoController : MonoBehaviour
	{
		/// <summary>
		/// Looked up through GOHelper.FindSingle with a fixed hierarchy path on every read, with no
		/// caching here, so it depends on that path existing and carrying this component.
		/// </summary>
		public static CardInfoController Instance
		{
			get 
			{ 
				return GOHelper.FindSingle("Canvas/Container/InventoryContainer/CardInfo").GetComponent<CardInfoController>(); 
			}
		}
		
		/// <summary>
		/// Returns the card last passed to DisplayCard, or null before the first call.
		/// </summary>
		public IUserCard DisplayedCard
		{
			get { return _userCard; }
        }

        /// <summary>
        /// Reads activeInHierarchy of the inner container, not this object, so hiding the panel
        /// leaves the controller itself active. The value is also false when a parent is inactive,
        /// even if the container's own flag is set.
        /// </summary>
        public bool Visible
        {
            get { return _container.activeInHierarchy; }
            set
            {
                if( Visible != value )
                _container.SetActive( value );
            }
        }

        /// <summary>
        /// Raised only by Sell_Click. This panel does not sell the card itself; a subscriber does.
        /// </summary>
        public event EventHandler SellClick;
		/// <summary>
		/// Raised after an upgrade, evolution or point spend. In the progress-window paths it fires
		/// only when the completion callback reports no error.
		/// </summary>
		public event EventHandler CardChanged;
		
		#region Private members
		
		private IUserCard _userCard;
		/// <summary>
		/// Staged, uncommitted point allocations for the displayed hero. A missing key means zero.
		/// IncreaseAttribute keeps each value at or above 0 and keeps their total at or below
		/// PointsToSpend.
		/// </summary>
		private Dictionary<CardAttributes, int> _attrChanges = new Dictionary<CardAttributes, int>();
		
		/// <summary>
		/// The panel toggled by Visible. Awake finds every other reference below it or below
		/// _image.
		/// </summary>
		private GameObject _container;
		private GameObject _image;
		private GameObject _title;
		private GameObject _level;
		private GameObject _attack;
		private GameObject _defence;
		private GameObject _health;
		private GameObject _price;
		private GameObject _strength;
		private GameObject _intellect;
		private GameObject _agility;
		private GameObject _stamina;
		private GameObject _luck;
		
		private GameObject _abilities;
		private GameObject _abilitySample;
		
		private GameObject _attributesNormal;
		private GameObject _attributesHero;
		
		private GameObject _levelUpAttributeButtons;
        private GameObject _sellCard;
        private GameObject _points;
        private GameObject _cancelPoints;
        private GameObject _acceptPoints;
        private GameObject _experience;
        private GameObject _classIcon;
        private GameObject _raceIcon;
        private GameObject _experienceText;

        /// <summary>
        /// Merge-level pips are cumulative: a card at merge level 3 shows pips 1 to 3.
        /// </summary>
        private GameObject _mergeLevel1;
        private GameObject _mergeLevel2;
        private GameObject _mergeLevel3;
        private GameObject _mergeLevel4;

		#endregion
		
		/// <summary>
		/// Resolves every child once by a fixed relative path. Transform.Find returns null for a
		/// renamed or moved child, and the following .gameObject access then throws, so scene
		/// layout changes must be mirrored here.
		/// </summary>
		void Awake()
		{
			_container = this.gameObject.transform.Find("EnabledContainer").gameObject;
            _experience = _container.transform.Find("Experience").gameObject;
            _image = _container.transform.Find("Image").gameObject;
            _classIcon = _image.transform.Find("ClassIcon").gameObject;
            _raceIcon = _image.transform.Find("RaceIcon").gameObject;
            _mergeLevel1 = _image.transform.Find("MergeLevel/1").gameObject;
            _mergeLevel2 = _image.transform.Find("MergeLevel/2").gameObject;
            _mergeLevel3 = _image.transform.Find("MergeLevel/3").gameObject;
            _mergeLevel4 = _image.transform.Find("MergeLevel/4").gameObject;
			_title = _container.transform.Find("TitleImage").gameObject;
			_level = _container.transform.Find("LevelImage").gameObject;
			_attack = _container.transform.Find("AttributesNormal/AttackImageText").gameObject;
			_defence = _container.transform.Find("AttributesNormal/DefenceImageText").gameObject;
			_health = _container.transform.Find("AttributesNormal/HealthImageText").gameObject;
			_price = _container.transform.Find("AttributesNormal/PriceImageText").gameObject;
			
			_strength = _container.transform.Find("AttributesHero/StrengthImageText").gameObject;			
			_intellect = _container.transform.Find("AttributesHero/IntellectImageText").gameObject;
			_agility = _container.transform.Find("AttributesHero/AgilityImageText").gameObject;
			_stamina = _container.transform.Find("AttributesHero/StaminaImageText").gameObject;
			_luck = _container.transform.Find("AttributesHero/LuckImageText").gameObject;

			_abilities = _container.transform.Find("Abilities").gameObject;
			_abilitySample = _container.transform.Find("Abilities/AbilitySample").gameObject;
			// The sample is a template that UpdateAbilitiesContent clones once per ability. It is
			// hidden so it does not show as an ability itself, and each clone is re-enabled.
			_abilitySample.SetActive( false );
			
			_levelUpAttributeButtons = _container.transform.Find("LevelUpAttributesButtons").gameObject;
			
			_attributesNormal = _container.transform.Find("AttributesNormal").gameObject; 
			_attributesHero = _container.transform.Find("AttributesHero").gameObject;
			
			_sellCard = _container.transform.Find("SellCard").gameObject;
			
			_points = _container.transform.Find("PointsImage").gameObject;
			_cancelPoints = _container.transform.Find("CancelPoints").gameObject;
			_acceptPoints = _container.transform.Find("AcceptPoints").gameObject;
			_experienceText = _container.transform.Find("ExperienceText").gameObject;

			// Clicks are wired through the project's OnClick extension. Both handlers use
			// _userCard, so they expect DisplayCard to have run first.
			_abilities.OnClick(Abilities_Click);
			_image.OnClick(Card_Click);
		}
		
		/// <summary>
		/// Opens the ability details with the displayed card's ability ids.
		/// </summary>
		private void Abilities_Click(ControllerScreenEventArgs args)
		{
			AbilityDetailsContoller.Instance.Show( _userCard.AbilityIds );
		}
		
		/// <summary>
		/// The branch order matters. A non-hero at LocalLevel 10 with MaxLocalLevel 10 gets the
		/// max-level message, but the same card with EvolutionPending goes to the chooser, because
		/// the first test excludes pending evolutions. A hero with no pending evolution matches no
		/// branch, so its click does nothing.
		/// </summary>
		private void Card_Click(ControllerScreenEventArgs args)
		{
            if( !_userCard.Template.IsHero && _userCard.LocalLevel >= _userCard.Template.MaxLocalLevel && !_userCard.EvolutionPending )
			{
				MessageBox.Show( TranslationHelper.GetText("SceneInventory.MaximumLevelReached"), () => {} );
			}
			else if( _userCard.EvolutionPending )
			{
				// The confirm callback reads SelectedEvolution from the popup when it runs, so the
				// choice made in the chooser is what reaches LevelUp.
				PopupChooseEvolutionController.Instance.Show( _userCard, () => Evolve(_userCard, PopupChooseEvolutionController.Instance.SelectedEvolution) );
			}
			else if( !_userCard.Template.IsHero && _userCard.LocalLevel < _userCard.Template.MaxLocalLevel )
			{
				// For example, UpgradePrice 500 and Coins 300 give the not-enough-coins text with
				// {0}=300 and {1}=500. Coins equal to the price go on to the confirmation.
				if( _userCard.UpgradePrice > GameHelper.Current.Coins )
				{
					PopupOkCancelController.Instance.TextAlignment = TextAnchor.MiddleLeft;
					string mesg = string.Format( CultureInfo.InvariantCulture, TranslationHelper.GetText("SceneInventory.TrainNotEnoughCoins"), GameHelper.Current.Coins, _userCard.UpgradePrice); 
					MessageBox.Show( mesg, () => {} );
				}
				else
				{
					string mesg = string.Format( CultureInfo.InvariantCulture, TranslationHelper.GetText("SceneInventory.Upgrade"), _userCard.UpgradePrice);
					// Upgrade is reached only through the callback given to the Yes/No box, not
					// called directly here.
					MessageBox.Show( mesg, () => Upgrade(_userCard), MessageBoxButtons.YesNo );
				}
			}
		}
		
		/// <summary>
		/// In multiplayer, LevelUp runs as the progress window's work delegate, which returns null
		/// as its result. The completion callback gets the error e and result s, and redraws the
		/// card even when e is set so the panel shows the card's current state. Outside
		/// multiplayer, LevelUp runs inline and CardChanged is always raised.
		/// </summary>
		private void Evolve(IUserCard userCard, CardTemplate selectedEvolution)
		{
			if( GameHelper.IsMultiplayer )
			{
				ProgressWindowController.Instance.Show(
					() => { userCard.LevelUp(selectedEvolution); return null; },
					(e, s) =>
					{
						DisplayCard(userCard);
						if( e == null && CardChanged != null )
							CardChanged(this, EventArgs.Empty);
					},
					false);		
			}
			else
			{
				userCard.LevelUp(selectedEvolution);
				DisplayCard(_userCard);
				if( CardChanged != null )
					CardChanged(this, EventArgs.Empty);
			}
		}
		
		/// <summary>
		/// Unlike Evolve and AcceptPoints, this always goes through the progress window, whatever
		/// the game mode. CardChanged fires only when no error came back.
		/// </summary>
		private void Upgrade(IUserCard userCard)
		{
			ProgressWindowController.Instance.Show( 
			                                      () => { userCard.Upgrade(); return null; },
			                                      (e, s) =>
			                                      {
			                                      	DisplayCard(userCard);
			                                      	if( e == null && CardChanged != null )
			                                      		CardChanged(this, EventArgs.Empty);
			                                      },
			                                      false);		
		}
		
		/// <summary>
		/// The public entry point for showing a card. Clearing _attrChanges first is needed so
		/// points staged for a previous hero are never counted against, or applied to, this card.
		/// </summary>
		public void DisplayCard(IUserCard userCard)
		{
			_userCard = userCard;
			_attrChanges.Clear();

			if( userCard.Template.IsHero )
			{
				DisplayHeroCard( userCard );
				TutorialManager.Start( "InventoryHeroAttributesTutorial" );
			}
			else
			{
				DisplayNormalCard( userCard );
				TutorialManager.Start( "InventoryCardAttributesTutorial" );
			}
		}

        /// <summary>
        /// Hides every hero-only control (points, accept, cancel, level-up buttons) because the
        /// panel may last have shown a hero.
        /// </summary>
        private void DisplayNormalCard(IUserCard userCard)
        {
            _attributesHero.SetActive(false);
            _attributesNormal.SetActive(true);
            _sellCard.SetActive(true);
            _cancelPoints.SetActive(false);
            _acceptPoints.SetActive(false);
            _points.SetActive(false);
            _levelUpAttributeButtons.SetActive(false);

            _image.transform.Find("Rarity").GetComponent<Image>().sprite = ResourceHelper.GetCardRaritySprite(userCard.Rarity);
            _image.FindChild("Rarity/Text").GetComponent<Text>().text = ResourceHelper.GetRarityText(userCard.Rarity);
            UpdateCommonCardParts(_userCard);

            // The NewLevel marker is shared. For normal cards it marks a pending evolution; for
            // heroes RefreshHeroAttributesAndAbilities uses it for unspent points.
            if (userCard.EvolutionPending)
            {
                _image.transform.Find("NewLevel").gameObject.SetActive(true);
                TutorialManager.Start("EvolutionTutorial");
            }
            else
            {
                _image.transform.Find("NewLevel").gameObject.SetActive(false);
            }



            _title.SetChildText(userCard.Name);
            // Numbers use InvariantCulture so they look the same whatever the device locale.
            _level.SetChildText(userCard.LocalLevel.ToString(CultureInfo.InvariantCulture));
            _attack.SetChildText(userCard.GetAttributeValue(CardAttributes.Attack).ToString(CultureInfo.InvariantCulture));
            _defence.SetChildText(userCard.GetAttributeValue(CardAttributes.Defence).ToString(CultureInfo.InvariantCulture));
            _health.SetChildText(userCard.GetAttributeValue(CardAttributes.Health).ToString(CultureInfo.InvariantCulture));
            _price.SetChildText(userCard.SellPrice.ToString(CultureInfo.InvariantCulture));

            // Abilities are always shown for normal cards. Heroes hide them while points remain to
            // spend.
            _abilities.SetActive(true);
            UpdateAbilitiesContent(userCard);

            DisplayExperience(userCard);
        }

        /// <summary>
        /// Used by both layouts. new Material(source) makes a copy, so setting _MainTex changes
        /// only this Image and not others that share the source material. A fresh copy is made on
        /// each call.
        /// </summary>
        private void UpdateCommonCardParts(IUserCard userCard)
        {
            Material cardMaterial = new Material(_image.GetComponent<Image>().material);
            cardMaterial.SetTexture("_MainTex", ResourceHelper.GetCardTexture(userCard.Template));
            _image.GetComponent<Image>().material = cardMaterial;

            Material classMaterial = new Material(_classIcon.GetComponent<Image>().material);
            classMaterial.SetTexture("_MainTex", ResourceHelper.GetClassTexture(userCard.Template.CardClass));
            _classIcon.GetComponent<Image>().material = classMaterial;
            _classIcon.GetComponent<Image>().color = new Color(255f, 255f, 255f, 255f);

            Material raceMaterial = new Material(_raceIcon.GetComponent<Image>().material);
            raceMaterial.SetTexture("_MainTex", ResourceHelper.GetRaceTexture(userCard.Template.Race));
            _raceIcon.GetComponent<Image>().material = raceMaterial;
            _raceIcon.GetComponent<Image>().color = new Color(255f, 255f, 255f, 255f);

            // With MergeLevel 2, pips 1 and 2 show and 3 and 4 hide; 0 hides all of them.
            _mergeLevel1.SetActive(userCard.MergeLevel >= 1);
            _mergeLevel2.SetActive(userCard.MergeLevel >= 2);
            _mergeLevel3.SetActive(userCard.MergeLevel >= 3);
            _mergeLevel4.SetActive(userCard.MergeLevel >= 4);
        }

        /// <summary>
        /// Computes progress within the current level. At max level the defaults of 1 and 1 keep
        /// the bar full and show "1 / 1".
        /// </summary>
        private void DisplayExperience(IUserCard uc)
        {
            float fillAmount = 1f;

            int experienceInLevel = 1;
            int experienceMax = 1;

            if( uc.LocalLevel != uc.Template.MaxLocalLevel ) 
            {
                if (uc.Template.IsHero)
                {
                    experienceMax = CardTemplate.GetHeroExperienceForLevel(uc.LocalLevel + 1) - CardTemplate.GetHeroExperienceForLevel(uc.LocalLevel);
                    experienceInLevel = uc.Experience - CardTemplate.GetHeroExperienceForLevel(uc.LocalLevel);
                }
                else
                {
                    // Non-hero example: thresholds of 100 for the current level and 250 for the
                    // next, with Experience 180, give a max of 150 and an in-level of 80. The fill
                    // is then about 0.533 and the text "80 / 150".
                    experienceMax = CardTemplate.GetExperienceForLevel(uc.Template.GlobalLevel, uc.LocalLevel + 1, uc.Rarity, uc.Template.IsEvolved)
                                               - CardTemplate.GetExperienceForLevel(uc.Template.GlobalLevel, uc.LocalLevel, uc.Rarity, uc.Template.IsEvolved);
                    experienceInLevel = uc.Experience
                                               - CardTemplate.GetExperienceForLevel(uc.Template.GlobalLevel, uc.LocalLevel, uc.Rarity, uc.Template.IsEvolved);
                    // If Experience is below the current threshold, the shortfall is added to the
                    // span and progress clamps to zero. Experience 90 with the thresholds above
                    // gives an in-level of −10, so the max becomes 160 and the bar shows "0 /
                    // 160". The hero branch has no such clamp.
                    if (experienceInLevel < 0)
                    {
                        experienceMax -= experienceInLevel;
                        experienceInLevel = 0;
                    }
                }

            }

            // The fraction scales the bar's x axis directly; its y and z stay at 1.
            fillAmount = (float) experienceInLevel / experienceMax;
            _experience.transform.localScale = new Vector3(fillAmount, 1f, 1f);

            _experienceText.GetComponent<Text>().text = string.Format("{0} / {1}", experienceInLevel, experienceMax);
        }

        /// <summary>
        /// Rebuilds the ability icons. All previous clones are destroyed except the template. Unity
        /// defers Destroy to the end of the frame, so removing children while iterating them is
        /// allowed, and the old clones still exist for the rest of this frame.
        /// </summary>
        private void UpdateAbilitiesContent(IUserCard userCard)
        {
            foreach (Transform child in _abilities.transform)
            {
                if (child.gameObject != _abilitySample)
                {
                    Destroy(child.gameObject);
                }
            }

            foreach (int ability in userCard.AbilityIds)
            {
                // One clone is made per ability id; an empty list leaves only the hidden sample.
                GameObject abilityPrefab = Instantiate(_abilitySample);
                abilityPrefab.GetComponent<Image>().sprite = ResourceHelper.GetAbilitySprite(ability);
                abilityPrefab.SetActive(true);
                // worldPositionStays false makes the clone take its layout from the abilities
                // parent instead of keeping its world transform.
                abilityPrefab.transform.SetParent(_abilities.transform, false);
            }
        }
		
		/// <summary>
		/// Does not switch the normal and hero attribute groups itself;
		/// RefreshHeroAttributesAndAbilities does that. The raw attribute texts set below are then
		/// overwritten there with base value plus staged change, which is zero right after
		/// DisplayCard.
		/// </summary>
		private void DisplayHeroCard(IUserCard userCard)
		{
            _sellCard.SetActive(false);

            UpdateCommonCardParts(_userCard);
            UpdateAbilitiesContent(userCard);

            _image.transform.Find("Rarity").GetComponent<Image>().sprite = ResourceHelper.GetCardRaritySprite(userCard.Rarity);
            _image.FindChild("Rarity/Text").GetComponent<Text>().text = ResourceHelper.GetRarityText(userCard.Rarity);
			
			_title.SetChildText( userCard.Name );
			_level.SetChildText( userCard.LocalLevel.ToString(CultureInfo.InvariantCulture) );
			
			_strength.SetChildText( userCard.GetAttributeValue(CardAttributes.Strength).ToString( CultureInfo.InvariantCulture ) );
			_intellect.SetChildText( userCard.GetAttributeValue(CardAttributes.Intellect).ToString( CultureInfo.InvariantCulture ) );
			_agility.SetChildText( userCard.GetAttributeValue(CardAttributes.Agility).ToString( CultureInfo.InvariantCulture ) );
			_stamina.SetChildText( userCard.GetAttributeValue(CardAttributes.Stamina).ToString( CultureInfo.InvariantCulture ) );
			_luck.SetChildText( userCard.GetAttributeValue(CardAttributes.Luck).ToString( CultureInfo.InvariantCulture ) );

		    RefreshHeroAttributesAndAbilities(userCard);

            DisplayExperience(userCard);
		}

        /// <summary>
        /// Only forwards to SellClick subscribers.
        /// </summary>
        public void Sell_Click()
        {
            if (SellClick != null)
                SellClick(this, EventArgs.Empty);
        }

        /// <summary>
        /// Dispatches on the pressed button's GameObject name, so renaming a button makes it throw
        /// NotSupportedException. The combined strength/intellect button maps to the hero's primary
        /// attribute, taken from IsStrengthHero.
        /// </summary>
        public void LevelUpAttributes_Click(GameObject button)
		{
            switch(button.name)
            {
                case "StrengthOrIntellectPlus":
                    if (_userCard.Template.IsStrengthHero)
                        IncreaseAttribute(CardAttributes.Strength, 1);
                    else
                        IncreaseAttribute(CardAttributes.Intellect, 1);
                    break;
                case "StrengthOrIntellectMinus":
                    if (_userCard.Template.IsStrengthHero)
                        IncreaseAttribute(CardAttributes.Strength, -1);
                    else
                        IncreaseAttribute(CardAttributes.Intellect, -1);
                    break;
                case "AgilityPlus":
                    IncreaseAttribute(CardAttributes.Agility, 1);
                    break;
                case "AgilityMinus":
                    IncreaseAttribute(CardAttributes.Agility, -1);
                    break;
                case "StaminaPlus":
                    IncreaseAttribute(CardAttributes.Stamina, 1);
                    break;
                case "StaminaMinus":
                    IncreaseAttribute(CardAttributes.Stamina, -1);
                    break;
                case "LuckPlus":
                    IncreaseAttribute(CardAttributes.Luck, 1);
                    break;
                case "LuckMinus":
                    IncreaseAttribute(CardAttributes.Luck, -1);
                    break;
                default:
		            // IncreaseAttribute may also throw, but the refresh below disables any button
		            // whose step would fail, so those throws are not reached from the UI.
		            throw new NotSupportedException();
            }
			
			RefreshHeroAttributesAndAbilities(_userCard);
		}

        /// <summary>
        /// Redraws the hero panel from the card plus staged changes. Example: PointsToSpend 3 with
        /// Agility staged at 2. The points text shows 1 and agility shows its base plus 2.
        /// AgilityMinus is enabled, the plus buttons stay enabled (2 &lt; 3), and accept and cancel
        /// are enabled. One more plus brings the total to 3 and disables every plus button.
        /// </summary>
        private void RefreshHeroAttributesAndAbilities(IUserCard userCard)
        {
            if (userCard.PointsToSpend > 0)
            {
                _image.transform.Find("NewLevel").gameObject.SetActive(true);
                TutorialManager.Start("NewLevelTutorial");
            }
            else
            {
                _image.transform.Find("NewLevel").gameObject.SetActive(false);
            }

            _acceptPoints.SetActive(userCard.PointsToSpend > 0);
            _cancelPoints.SetActive(userCard.PointsToSpend > 0);
            _points.SetActive(userCard.PointsToSpend > 0);

            _attributesNormal.SetActive(false);
            _attributesHero.SetActive(true);

            // Remaining points are the card's unspent points minus the staged total.
            _points.SetChildText((userCard.PointsToSpend - _attrChanges.Values.Sum()).ToString(CultureInfo.InvariantCulture));
		
            // Atributi
            if (userCard.Template.IsStrengthHero)
            {
                // Only one of strength and intellect is shown: the one matching IsStrengthHero.
                // Its image is toggled together with its text.
                _strength.SetActive(true);
                _container.transform.Find("AttributesHero/StrengthImage").gameObject.SetActive(true);
                _intellect.SetActive(false);
                _container.transform.Find("AttributesHero/IntellectImage").gameObject.SetActive(false);
                _strength.SetChildText((userCard.GetAttributeValue(CardAttributes.Strength) + GetAttributeChange(CardAttributes.Strength)).ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                _strength.SetActive(false);
                _container.transform.Find("AttributesHero/StrengthImage").gameObject.SetActive(false);
                _intellect.SetActive(true);
                _container.transform.Find("AttributesHero/IntellectImage").gameObject.SetActive(true);
                _intellect.SetChildText((userCard.GetAttributeValue(CardAttributes.Intellect) + GetAttributeChange(CardAttributes.Intellect)).ToString(CultureInfo.InvariantCulture));
            }

            _agility.SetChildText((userCard.GetAttributeValue(CardAttributes.Agility) + GetAttributeChange(CardAttributes.Agility)).ToString(CultureInfo.InvariantCulture));
            _stamina.SetChildText((userCard.GetAttributeValue(CardAttributes.Stamina) + GetAttributeChange(CardAttributes.Stamina)).ToString(CultureInfo.InvariantCulture));
            _luck.SetChildText((userCard.GetAttributeValue(CardAttributes.Luck) + GetAttributeChange(CardAttributes.Luck)).ToString(CultureInfo.InvariantCulture));

            _levelUpAttributeButtons.SetActive(userCard.PointsToSpend > 0);

            // The ability strip and the level-up buttons are never active together: abilities show
            // only when no points remain.
            _abilities.SetActive(userCard.PointsToSpend == 0);
            if (userCard.PointsToSpend > 0)
            {
                // A minus button is enabled only when its attribute has something staged, so the
                // staged value never drops below zero.
                if (userCard.Template.IsStrengthHero)
                    _levelUpAttributeButtons.transform.Find("StrengthOrIntellectMinus").GetComponent<Button>().interactable = GetAttributeChange(CardAttributes.Strength) > 0;
                else
                    _levelUpAttributeButtons.transform.Find("StrengthOrIntellectMinus").GetComponent<Button>().interactable = GetAttributeChange(CardAttributes.Intellect) > 0;
                _levelUpAttributeButtons.transform.Find("AgilityMinus").GetComponent<Button>().interactable = GetAttributeChange(CardAttributes.Agility) > 0;
                _levelUpAttributeButtons.transform.Find("StaminaMinus").GetComponent<Button>().interactable = GetAttributeChange(CardAttributes.Stamina) > 0;
                _levelUpAttributeButtons.transform.Find("LuckMinus").GetComponent<Button>().interactable = GetAttributeChange(CardAttributes.Luck) > 0;

                bool morePoints = _attrChanges.Values.Sum() < userCard.PointsToSpend;
                _levelUpAttributeButtons.transform.Find("StrengthOrIntellectPlus").GetComponent<Button>().interactable = morePoints;
                _levelUpAttributeButtons.transform.Find("AgilityPlus").GetComponent<Button>().interactable = morePoints;
                _levelUpAttributeButtons.transform.Find("StaminaPlus").GetComponent<Button>().interactable = morePoints;
                _levelUpAttributeButtons.transform.Find("LuckPlus").GetComponent<Button>().interactable = morePoints;
            }

            // Accept and cancel need at least one staged point. When PointsToSpend is 0 they are
            // hidden anyway.
            _acceptPoints.GetComponent<Button>().interactable = _attrChanges.Values.Sum() > 0;
            _cancelPoints.GetComponent<Button>().interactable = _attrChanges.Values.Sum() > 0;
        }

        /// <summary>
        /// Returns 0 for an attribute never staged, because TryGetValue leaves the out value at its
        /// default.
        /// </summary>
        private int GetAttributeChange(CardAttributes attr)
		{
			int value;
			_attrChanges.TryGetValue(attr, out value);
			return value;
		}
		
		/// <summary>
		/// Adds the key with 0 first so the lookups below work, then checks before changing
		/// anything. Example: staged {Agility:1, Luck:2} with PointsToSpend 3. Adding +1 Stamina
		/// gives 3+1=4 &gt; 3 and throws. Adding −1 Stamina gives 0−1 &lt; 0 and also throws. A key
		/// added before a throw stays at 0, which counts the same as missing.
		/// </summary>
		private void IncreaseAttribute(CardAttributes attr, int value)
		{
			if( !_attrChanges.ContainsKey(attr) )
			    _attrChanges.Add(attr, 0);
			
            if( value + _attrChanges[attr] < 0 )
                throw new ArgumentException("Nothing to decrease.");

            if( _attrChanges.Values.Sum() + value > _userCard.PointsToSpend )
				throw new ArgumentException("No more points to spend.");

            _attrChanges[attr] = _attrChanges[attr] + value;
		}
		
		/// <summary>
		/// Discards the staged points only; the card itself is unchanged.
		/// </summary>
		public void CancelPoints_Click()
		{
			_attrChanges.Clear();
			RefreshHeroAttributesAndAbilities(_userCard);
		}
		
		public void AcceptPoints_Click()
		{
			AcceptPoints();
		}
		
		/// <summary>
		/// Only positive entries are sent, so an attribute raised and lowered back to 0 is left
		/// out. The Where filter is lazy and is evaluated when SpendPoints enumerates it. In
		/// multiplayer the staged points are cleared only on success, so after an error they remain
		/// and can be accepted again.
		/// </summary>
		private void AcceptPoints()
		{
			if( GameHelper.IsMultiplayer )
			{
				ProgressWindowController.Instance.Show(
					() => { _userCard.SpendPoints(_attrChanges.Where(p=>p.Value > 0)); return null; },
					(e, s) =>
					{
						if( e == null )
						{
							_attrChanges.Clear();
							RefreshHeroAttributesAndAbilities(_userCard);
							if( CardChanged != null )
								CardChanged(this, EventArgs.Empty);
						}
					},
					false);
			}
			else
			{
				_userCard.SpendPoints(_attrChanges.Where(p=>p.Value > 0));
				_attrChanges.Clear();
				RefreshHeroAttributesAndAbilities(_userCard);
				if( CardChanged != null )
					CardChanged(this, EventArgs.Empty);
			}
		}
		
		/// <summary>
		/// These five public handlers each pass a fixed attribute to HeroAttributeClick.
		/// </summary>
		public void HeroStregth_Click()
		{
			HeroAttributeClick( CardAttributes.Strength );
		}

        public void HeroIntellect_Click()
		{
            HeroAttributeClick( CardAttributes.Intellect );
		}

        public void HeroAgility_Click()
		{
			HeroAttributeClick( CardAttributes.Agility );
		}

        public void HeroStamina_Click()
		{
			HeroAttributeClick( CardAttributes.Stamina );
		}

		public void HeroLuck_Click()
		{
			HeroAttributeClick( CardAttributes.Luck );
		}
		
		/// <summary>
		/// Builds an info text: the attribute's description, then two lines for each gain it
		/// grants, the gain per point and the card's current value of the gained attribute.
		/// </summary>
		private void HeroAttributeClick(CardAttributes target)
		{
			StringBuilder sb = new StringBuilder();
			CardAttribute targetAttr = GameHelper.Current.CardAttributes.GetById( target );
			sb.AppendLine(targetAttr.Description);
			
			foreach(HeroAttributeGain gains in AttributeValueCalculator.GetGainsPerPoint(_userCard.Template.CardClass, target)) 
			{
				string extra = string.Empty;
                CardAttribute gainAttr = GameHelper.Current.CardAttributes.GetById( gains.CardAttribute );
				float gainsValue = gains.Value;
				float actualValue = AttributeValueCalculator.GetAttributeValue(gains.CardAttribute, _userCard.Template.CardClass, _userCard);
				// These two are fractions, so both numbers are shown as percentages. For example,
				// a gain of 0.005 shows as "+0.5%" and a current value of 0.12 as "12%".
				if( gains.CardAttribute == CardAttributes.CriticalChances || gains.CardAttribute == CardAttributes.RegenerateMana )
				{
					gainsValue *= 100;
					actualValue *= 100;
					extra = "%";
				}
					
				// The format always shows a sign, with at most two decimals: 1.256 becomes
				// "+1.26". A zero uses the first section and shows "+0".
				string mesg = string.Format(CultureInfo.InvariantCulture, "\t- {0} {1:+0.##;-0.##}{2} {3}", gainAttr.Name, gainsValue, extra, 
                    TranslationHelper.GetText("SceneInventory.AttributePerPoint"));
				sb.AppendLine(mesg);
				
				// The current value is wrapped in a Unity rich-text color tag, so it shows in
				// yellow.
				mesg = string.Format(CultureInfo.InvariantCulture, "\t<color=#FFFF00FF>{0} {1:0.##;-0.##}{2}</color>", TranslationHelper.GetText("SceneInventory.AttributeCurrent"), actualValue, extra);
				sb.AppendLine(mesg);
			}

			PopupOkCancelController.Instance.TextAlignment = TextAnchor.MiddleLeft;
			MessageBox.Show(sb.ToString());
		}
	}
}
