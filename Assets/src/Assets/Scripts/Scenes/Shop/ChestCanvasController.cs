/*
 * Shows a chest purchase as a row of face-down cards. Show resets the cards for a purchase type,
 * and a card click sends the purchase with that card's index to the server. The cards then flip to
 * reveal the returned chest's items. The picked card flips first and also fills the reward panel;
 * after half a second the other cards flip together. _isPurchasing blocks card and background
 * clicks from the first pick until Show is called again, and the reward panel's continue button
 * closes the canvas.
 */
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using CardGame.BattleEngine;
using CardGame.SharedClientServer;
using CardGame.SharedClientServer.ChestItems;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.Shop
{
    public class ChestCanvasController : MonoBehaviour
    {
        /// <summary>
        /// Innstance runs FindObjectOfType on every access; nothing is cached.
        /// </summary>
        public static ChestCanvasController Innstance => FindObjectOfType<ChestCanvasController>();

        /// <summary>
        /// Choice cards, in child order of "Choices". A card's name is parsed as the index sent to
        /// the server, and that same index is used into this list, so names must match child order
        /// starting at 0.
        /// </summary>
        private List<GameObject> _choices = new List<GameObject>();

        private GameObject _ec;

        private GameObject _afterPurchaseBlocker;
        private GameObject _rewardImage;
        private GameObject _rewardDescription;
        private GameObject _detailedRarity;
        private GameObject _afterPurchaseContinueButton;

        /// <summary>
        /// True from a pick until the next Show. A failed purchase closes the canvas but leaves
        /// this true, and only Show clears it.
        /// </summary>
        private bool _isPurchasing;

        private PurchaseType _purchaseType;

        private void Awake()
        {
            _ec = gameObject.FindChild("EnabledContainer");
            _ec.FindChild("Blocker").OnClick(Blocker_Click);

            _afterPurchaseBlocker = _ec.FindChild("AfterPurchaseBlocker");
            _afterPurchaseContinueButton = _afterPurchaseBlocker.FindChild("EnabledContainer/Background/ContinueButton");
            _rewardDescription = _afterPurchaseBlocker.FindChild("EnabledContainer/Background/Text");
            _rewardImage = _afterPurchaseBlocker.FindChild("EnabledContainer/Background/Image");
            _detailedRarity = _rewardImage.FindChild("Rarity");
            // Continue hides the whole canvas, reward panel included.
            _afterPurchaseContinueButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                _ec.SetActive(false);
            });

            var choices = _ec.FindChild("Choices");
            foreach (var child in choices.GetChidren())
            {
                child.OnClick(Choice_Click);

                _choices.Add(child);
            }

            _ec.SetActive(false);
        }

        public void Show(PurchaseType chestPurchase)
        {
            // Without clearing _isPurchasing here, the cards of a reopened chest would ignore
            // clicks.
            _isPurchasing = false;

            _afterPurchaseBlocker.SetActive(false);

            _purchaseType = chestPurchase;

            // Cards flipped in an earlier purchase are turned back to 0° face-down with rarity
            // hidden. The flip animation relies on 0° as its starting angle.
            foreach (var go in _choices)
            {
                go.transform.eulerAngles = new Vector3(0, 0, 0);
                go.FindChild("Face").SetActive(false);
                go.FindChild("Rarity").SetActive(false);
            }

            _ec.SetActive(true);
        }

        private void Blocker_Click(ControllerScreenEventArgs args)
        {
            // Clicks outside the cards close the canvas only before a card is picked.
            if (_isPurchasing)
                return;
            _ec.SetActive(false);
        }

        private void Choice_Click(ControllerScreenEventArgs args)
        {
            if (_isPurchasing)
                return;
            // Convert.ToInt32 throws on a card name that is not a number.
            ChoicePicked(System.Convert.ToInt32(args.SubscribedTo.name));
        }

        public void ChoicePicked(int index)
        {
            // Set before the server call, so a second click during the request is ignored.
            _isPurchasing = true;

            ProgressWindowController.Instance.Show(
                () =>
                {
                    // The chest returned here reaches the callback as s.
                    return GameHelper.Current.PurchaseChest(_purchaseType, index);
                }
                , (e, s) =>
                {
                    // On failure the canvas just closes; no coins are refreshed and nothing flips.
                    if (e != null)
                    {
                        _ec.SetActive(false);
                        return;
                    }

                    // Both coin displays are refreshed. MPProductsController.RefreshCoins reads a
                    // static field that is set in that controller's Awake.
                    SPProductsController.RefreshCoins();
                    MPProductsController.RefreshCoins();

                    // s is cast to Chest, and the picked index decides which card flips first.
                    StartCoroutine(CardAnimuation_Coroutine((Chest)s, index));
                }
                , false);
        }

        private IEnumerator CardAnimuation_Coroutine(Chest chest, int choice)
        {
            try
            {
                // The picked card flips alone and, with isChoice, also fills the reward panel.
                foreach (var i in CardAnimateRotation(chest, new[] { choice }, isChoice: true))
                    yield return i;

                yield return new WaitForSeconds(0.5f);

                // Then the remaining cards flip together; for example, choice 2 flips cards 0, 1,
                // 3 and 4. This fixes the row at five cards.
                foreach (var i in CardAnimateRotation(chest, new[] { 0, 1, 2, 3, 4 }.Where(i => i != choice)))
                    yield return i;
            }
            finally
            {
                // The reward panel appears when the flips end. It also appears if an exception
                // escapes the animation, such as NotSupportedException for an unknown item type.
                _afterPurchaseBlocker.SetActive(true);
            }
        }

        /// <summary>
        /// Flips the given cards in lockstep, one degree per frame, using the first card's angle
        /// for all of them. From 0° it takes about 90 frames to reach edge-on. The faces are then
        /// swapped in, and rotation continues past 180° before every card is set to exactly 180°.
        /// </summary>
        private IEnumerable CardAnimateRotation(Chest chest, IEnumerable<int> choices, bool isChoice = false)
        {
            var choicesArr = choices.ToArray();

            // All cards in choicesArr start at the same angle and turn together, so the first
            // card's angle stands for all of them.
            var firstCardGO = _choices[choicesArr[0]];

            while (firstCardGO.transform.eulerAngles.y < 90)
            {
                foreach (var i in choicesArr)
                {
                    _choices[i].transform.Rotate(new Vector3(0, 1, 0));
                }
                yield return null;
            }

            // Faces are set while the cards are edge-on at 90°, so the switch from back to face is
            // not seen.
            foreach (var i in choicesArr)
            {
                var cardGO = _choices[i];

                var face = cardGO.FindChild("Face");
                face.SetActive(true);
                var chestItemIndex = i;
                if (i == 5)
                    chestItemIndex = 1;
                // The card's index selects which chest item it shows.
                var item = chest.GetItem(chestItemIndex);

                switch (item.Type)
                {
                    case ChestItemTypes.Coins:
                        var coinsItem = (CoinsChestItem)item;
                        // Coin rewards always show the same shop coin image, and the reward text
                        // is formatted with the coin count.
                        var coinsTexture = Resources.Load<Texture2D>("Shop/ShopCoin");
                        var coinsSprite = Sprite.Create(coinsTexture, new Rect(0, 0, coinsTexture.width, coinsTexture.height), new Vector2(0.5f, 0.5f));
                        face.GetComponent<Image>().sprite = coinsSprite;
                        if (isChoice)
                        {
                            // Detailed rarity belongs only to card rewards, so it is hidden for
                            // coins and spells.
                            _detailedRarity.SetActive(false);
                            _rewardImage.GetComponent<Image>().sprite = coinsSprite;
                            _rewardDescription.GetComponent<Text>().text = string.Format(TranslationHelper.GetText("Shop.CoinsPack"), coinsItem.Coins);
                        }

                        break;
                    case ChestItemTypes.Spells:
                        var spellItem = (SpellsChestItem)item;

                        Texture2D spellsTexture;
                        // A random spell pack shows a pack image whose path is built from the
                        // hero's card class. A fixed spell reward shows its first ability's card.
                        if (spellItem.IsRandom)
                            spellsTexture = ResourceHelper.GetTexture("Shop/" + GameHelper.Current.UserCards.Hero.Template.CardClass + "MagicPack");
                        else
                            spellsTexture = ResourceHelper.GetConsumableAbilityCardTexture(spellItem.FirstAbilityId);

                        var spellsSprite = Sprite.Create(spellsTexture, new Rect(0, 0, spellsTexture.width, spellsTexture.height), new Vector2(0.5f, 0.5f));
                        face.GetComponent<Image>().sprite = spellsSprite;
                        if (isChoice)
                        {
                            _detailedRarity.SetActive(false);
                            _rewardImage.GetComponent<Image>().sprite = spellsSprite;
                            if (spellItem.IsRandom)
                                _rewardDescription.GetComponent<Text>().text = string.Format(TranslationHelper.GetText("Shop.SpellPack"), spellItem.Count);
                            else
                                _rewardDescription.GetComponent<Text>().text = string.Format(TranslationHelper.GetText("Shop.CardsReward"), spellItem.Count, GameHelper.Current.Abilities.GetById(spellItem.FirstAbilityId).Name);
                        }

                        break;
                    case ChestItemTypes.Card:
                        var cardItem = (CardChestItem)item;
                        var cardTexture = ResourceHelper.GetCardTexture(cardItem.Template);
                        var cardSprite = Sprite.Create(cardTexture, new Rect(0, 0, cardTexture.width, cardTexture.height), new Vector2(0.5f, 0.5f));
                        face.GetComponent<Image>().sprite = cardSprite;

                        // Card rewards also show a rarity badge on the card itself, and with
                        // isChoice on the reward panel as well.
                        var rarity = cardGO.FindChild("Rarity");
                        rarity.SetActive(true);
                        rarity.GetComponent<Image>().sprite = ResourceHelper.GetCardRaritySprite(cardItem.Rarity);
                        rarity.FindChild("Text").GetComponent<Text>().text = ResourceHelper.GetRarityText(cardItem.Rarity);
                        if (isChoice)
                        {
                            _detailedRarity.SetActive(true);
                            _detailedRarity.GetComponent<Image>().sprite = ResourceHelper.GetCardRaritySprite(cardItem.Rarity);
                            _detailedRarity.FindChild("Text").GetComponent<Text>().text = ResourceHelper.GetRarityText(cardItem.Rarity);
                            _rewardImage.GetComponent<Image>().sprite = cardSprite;
                            _rewardDescription.GetComponent<Text>().text = string.Format(TranslationHelper.GetText("Shop.RewardIs"), GameHelper.Current.CardTemplates.GetById(cardItem.Template.Id).Name);
                        }

                        break;
                    default:
                        // An unknown item type throws, which stops the animation mid-flip.
                        throw new System.NotSupportedException();
                }
            }

            // The check is <= 180, so rotation goes past 180°; at one degree per step it stops
            // just over, around 181°.
            while (firstCardGO.transform.eulerAngles.y <= 180)
            {
                foreach (var i in choicesArr)
                {
                    _choices[i].transform.Rotate(new Vector3(0, 1, 0));
                }
                yield return null;
            }

            // Snaps every card to exactly 180°, removing that overshoot.
            foreach (var i in choicesArr)
            {
                _choices[i].transform.eulerAngles = new Vector3(0, 180, 0);
            }
        }
    }
}
