/*
 * Runs the end-of-battle result popup. Start caches the child objects under "EnabledContainer",
 * routes both the blocker and the continue button to LeaveScene, and hides the container, so Start
 * has to run before Show can use those fields. Show writes the base and bonus rewards, picks the
 * defeat or victory header, attaches the share handlers, and then reveals the container and the
 * win/lose animation. Leaving loads either the multiplayer scene or the global map, depending on
 * GameHelper.IsMultiplayer.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.Scenes.Loading;
using Assets.Scripts.UnityHelpers;
using CardGame.BattleEngine;
using CardGame.ClientBll.Common;
using CardGame.SharedClientServer;
using UnityEngine;
using UnityEngine.UI;
using Debug = CardGame.BattleGrid.DebugHelper;

namespace Assets.Scripts.Scenes.Battle
{
	public class PopupWinLoseController : MonoBehaviour
	{
		private bool _attemptToNavigate;
		private GameObject _container, _epxText, _goldText, _bonusExpText, _bonusGoldText, _bonusExpImage, _bonusGoldImage, _bonusContainer, _bonusCard, _headerText, _fbShare, _twitterShare;
		/// <summary>
		/// Base of the tweet-intent address. Share appends the query string to it.
		/// </summary>
		private const string _address = "http://twitter.com/intent/tweet";
	    public Material redRing;
	    public GameObject winLoseAnimation;

		/// <summary>
		/// Each access searches the scene with FindObjectOfType, which gives null when no active
		/// instance exists.
		/// </summary>
		public static PopupWinLoseController Instance
		{
			get { return FindObjectOfType<PopupWinLoseController>(); }
		}

		private void Start()
		{
			_container = gameObject.transform.Find("EnabledContainer").gameObject;
			_headerText = _container.transform.Find("Panel/WinLoseText").gameObject;
			_epxText = _container.transform.Find("Panel/HorizontalLayout/ExperienceOrGold/ExpText").gameObject;
			_goldText = _container.transform.Find("Panel/HorizontalLayout/ExperienceOrGold/CoinText").gameObject;
			_bonusContainer = _container.transform.Find("Panel/HorizontalLayout/Bonus").gameObject;
			_bonusExpText = _bonusContainer.transform.Find("ExperienceOrGold/ExpText").gameObject;
			_bonusGoldText = _bonusContainer.transform.Find("ExperienceOrGold/CoinText").gameObject;
			_bonusExpImage = _bonusContainer.transform.Find("ExperienceOrGold/ExpImage").gameObject;
			_bonusGoldImage = _bonusContainer.transform.Find("ExperienceOrGold/CoinImage").gameObject;
			_bonusCard = _bonusContainer.transform.Find("BonusCard").gameObject;
			_fbShare=_container.transform.Find("Panel/FBShare").gameObject;
			_twitterShare=_container.transform.Find("Panel/TwitterShare").gameObject;

			_container.FindChild("Blocker").OnClick(Blocker_Clicked);
			_container.FindChild("Panel/btnContinue").OnClick(Continue_Click);
			_container.SetActive(false);
			RewardVideoAdController.SetMarkerExpired();
		}

		public void Show(BattleReward reward)
		{
			_epxText.SetText(reward.Experience.ToString());
			_goldText.SetText(reward.Coins.ToString());
			ShowBonus(reward);
		    // The result is judged for GameHelper.Current. On defeat the animation's particle
		    // material becomes redRing; on victory it keeps whatever material it already has.
		    if (!SceneHelper.Battle.IsWinner(GameHelper.Current))
		    {
		        _headerText.SetText(TranslationHelper.GetText("SceneBattle.Defeat"));
                winLoseAnimation.GetComponent<ParticleSystemRenderer>().material = redRing;
            }
		    else
		    {
		        // A quest is marked completed only when one is set, and BattleMainQuestDifficulty
		        // must then hold a value, because reading .Value on an empty nullable throws.
		        if(SceneHelper.BattleMainQuest!=null)
		        SceneHelper.BattleMainQuest.MarkCompleted(SceneHelper.BattleMainQuestDifficulty.Value);
		        _headerText.SetText(TranslationHelper.GetText("SceneBattle.Victory"));
            }

		    // The lambdas capture this reward, and the shared figures are totals: Coins 50 plus
		    // BonusCoins 20 reports 70 gold. Android is given one store link and every other
		    // platform the other.
		    _fbShare.GetComponent<Button>().onClick.AddListener(()=>
		    {
                FBHelper.FeedShare(new Uri(Application.platform != RuntimePlatform.Android ? "https://www.microsoft.com/en-us/store/p/your-app/STORE_APP_ID" : "https://play.google.com/store/apps/details?id=com.example.app"), string.Format("Just beat level in \"Azedeem: End of Era!\" and received {0} gold and {1} experience!", reward.Coins + reward.BonusCoins, reward.Experience + reward.BonusExperience));
		    });
            _twitterShare.GetComponent<Button>().onClick.AddListener(() =>
            {
                // No accounts are passed for "related", and the language is fixed to "en".
                Share(string.Format("Just beat level in \"Azedeem: End of Era!\" and received {0} gold and {1} experience!", reward.Coins + reward.BonusCoins, reward.Experience + reward.BonusExperience), Application.platform != RuntimePlatform.Android ? "https://www.microsoft.com/en-us/store/p/your-app/STORE_APP_ID" : "https://play.google.com/store/apps/details?id=com.example.app", null, "en");
            });
            _container.SetActive(true);
		    winLoseAnimation.SetActive(true);

        }

		private void Share(string text, string url, string related, string lang = "en")
		{
			Application.OpenURL(_address +
			                    "?text=" + WWW.EscapeURL(text) +
			                    "&url=" + WWW.EscapeURL(url) +
			                    "&related=" + WWW.EscapeURL(related) + // twitter users to suggest following
			                    "&lang=" + WWW.EscapeURL(lang)); // language for button and comments
		}

		/// <summary>
		/// None hides the whole bonus section. Otherwise the card is shown for the SilverCard and
		/// GoldCard types, the experience image and text only for Experience, and the gold image
		/// and text only for Gold.
		/// </summary>
		private void ShowBonus(BattleReward reward)
		{
			BattleRewardBonusType bonus = reward.BonusType;
			if (bonus == BattleRewardBonusType.None)
			{
				_bonusContainer.SetActive(false);
				return;
			}

			_bonusCard.SetActive(bonus == BattleRewardBonusType.SilverCard || bonus == BattleRewardBonusType.GoldCard);
			_bonusExpImage.SetActive(bonus == BattleRewardBonusType.Experience);
			_bonusExpText.SetActive(bonus == BattleRewardBonusType.Experience);
			_bonusGoldImage.SetActive(bonus == BattleRewardBonusType.Gold);
			_bonusGoldText.SetActive(bonus == BattleRewardBonusType.Gold);
			// Both texts are written whether or not they are visible. The experience figure adds
			// the rested bonus, so BonusExperience 30 and RestedExperianceBonus 10 show "40".
			_bonusExpText.SetText((reward.BonusExperience+reward.RestedExperianceBonus).ToString());
			_bonusGoldText.SetText(reward.BonusCoins.ToString());

			// A bonus card wins over a bonus ability. If neither is set, the image keeps its
			// previous sprite.
			if (reward.BonusCard != null)
				_bonusCard.GetComponent<Image>().sprite = ResourceHelper.GetCardSprite(reward.BonusCard);
			else if (reward.BonusAbility != null)
				_bonusCard.GetComponent<Image>().sprite = ResourceHelper.GetConsumableAbilityCardSprite(reward.BonusAbility.Id);
		}

		public void Blocker_Clicked(ControllerScreenEventArgs eventArgs)
		{
			LeaveScene();
		}
		public void Continue_Click(ControllerScreenEventArgs eventArgs)
		{
			LeaveScene();
		}

		private void LeaveScene()
		{
			if (GameHelper.IsMultiplayer)
			{
				LoadingController.LoadScene(ScenesAzedeem.Multiplayer);
			}
			else
			{
				LoadingController.LoadScene(ScenesAzedeem.GlobalMap);
			}
		}
	}
}
