/*
 * Drives the multiplayer lobby screen: it shows the player's stats, a top-50 leaderboard and a
 * chat channel, and starts or stops the search for a battle. Start looks up the UI objects once
 * and logs in if there is no current player. It then runs two loops: the UpdateView coroutine
 * refreshes the stats every 2 seconds, and a separate thread fetches the leaderboard every 10
 * seconds. Chat and leaderboard results are passed to ThreadHelper.Invoke before they touch the
 * view. The static InstanceId counter and the _destoryed flag stop that work once this screen is
 * replaced or destroyed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Assets.Scripts.UnityHelpers;
using Assets.Scripts.Common;
using Assets.Scripts.Scenes.Loading;
using CardGame.ClientBll.Common;
using CardGame.ClientBll.Multiplayer;
using CardGame.SharedClientServer.ServerOperations;
using DalsaNia.BasicClientServices;
using DalsaNia.CommonTypes;
using CardGame.SharedClientServer;

namespace Assets.Scripts.Scenes.Multiplayer
{
    class MultuplayerContoller : MonoBehaviour
    {
        /// <summary>
        /// Bumped in Awake and again in OnDestroy. A leaderboard thread keeps running only while
        /// the value matches the one it captured. For example, the first screen's Awake makes it 1
        /// and its thread captures 1; OnDestroy makes it 2 and that loop ends.
        /// </summary>
        public static int InstanceId { get; private set; }
        /// <summary>
        /// Number of chat lines kept when UpdateView trims the chat after it grows past 300
        /// children.
        /// </summary>
        private const int _chatMessageLimit = 200;
        GameObject _leaderboardItemContainer;
        GameObject _heroNameText;
        GameObject _winDrawLossText;
        GameObject _ratingPositionText;
        GameObject _ratingPeriodEndInText;
        GameObject _coinsText;
        GameObject _heroExperienceBar;
        GameObject _heroExperienceText;
        GameObject _nextBattleText;
        GameObject _chatSampleItem;
        GameObject _chatMessageText;
        GameObject _chatContent;
        GameObject _restedText;
        Chat _chat;
        /// <summary>
        /// Set in OnDestroy so that chat callbacks arriving later do nothing.
        /// </summary>
        bool _destoryed;
        /// <summary>
        /// Set when a search starts, and used for the elapsed-seconds counter on the battle button.
        /// </summary>
        DateTime _searchingFrom = DateTime.MinValue;

        /// <summary>
        /// The 50 reusable leaderboard rows: the scene's Position_0 plus 49 clones made in Start.
        /// </summary>
        private List<GameObject> _topItems = new List<GameObject>();

        private void Awake()
        {
            InstanceId++;
        }

        private void Start()
        {
            SoundHelper.PlayBackGroundGroup("Battle");

            var rootCanvas = GameObject.Find("Canvas");

            var topSection = GOHelper.Find(rootCanvas, "Background/PersonalStatistics").First();
            _heroNameText = GOHelper.Find(topSection, "HeroNameContainer/Text").First();
            _winDrawLossText = GOHelper.Find(topSection, "BattleStatsTextContainer/Text").First();
            _ratingPositionText = GOHelper.Find(topSection, "RatingStatsTextContainer/Text").First();
            _ratingPeriodEndInText = GOHelper.Find(topSection, "TimerTextContainer/Text").First();
            _coinsText = GOHelper.Find(topSection, "CurrencyTextContainer/Text").First();
            _heroExperienceBar = GOHelper.Find(topSection, "ExperienceContainer/Experience").First();
            _heroExperienceText = GOHelper.Find(topSection, "ExperienceContainer/Text").First();
            _nextBattleText = GOHelper.Find(topSection, "NextBattleButton/Text").First();
            _restedText = GOHelper.Find(topSection, "RestBonusTextContainer/Text").First();
            var goldTransactionsInfo = GOHelper.Find(topSection, "GoldTransactionInfo").First();

            _leaderboardItemContainer = GOHelper.Find("LeaderboardCanvas/RatingContainer/LeaderBoardScrollView/Viewport/Content").First();
            // Entries beyond the 50 prepared rows are never shown.
            var sampleItem = GOHelper.Find(_leaderboardItemContainer, "Position_0").First();
            sampleItem.SetChildText(TranslationHelper.GetText("Multiplayer.Loading"));
            _topItems.Add(sampleItem);
            for (int i = 1; i < 50; i++)
            {
                var item = Instantiate(sampleItem);
                item.transform.SetParent(sampleItem.transform.parent, false);
                item.SetActive(false);
                _topItems.Add(item);
            }

            _chatContent = GOHelper.Find("ChatCanvas/ChatContainer/Scroll/Content").First();
            _chatSampleItem = GOHelper.Find(_chatContent, "Item").First();
            // Moving the template out of the content keeps it from being counted or destroyed when
            // old chat lines are trimmed.
            _chatSampleItem.transform.SetParent(rootCanvas.transform, false);
            _chatSampleItem.SetActive(false);

            _chatMessageText = GOHelper.Find("ChatCanvas/ChatContainer/InputContainer/Text").First();

            topSection.FindChild("NextBattleButton").OnClick(NextBattle_Click);
            goldTransactionsInfo.OnClick(Info_Click);
            GOHelper.Find("ChatCanvas/ChatContainer/SendButton").First().OnClick(Send_Click);

            InputHelper.RegisterForHelperInput(_chatMessageText);

            // The chat and the stats wait for CurrentMP, so until the login sets it, UpdateView
            // only keeps polling.
            if (GameHelper.CurrentMP == null)
                RegisterController.Instance.Login();
            StartCoroutine(UpdateView());

            // Copied into a local so the thread holds this screen's id rather than reading the
            // static counter, which changes later.
            var instanceId = InstanceId;
            Cpdr.Get<DalsaNia.CommonTypes.CpdrDependencies.IThreading>().CreateThread(() =>
                LeaderBoardRefresh(instanceId));
        }

        private void Send_Click(ControllerScreenEventArgs args)
        {
            string text;
            // The message may sit in an InputField or in a plain Text, depending on which
            // component is present and enabled. The same check decides which one is cleared below.
            if (_chatMessageText.GetComponent<InputField>() != null && _chatMessageText.GetComponent<InputField>().enabled)
            {
                text = _chatMessageText.GetComponent<InputField>().text;
            }
            else
            {
                text = _chatMessageText.GetComponent<Text>().text;
            }

            // Nothing is sent before the login has made the player and the chat.
            if (String.IsNullOrEmpty(text) || _chat == null || GameHelper.CurrentMP == null)
                return;

            // The line is shown at once with no id and no time, since a null date formats as
            // empty. The GameObject travels with the send as its tag, so Chat_MessagePosted can
            // fill in the server's id and timestamp later.
            var item = AddChatMessageToView(null, null, text, GameHelper.CurrentMP.ClientTG.GetUserById(GameHelper.CurrentMP.ClientTG.Id));
            _chat.Send(ChatChannels.Azedeem, text, item);

            if (_chatMessageText.GetComponent<InputField>() != null && _chatMessageText.GetComponent<InputField>().enabled)
            {
                _chatMessageText.GetComponent<InputField>().text = string.Empty;
            }
            else
            {
                _chatMessageText.GetComponent<Text>().text = string.Empty;
            }
        }

        /// <summary>
        /// Clones the hidden chat template under the chat content. Server messages use their id as
        /// the object name; a null id keeps the clone's default name.
        /// </summary>
        private GameObject AddChatMessageToView(long? id, DateTime? dateTime, string text, UserTG user)
        {
            var message = GetChatMessageText(dateTime, text, user);
            var item = Instantiate(_chatSampleItem);
            item.SetActive(true);
            if (id != null)
                item.name = id.ToString();
            item.transform.SetParent(_chatContent.transform, false);

            item.SetText(message);
            return item;
        }
        /// <summary>
        /// Builds a two-line rich-text entry: a bold header with the local time and the sender,
        /// then the message text. The sender is coloured 9ACD32 for the current player and FFA500
        /// for everyone else. Names longer than 12 characters are cut to 12 plus "...", so a
        /// 15-character name shows as its first 12 characters followed by "...".
        /// </summary>
        private static string GetChatMessageText(DateTime? dateTime, string text, UserTG user)
        {
            var messageText = new StringBuilder();
            var userName = user.Name;
            if (userName.Length > 12)
                userName = userName.Substring(0, 12) + "...";

            if (dateTime != null)
            dateTime = dateTime.Value.ToLocalTime();

            if (user.Id == GameHelper.CurrentMP.Id)
            {
                messageText.AppendFormat(CultureInfo.InvariantCulture, "<b><color=#00FFFF>{0:dd.MM.yyyy HH:mm:ss}</color> <color=#9ACD32>{1}</color></b>",
                    dateTime, userName);
            }
            else
            {
                messageText.AppendFormat(CultureInfo.InvariantCulture, "<b><color=#00FFFF>{0:dd.MM.yyyy HH:mm:ss}</color> <color=#FFA500>{1}</color></b>",
                    dateTime, userName);
            }
            messageText.AppendLine();
            messageText.Append(text);

            return messageText.ToString();
        }

        private void Info_Click(ControllerScreenEventArgs args)
        {
            PopupInfoController.Instance.Show();
        }

        private void NextBattle_Click(ControllerScreenEventArgs args)
        {
            if (GameHelper.CurrentMP == null)
                return;
            // A player with no cards in hand is asked whether to open the Inventory scene.
            // Answering yes loads that scene, and no search starts.
            if (GameHelper.CurrentMP.GetInHandCards().Count() == 0)
            {
                MessageBox.Show(TranslationHelper.GetText("SceneMultiplayer.NoHeroInFormation"),
                    () => { LoadingController.LoadScene(ScenesAzedeem.Inventory); }, MessageBoxButtons.YesNo);
                return;
            }

            // The button toggles the search: None starts it and records the start time, and
            // Searching stops it. Found changes nothing here, because DisplayNextBattleText below
            // loads the battle.
            switch (GameHelper.CurrentMP.SearchState)
            {
                case BattleSearchState.None:
                    GameHelper.CurrentMP.SearchBattle();
                    _searchingFrom = DateTime.UtcNow;
                    break;
                case BattleSearchState.Searching:
                    GameHelper.CurrentMP.StopSearchingBattle();
                    break;
                case BattleSearchState.Found:
                    break;
            }

            DisplayNextBattleText();
        }

        private void DisplayNextBattleText()
        {
            switch (GameHelper.CurrentMP.SearchState)
            {
                case BattleSearchState.None:
                    _nextBattleText.SetText(TranslationHelper.GetText("SceneMultiplayer.NextBattle"));
                    break;
                case BattleSearchState.Searching:
                    // The elapsed seconds are appended directly to the translated text. Under one
                    // second nothing is added, so at 7 seconds the label reads the translated text
                    // followed by "7".
                    var timeSpan = DateTime.UtcNow.Subtract(_searchingFrom);
                    var seconds = string.Empty;
                    if ((int)timeSpan.TotalSeconds > 0) seconds = ((int)timeSpan.TotalSeconds).ToString();

                    _nextBattleText.SetText(TranslationHelper.GetText("Multiplayer.Searching") + seconds);
                    break;
                // Both the click and the 2 second poll join here; GetBattle ends the Found state, so
                // the battle is loaded once.
                case BattleSearchState.Found:
                    _nextBattleText.SetText(TranslationHelper.GetText("Multiplayer.Joining"));
                    SceneHelper.LoadBattleMP(GameHelper.CurrentMP.GetBattle());
                    break;
            }
        }

        /// <summary>
        /// Loops for as long as the coroutine runs, waiting 2 seconds at the start of each pass.
        /// The chat is created lazily on the first pass that finds a player. It joins the channel
        /// with its history, whose messages arrive through Chat_NewMessagesArrived.
        /// </summary>
        private IEnumerator UpdateView()
        {
            while (true)
            {
                yield return new WaitForSeconds(2f);
                if (GameHelper.CurrentMP == null) continue;

                if (_chat == null)
                {
                    _chat = Chat.Create(GameHelper.CurrentMP.ClientTG);
                    _chat.NewMessagesArrived += Chat_NewMessagesArrived;
                    _chat.MessagePosted += Chat_MessagePosted;
                    _chat.JoinChannel(ChatChannels.Azedeem, withHistory: true);
                }

                DisplayNextBattleText();

                _heroNameText.SetText(GameHelper.CurrentMP.Name);
                var winDrawLossText = string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}",
                    GameHelper.CurrentMP.BattlesWon, GameHelper.CurrentMP.BattlesDraw, GameHelper.CurrentMP.BattlesLost);
                _winDrawLossText.SetText(winDrawLossText);
                _restedText.SetText(GameHelper.CurrentMP.RemainingRestedBattles.ToString());

                SetNextRewardAtText();

                _coinsText.SetText(GameHelper.CurrentMP.Coins.ToString());

                var hero = GameHelper.CurrentMP.UserCards.Hero;
                // At the hero's maximum level both values stay 1, which shows "1/1" and a full
                // bar.
                int experience = 1;
                int experienceNextLevel = 1;
                if (hero.LocalLevel < hero.Template.MaxLocalLevel)
                {
                    // Progress is measured within the current level. For example, with thresholds
                    // of 100 for this level and 250 for the next, and 160 experience, the text
                    // reads "60/150" and the bar's x scale is 0.4.
                    experience = hero.Experience - CardTemplate.GetHeroExperienceForLevel(hero.LocalLevel);
                    experienceNextLevel = CardTemplate.GetHeroExperienceForLevel(hero.LocalLevel + 1) - CardTemplate.GetHeroExperienceForLevel(hero.LocalLevel);
                }
                _heroExperienceText.SetText(string.Format(CultureInfo.InvariantCulture, "{0}/{1}", experience, experienceNextLevel));
                _heroExperienceBar.transform.localScale = new Vector3((float)experience / (float)experienceNextLevel, 1, 1);

                // Trimming happens only past 300 children and then cuts back to the newest 200.
                // With 301 children, the oldest 101 are destroyed. Destroy is deferred, so the
                // indices stay valid inside the loop.
                if (_chatContent.transform.childCount > 300)
                {
                    for (int i = 0, childLenth = _chatContent.transform.childCount - _chatMessageLimit; i < childLenth; i++)
                    {
                        Destroy(_chatContent.transform.GetChild(i).gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the time until NextRewardAt, or "NA" once it has passed. Hours are floored, so
        /// 1.09 hours left shows "1h 5m 3s". Because TotalHours is positive for any time still
        /// left, 45 seconds shows "0h 0m 45s".
        /// </summary>
        private void SetNextRewardAtText()
        {
            string nextRewardAtString = "NA";
            var nextRewardAt = GameHelper.CurrentMP.NextRewardAt.ToLocalTime();
            if (DateTime.Now < nextRewardAt)
            {
                var ts = nextRewardAt.Subtract(DateTime.Now);
                var timeString = new List<string>();
                if (ts.TotalHours > 0) timeString.Add((int)Math.Floor(ts.TotalHours) + "h");
                if (ts.TotalHours > 0 || ts.Minutes > 0) timeString.Add(ts.Minutes + "m");
                timeString.Add(ts.Seconds + "s");

                nextRewardAtString = string.Join(" ", timeString.ToArray());
            }

            _ratingPeriodEndInText.SetText(nextRewardAtString);
        }

        /// <summary>
        /// Runs on its own thread and fetches the leaderboard every 10 seconds until InstanceId
        /// moves on. Because the check comes after the sleep, the loop may run one more fetch after
        /// the screen is gone. ThreadAbortException is rethrown so an abort ends the thread. Any
        /// other error is logged and the loop tries again.
        /// </summary>
        private void LeaderBoardRefresh(int instanceId)
        {
            while (InstanceId == instanceId)
            {
                try
                {
                    if (GameHelper.CurrentMP != null)
                    {
                        var leaderBoard = GameHelper.CurrentMP.GetLeaderBoard();
                        ThreadHelper.Invoke(() =>
                        {
                            // Checked again because the screen may have been replaced between the
                            // fetch and this callback.
                            if (InstanceId == instanceId)
                                UpdateLeaderboard(leaderBoard);
                        });
                    }
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (System.Exception ex)
                {
                    Cpdr.Logger.LogError(ex);
                }

                Cpdr.Get<DalsaNia.CommonTypes.CpdrDependencies.IThreading>().Sleep(10000);
            }
        }

        void UpdateLeaderboard(LeaderBoard leaderBoard)
        {
            // Shows the rating as an integer and a 1-based position, so position 0 shows as 1. A
            // negative position shows "NA".
            var playerPosition = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", ((Int32)leaderBoard.Rating).ToString(), leaderBoard.Position >= 0 ? (leaderBoard.Position + 1).ToString() : "NA");
            _ratingPositionText.SetText(playerPosition);


            var rows = leaderBoard.Entries.ToArray();
            // Rows without an entry are hidden instead of being destroyed, so the next refresh can
            // reuse them.
            for (int i = 0; i < _topItems.Count; i++)
            {
                _topItems[i].SetActive(rows.Length > i);
                if (rows.Length <= i)
                    continue;

                var name = rows[i].User.Name;
                if (name.Length > 19)
                    name = name.Substring(0, 19) + "...";

                string sampleText;
                if (rows[i].User.Id == GameHelper.CurrentMP.Id)
                {
                    sampleText = string.Format(CultureInfo.InvariantCulture, "<color=#00FFFF>{0}</color>. <color=#9ACD32>{1}</color> {2}",
                        i + 1, name, rows[i].Rating);
                }
                else
                {
                    sampleText = string.Format(CultureInfo.InvariantCulture, "<color=#00FFFF>{0}</color>. <color=#FFA500>{1}</color> {2}",
                        i + 1, name, rows[i].Rating);
                }

                _topItems[i].SetChildText(sampleText);
            }

            var unityTransform = _leaderboardItemContainer.transform as RectTransform;
            // Content height is 50 units per entry, so 12 entries make it 600.
            unityTransform.sizeDelta = new Vector2(unityTransform.sizeDelta.x, rows.Length * 50);
        }

        /// <summary>
        /// Completes a line that Send_Click added earlier: it rewrites the text with the server's
        /// time and sets the object's name to the message id.
        /// </summary>
        private void Chat_MessagePosted(ChatMessagePosted chatMessage)
        {
            ThreadHelper.Invoke(() =>
            {
                if (_destoryed)
                    return;

                var item = (GameObject)chatMessage.Tag;
                item.SetText(GetChatMessageText(chatMessage.CreatedAt, chatMessage.Text, chatMessage.Sender));
                item.name = chatMessage.Id.ToString();
            });
        }
        private void Chat_NewMessagesArrived(ChatMessage chatMessage)
        {
            ThreadHelper.Invoke(() =>
            {
                if (_destoryed)
                    return;
                AddChatMessageToView(chatMessage.Id, chatMessage.CreatedAt, chatMessage.Text, chatMessage.Sender);
            });
        }

        /// <summary>
        /// Bumping InstanceId ends the leaderboard thread, and the flag makes pending chat
        /// callbacks return. The chat leaves the channel before it is disposed.
        /// </summary>
        private void OnDestroy()
        {
            _destoryed = true;
            InstanceId = InstanceId + 1;
            if (_chat != null)
            {
                _chat.LeaveChannel(ChatChannels.Azedeem);
                _chat.Dispose();
            }

        }
    }
}
