/*
 * Plays Unity Ads rewarded videos and keeps expiry timestamps in PlayerPrefs. Show runs only when
 * an ad is ready. It tags the request with the multiplayer game id or a stored per-install id, and
 * maps the Unity result so that only Finished counts as rewardable. The result is passed back
 * through ThreadHelper.Invoke. In multiplayer, a progress window refreshes the game before the
 * caller's callback runs. In single player, the reward is granted first.
 */
using System;
using System.Globalization;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using UnityEngine;
using UnityEngine.Advertisements;

namespace Assets.Scripts.Ads
{
    internal static class AdTimerHelper
    {
        public static void SetMarkerExpired(string mark)
        {
            // Stores a time one second in the past, so IsMarkExpired reports the mark as already
            // elapsed.
            PlayerPrefs.SetString("AdTimer.Mark." + mark, DateTime.UtcNow.AddSeconds(-1.0).ToString("yyyy.MM.dd HH:mm:ss", CultureInfo.InvariantCulture));
            PlayerPrefs.Save();
        }

        public static bool IsMarkExpired(string mark)
        {
            string markValue = PlayerPrefs.GetString("AdTimer.Mark." + mark);
            if (string.IsNullOrEmpty(markValue))
            {
                return true;
            }
            DateTime t;
            // A missing, empty or unparsable value counts as expired. The parsed value carries no
            // time zone and is compared against UtcNow, which matches because the setters write
            // UTC.
            return !DateTime.TryParseExact(markValue, "yyyy.MM.dd HH:mm:ss", CultureInfo.InvariantCulture,
                       DateTimeStyles.None, out t) || DateTime.UtcNow > t;
        }

        public static void SetMarker(string mark, int duration)
        {
            // duration is in minutes: SetMarker(mark, 30) at 12:00:00 UTC stores 12:30:00 of the
            // same day.
            var timeSpan = TimeSpan.FromMinutes((double) duration);
            PlayerPrefs.SetString("AdTimer.Mark." + mark,
                DateTime.UtcNow.Add(timeSpan).ToString("yyyy.MM.dd HH:mm:ss", CultureInfo.InvariantCulture));
            PlayerPrefs.Save();
        }
    }

    public static class RewardVideoAd
    {
        private static bool IsAdPlaying { get; set; }

        public static void Init()
        {
        }

        public static bool IsReady() => Advertisement.IsReady();

        public static void Show(Action<MyAddWrapperShowResult> callback)
        {
            if (!IsReady())
            {
                // Callers must check IsReady first, because an unready ad throws and the callback
                // never runs.
                throw new InvalidOperationException();
            }
            ShowOptions options = new ShowOptions
            {
                resultCallback = result =>
                {
                    // Clears the flag before the callback for every result, not only finished
                    // ones.
                    IsAdPlaying = false;
                    ExecuteCallback(callback, ConvertUnityShowResult(result));
                },
                gamerSid = !GameHelper.IsMultiplayer ? GetSPAdsUserId() : GameHelper.CurrentMP.Id.ToString()
            };
            IsAdPlaying = true;
            Advertisement.Show(null, options);
        }

        private static MyAddWrapperShowResult ConvertUnityShowResult(ShowResult unityResult)
        {
            if (unityResult == ShowResult.Finished)
            {
                return MyAddWrapperShowResult.RewardableCompleted;
            }
            return MyAddWrapperShowResult.Other;
        }

        private static string GetSPAdsUserId()
        {
            // The id is created once and persisted, so an install keeps the same user id across
            // sessions.
            string text = PlayerPrefs.GetString("Ads.InstallationId");
            if (string.IsNullOrEmpty(text))
            {
                text = Guid.NewGuid().ToString();
                PlayerPrefs.SetString("Ads.InstallationId", text);
                PlayerPrefs.Save();
            }
            return "sp" + text;
        }

        private static void ExecuteCallback(Action<MyAddWrapperShowResult> callback, MyAddWrapperShowResult result)
        {
            ThreadHelper.Invoke(delegate()
            {
                if (GameHelper.IsMultiplayer)
                {
                    // The caller's callback is handed to the progress window to run after the
                    // refresh, not immediately.
                    ProgressWindowController.Instance.Show(() => { GameHelper.CurrentMP.Refresh(); },
                        (e, o) => { callback(result); });
                }
                else
                {
                    try
                    {
                        if (result == MyAddWrapperShowResult.RewardableCompleted)
                        {
                            // The single-player reward is applied only for a finished ad, and
                            // before the caller hears the result.
                            GameHelper.CurrentSP.RewardAdView();
                        }
                        callback(result);
                        return;
                    }
                    catch (Exception ex)
                    {
                        // An exception from the reward or the callback is shown, and the callback
                        // then runs from the message box handler.
                        MessageBox.Show("Error: " + ex.Message, delegate() { callback(result); },
                            MessageBoxButtons.Ok, true);
                        return;
                    }
                }
            });
        }
    }
}
