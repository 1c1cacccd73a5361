/*
 * Shows a rate-the-app prompt and remembers the player's answer in two PlayerPrefs entries: a
 * reviewed flag and a UTC time before which no prompt may appear. ShowIfNeded is the static entry
 * point. It checks the tutorial, the flag and the time, then finds or instantiates the prompt
 * canvas, initializes it and activates its container. Each button hides the container and writes
 * one entry. RateNow and RatedAlready set the flag, which ends all further prompts, while
 * RateLater, the blocker and a swipe move the time forward.
 */
using Assets.Scripts.Tutorial;
using Assets.Scripts.UnityHelpers;
using System;
using System.Globalization;
using UnityEngine;

namespace Assets.Scripts.Common
{
    public class PopUpReviewConntroller : MonoBehaviour
    {
        /// <summary>
        /// Added to UtcNow in RateLater_Click, so a Later at 10:00 UTC keeps the prompt away until
        /// 10:00 UTC 48 hours on.
        /// </summary>
        private const int _laterMinutes = 2880;//minutes in two days
        private const int _firstDelay = 60;

        /// <summary>
        /// Initialize can be reached twice, once from ShowIfNeded right after Instantiate and again
        /// from Start, so this flag keeps the handlers from being wired a second time.
        /// </summary>
        private bool _initialized;
        private GameObject _container;

        /// <summary>
        /// Only the exact string "true" counts; a missing key, which GetString reads as an empty
        /// string, reads as not reviewed.
        /// </summary>
        private static bool AlreadyReviewed
        {
            get { return PlayerPrefs.GetString("Review.AlreadyReviewed") == "true"; }
            set
            {
                PlayerPrefs.SetString("Review.AlreadyReviewed", !value ? "false" : "true");
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// The getter can write. On the first read with nothing stored it saves now plus 15
        /// minutes, so a fresh install cannot be prompted within 15 minutes of the first check.
        /// </summary>
        private static DateTime DoNotAskBefore
        {
            get
            {
                if (string.IsNullOrEmpty(PlayerPrefs.GetString("Review.DoNotAskBefore")))
                    DoNotAskBefore = DateTime.UtcNow.AddMinutes(15);
                // The format and invariant culture must match the setter's, or the stored text
                // would not parse back. The parsed value is not marked as UTC, but DateTime
                // comparison ignores Kind, so it still compares correctly with UtcNow.
                return DateTime.ParseExact(PlayerPrefs.GetString("Review.DoNotAskBefore"), "yyyy.MM.dd HH:mm:ss",
                    CultureInfo.InvariantCulture);
            }
            set
            {
                PlayerPrefs.SetString("Review.DoNotAskBefore", value.ToString("yyyy.MM.dd HH:mm:ss", CultureInfo.InvariantCulture));
                PlayerPrefs.Save();
            }
        }

        private void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
            if (_initialized)
                return;

            // Every button below is looked up relative to this container, and showing or hiding
            // the prompt is just toggling it.
            _container = gameObject.transform.Find("PoupReview/EnabledContainer").gameObject;

            // A swipe while the prompt shows is treated as "Later", which pushes the next prompt
            // back by the full delay.
            if (VericalSwipePanel.Instance != null)
                VericalSwipePanel.Instance.Toggle +=
                    (s, e) => { if (_container.activeSelf) RateLater_Click(null); };

            // A click on Blocker counts as Later, not as a dismissal that would allow an immediate
            // re-prompt.
            _container.FindChild("Blocker").OnClick(RateLater_Click);
            _container.FindChild("Back/ButtonContainer/RatedAlready").OnClick(RatedAlready_Click);
            _container.FindChild("Back/ButtonContainer/RateNow").OnClick(RateNow_Click);
            _container.FindChild("Back/RateLater").OnClick(RateLater_Click);

            // Kept hidden until ShowCore; clicks cannot reach the buttons before then.
            _container.SetActive(false);
            _initialized = true;
        }

        public static void ShowIfNeded()
        {
            // All three checks must pass. An active tutorial, a prior answer or a future
            // DoNotAskBefore each return without touching the scene.
            if (TutorialManager.ActiveTutorial != null || AlreadyReviewed || DoNotAskBefore > DateTime.UtcNow)
                return;
            // An existing prompt in the scene is reused. Otherwise Initialize is called directly,
            // because Start will not have run yet and ShowCore needs _container.
            var popupReview = FindObjectOfType<PopUpReviewConntroller>();
            if (popupReview == null)
            {
                var prefab = Resources.Load<GameObject>("Windows/PoupReviewCanvas");
                var prefabInstance = Instantiate(prefab);
                popupReview = prefabInstance.GetComponent<PopUpReviewConntroller>();
                popupReview.Initialize();
            }
            popupReview.ShowCore();
        }

        private void ShowCore()
        {
            _container.SetActive(true);
        }

        private void RateNow_Click(ControllerScreenEventArgs args)
        {
            // The flag is saved before the redirect, so the prompt stays suppressed whatever
            // happens during the store visit.
            AlreadyReviewed = true;
            _container.SetActive(false);
            ReviewHelper.RedirectToReview();
        }

        private void RateLater_Click(ControllerScreenEventArgs args)
        {
            // Overwrites any earlier time rather than extending it. The args are unused, which is
            // why the swipe handler can pass null.
            DoNotAskBefore = DateTime.UtcNow.AddMinutes(_laterMinutes);
            _container.SetActive(false);
        }

        private void RatedAlready_Click(ControllerScreenEventArgs args)
        {
            AlreadyReviewed = true;
            _container.SetActive(false);
        }
    }
}
