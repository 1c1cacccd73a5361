/*
 * Drives the battle scene from a battle engine and turns player input into engine calls. A worker
 * loop started in Start polls the battle for changes. It hands each change to a handler on the
 * main thread, then waits for that handler and any animation it returns before taking the next
 * change. Card clicks, ability selection and end-turn clicks are ignored while the end-turn
 * progress is shown. Otherwise they apply the chosen ability and switch the UI back into waiting.
 * The _destroyed flag, set when the component is destroyed, stops the worker loop and skips
 * handlers still queued for the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using CardGame.BattleEngine;
using CardGame.BattleEngine.BattleAbilities.Features;
using CardGame.BattleEngine.BattleUnitAbilities;
using CardGame.BattleEngine.Changes;
using CardGame.SharedClientServer;
using Assets.Scripts.UnityHelpers;
using Assets.Scripts.Common;
using Assets.Scripts.Tutorial;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.CpdrDependencies;
using Quaternion = UnityEngine.Quaternion;

namespace Assets.Scripts.Scenes.Battle
{
    public partial class BattleController : MonoBehaviour
    {
        /// <summary>
        /// A handler may return an IAsyncResult for work it started, such as an animation;
        /// BattleUpdaterInvoke waits up to 5 seconds on it, and null means there is nothing to wait
        /// for.
        /// </summary>
        private delegate IAsyncResult BattleChangeHandler(IBattleChange change);

        private GameObject _backGround;
        private GameObject _battleName;
        private IBattle _battle;
        /// <summary>
        /// Handlers for the same change type run in order: the one here first, then the one in
        /// _changeHandlersAfterWait, so hit numbers appear only after the cast animation has
        /// finished.
        /// </summary>
        private Dictionary<BattleChangeTypes, BattleChangeHandler> _changeHandlers = new Dictionary<BattleChangeTypes, BattleChangeHandler>();
        private Dictionary<BattleChangeTypes, BattleChangeHandler> _changeHandlersAfterWait = new Dictionary<BattleChangeTypes, BattleChangeHandler>();
        /// <summary>
        /// Blocks the worker thread until the handler it marshalled to the main thread has
        /// returned.
        /// </summary>
        private ManualResetEvent _battleMre = new ManualResetEvent(false);
        /// <summary>
        /// While the end-turn progress is shown, the input handlers return early. Start turns it
        /// on, so input stays blocked until PrepareForUserMove clears it on the player's first
        /// turn.
        /// </summary>
        private bool IsWaitingForTurn
        {
            get
            {
                return EndTurnController.Instance.ShowProgress;
            }
        }
        /// <summary>
        /// True between choosing an ability and either picking its target or cancelling;
        /// Card_Clicked acts only while it is set.
        /// </summary>
        private bool _waitingForAbilityTarget = false;
        /// <summary>
        /// Keeps RearrangeCards to a single run, since swapping the card positions a second time
        /// would put them back.
        /// </summary>
        private bool _cardsRearranged;
        /// <summary>
        /// The weather description window is shown only for the first full-info change that carries
        /// a weather effect.
        /// </summary>
        private bool _weatherInfoWasShown;
        private GameObject _weatherEffects;
        /// <summary>
        /// Lets ConsumeAbilities run once, even though both leaving the scene and finishing the
        /// battle call it.
        /// </summary>
        private bool _abilitiesConsumed;
        private bool _destroyed;

        /// <summary>
        /// Awake runs before Start, so both handler tables are filled before Start queues
        /// BattleUpdater. AbilityOrInfoAction is the only type that has a handler in both tables.
        /// </summary>
        private void Awake()
        {
            _changeHandlers.Add(BattleChangeTypes.AbilityOrInfoAction, BattleChange_AbilityOrInfoAction);
            _changeHandlers.Add(BattleChangeTypes.FullInfo, BattleChange_Fullinfo);
            _changeHandlers.Add(BattleChangeTypes.NextTurn, BattleChange_NextTurn);
            _changeHandlers.Add(BattleChangeTypes.UnitChange, BattleChange_UnitChange);
            _changeHandlersAfterWait.Add(BattleChangeTypes.AbilityOrInfoAction, BattleChange_AbilityOrInfoAction_AfterWait);
        }
        void Start()
        {
            SoundHelper.PlayBackGroundGroup("Battle");
            _backGround = gameObject.transform.parent.Find("BackGround").gameObject;
            _battleName = GOHelper.FindSingle(gameObject.transform.parent.gameObject, "CardContainer/BattlePanel/Top/BattleName");
            _weatherEffects = GOHelper.FindSingle("World/WeatherEffects");
            _battleName.SetActive(false);
            VericalSwipePanel.Instance.Navigating += VerticalSwipePanel_Navigating;
            AdjustToScreenResolution();
            // The layout is recomputed whenever the aspect ratio changes, not only once at start.
            ScreenEventHelper.AspectRationChanged += () =>
            {
                AdjustToScreenResolution();
            };

            var endTurnGameObject = GOHelper.FindSingle("World/CardContainer/EndTurn");
            endTurnGameObject.OnClick(CardEndTurn_Click);

            var backGroundGO = GOHelper.FindSingle("World/BackGround");
            backGroundGO.OnClick(Background_Click);
            foreach (var card in CardController.GetAll())
            {
                card.Clicked += Card_Clicked;
            }

            CardAbilitiesController.Instance.SelectionChanged += Ability_SelectionChanged;
            CardAbilitiesController.Instance.LongPress += Ability_LongPress;

            _battle = SceneHelper.Battle;
            foreach (var c in CardController.GetAll())
            {
                c.Synchronize(null);
            }

            // Blocks input from the start; the first turn that belongs to the player clears this
            // in PrepareForUserMove.
            EndTurnController.Instance.ShowProgress = true;
            TutorialManager.Start("BattleTutorial");
            // The update loop runs off the main thread; all scene work it causes goes through
            // ThreadHelper.Invoke.
            Cpdr.Get<IThreading>().QueueWorkItem(BattleUpdater);
        }

        /// <summary>
        /// Leaving the scene is held until the player confirms. Only the Yes callback consumes
        /// abilities (single-player), disposes the battle in multiplayer, and then lets navigation
        /// continue.
        /// </summary>
        private void VerticalSwipePanel_Navigating(object sender, VericalSwipePanelNavigateEventArgs e)
        {
            e.MarkAsNavigateWithContinue();
            MessageBox.Show(TranslationHelper.GetText("SceneBattle.NavigateFromScene"),
                 () =>
                 {
                     ConsumeAbilities();
                     if (GameHelper.IsMultiplayer)
                         _battle.Dispose();

                     VericalSwipePanel.Instance.ContinueNavigating();
                 }, MessageBoxButtons.YesNo);
        }

        /// <summary>
        /// A click on empty background cancels target picking, re-enables every card and clears the
        /// ability selection.
        /// </summary>
        void Background_Click(ControllerScreenEventArgs args)
        {
            WaitForAbilityTarget(null);
            CardAbilitiesController.Instance.SelectedAbility = null;
        }

        private void CardEndTurn_Click(ControllerScreenEventArgs args)
        {
            if (IsWaitingForTurn)
                return;

            CardEndTurn();
        }
        /// <summary>
        /// The UI is switched to waiting before the engine is told, so no further input is accepted
        /// while the turn ends.
        /// </summary>
        private void CardEndTurn()
        {
            CardEndTurnGui();
            _battle.EndTurn();
        }
        /// <summary>
        /// Puts the UI into the waiting state without calling the engine. It leaves target mode,
        /// shows the progress so IsWaitingForTurn blocks input, and hides the ability panel, since
        /// UpdateAbilities(null) deactivates it. It also hides the turn timer and clears the
        /// highlights on every card.
        /// </summary>
        private void CardEndTurnGui()
        {
            WaitForAbilityTarget(null);
            EndTurnController.Instance.ShowProgress = true;
            CardAbilitiesController.Instance.UpdateAbilities(null);

            TimerEndOfTurnController.Instance.Hide();
            foreach (var card in CardController.GetAll())
            {
                card.SelectedAlt = card.Selected = false;
            }
        }

        private void Ability_LongPress(object sender, EventArgs e)
        {
            if (IsWaitingForTurn)
                return;

            var abilityController = (CardAbilityController)sender;
            // The tooltip sits at a fixed x and z but takes the ability button's y, so it lines up
            // with the pressed row.
            var position = new Vector3(-14.2f, abilityController.transform.position.y,
                                       -4.6f);
            PopupAbilityTooltipWindowController.Instance.Show(abilityController.Ability, position);
        }

        private void Ability_SelectionChanged(object sender, EventArgs e)
        {
            if (IsWaitingForTurn)
                return;

            WaitForAbilityTarget(CardAbilitiesController.Instance.SelectedAbility);
        }

        /// <summary>
        /// A null ability leaves target mode and enables every card. An ability that needs a target
        /// enables only the cards whose positions are among its targets. For example, with targets
        /// at 2 and 5, only those two cards stay clickable. An ability with no target is applied at
        /// once with a null target, and the turn ends.
        /// </summary>
        private void WaitForAbilityTarget(IBattleUnitAbility ability)
        {
            _waitingForAbilityTarget = ability != null;

            if (ability == null)
            {
                foreach (var cardController in CardController.GetAll())
                {
                    cardController.Enabled = true;
                }
            }
            else
            {
                // The panel offers only IActiveBattleAbility abilities, so the cast matches what
                // the player can select.
                var activeBattleAbility = ability.BattleAbility as IActiveBattleAbility;
                if (activeBattleAbility.RequiresTarget)
                {
                    var availableTargets = activeBattleAbility.GetTargets(ability.BattleUnit)
                        .Select(t => t.Position)
                        .ToArray();
                    foreach (var cardController in CardController.GetAll())
                    {
                        cardController.Enabled = availableTargets.Contains(cardController.Position);
                    }
                }
                else
                {
                    _battle.ChangeUnitAbility(ability, null);

                    CardEndTurnGui();
                    // In multiplayer only the UI is switched to waiting here; the engine is not
                    // asked to end the turn.
                    if (!GameHelper.IsMultiplayer)
                        _battle.EndTurn();
                }
            }
        }

        /// <summary>
        /// A click counts only in target mode and only on an enabled card. The selected ability is
        /// then applied to the unit at that card's position, and the turn ends the same way as for
        /// an ability without a target.
        /// </summary>
        private void Card_Clicked(object sender, EventArgs args)
        {
            if (IsWaitingForTurn)
                return;

            if (_waitingForAbilityTarget)
            {
                var cc = (CardController)sender;
                if (cc.Enabled)
                {

                    _battle.ChangeUnitAbility(CardAbilitiesController.Instance.SelectedAbility,
                                              _battle.GetUnitByPostion(cc.Position));
                    WaitForAbilityTarget(null);

                    CardEndTurnGui();
                    if (!GameHelper.IsMultiplayer)
                        _battle.EndTurn();
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread and polls every 100 ms until the scene is destroyed. Changes
        /// are copied into an array before dispatching, and each one blocks the loop until its
        /// handlers and animations have finished. While the battle is Stopped, the state check is
        /// queued to the main thread on every pass.
        /// </summary>
        private void BattleUpdater()
        {
            while (!_destroyed)
            {
                var changes = _battle.GetChanges().ToArray();
                foreach (var change in changes)
                {
                    if (_changeHandlers.ContainsKey(change.TypeId))
                    {
                        BattleUpdaterInvoke(change, _changeHandlers[change.TypeId]);
                    }
                    if (_changeHandlersAfterWait.ContainsKey(change.TypeId))
                    {
                        BattleUpdaterInvoke(change, _changeHandlersAfterWait[change.TypeId]);
                    }
                }

                if (_battle.State == BattleState.Stopped)
                    ThreadHelper.Invoke(() => { CheckBattleState(_battle.State, BattleResult.None); });

                Cpdr.Get<IThreading>().Sleep(100);
            }
        }

        /// <summary>
        /// Resets the event, runs the handler on the main thread, and waits for the finally block
        /// to set the event. The event is set even when the handler throws or is skipped after
        /// destroy, so the worker cannot hang there. Exceptions are logged rather than rethrown, so
        /// the loop keeps going. The returned result, written on the main thread, is read only
        /// after the event has been set.
        /// </summary>
        private void BattleUpdaterInvoke(IBattleChange change, BattleChangeHandler handler)
        {
            _battleMre.Reset();
            IAsyncResult result = null;
            ThreadHelper.Invoke(() =>
            {
                try
                {
                    if (_destroyed)
                        return;
                    result = handler(change);
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(ex);
                }
                finally
                {
                    _battleMre.Set();
                }
            });
            _battleMre.WaitOne();
            if (result != null)
                result.AsyncWaitHandle.WaitOne(5000);
        }

        /// <summary>
        /// Runs after the cast animation has ended or 5 seconds have passed. For buffs no animation
        /// is returned, so it follows at once. Shows miss text on missed cards and the total impact
        /// on hit cards, then syncs each changed unit onto its card.
        /// </summary>
        private IAsyncResult BattleChange_AbilityOrInfoAction_AfterWait(IBattleChange change)
        {
            var c = (AbilityOrBuffActionChange)change;
            foreach (var u in c.MissedPositions)
            {
                var target = CardController.GetByPosition(u);
                target.ShowMissText();
            }

            foreach (var u in c.ImpactPositions)
            {
                var impactHelper = CardController.GetByPosition(u).gameObject.GetComponent<BattleShowImpactHelper>();
                impactHelper.Show(c.GetImpact(u).Total);
            }

            foreach (var u in c.ChangedUnits)
            {
                var target = CardController.GetByPosition(u.Position);
                target.Synchronize(u);
            }
            return null;
        }
        /// <summary>
        /// Buffs get no cast animation. The caster is highlighted, and the animation targets are
        /// the changed units' positions plus the missed positions without repeats. For example,
        /// changed {3, 4} and missed {4, 6} give cards 3, 4 and 6.
        /// </summary>
        private IAsyncResult BattleChange_AbilityOrInfoAction(IBattleChange change)
        {
            var c = (AbilityOrBuffActionChange)change;
            if (c.IsBuff)
                return null;

            var caster = CardController.GetByPosition(c.CasterPosition);
            SelectActingCard(caster);

            var targets = c.ChangedUnits.Select(u => u.Position)
                .Concat(c.MissedPositions)
                .Distinct()
                .Select(CardController.GetByPosition);

            return AbilityAnimationManager.Play(c.CastedAbilityId, caster, targets);
        }
        /// <summary>
        /// Turns on the weather effect object named after the global effect; if no child has that
        /// name, nothing is shown.
        /// </summary>
        private IAsyncResult BattleChange_Fullinfo(IBattleChange change)
        {
            var c = (BattleFullInfoChange)change;

            var weatherToShow = _weatherEffects.FindChild(c.GlobalEffect.ToString());
            if (weatherToShow != null)
                weatherToShow.SetActive(true);

            if (!_weatherInfoWasShown && c.GlobalEffect != BattleGlobaleEffects.None)
            {
                // The window is hidden until now, so it is looked up with its inactive objects.
                var container = GOHelper.FindSingle("Canvas/WeatherWindow/EnabledContainer");
                var weatherIcon = container.FindChild("Panel/DescriptionContainer/WeatherIcon");
                var weatherDescription = container.FindChild("Panel/DescriptionContainer/WeatherDescription");

                weatherIcon.GetComponent<Image>().sprite = ResourceHelper.GetWeatherIcon(c.GlobalEffect);
                weatherDescription.GetComponent<Text>().text = ResourceHelper.GetWeatherEffectText(c.GlobalEffect);
                container.SetActive(true);

                _weatherInfoWasShown = true;
            }

            _battleName.SetActive(true);
            // When the current player is User1, the card positions are swapped and User2 is the
            // opponent; otherwise User1 is.
            if (c.User1.UserId == GameHelper.Current.Id)
            {
                RearrangeCards();
                _battleName.GetComponentInChildren<TextMesh>().text = GetOpponentName(c.User2.Name);
            }
            else
            {
                _battleName.GetComponentInChildren<TextMesh>().text = GetOpponentName(c.User1.Name);
            }

            // Every unit in the snapshot is synced onto its card, then the acting unit and the
            // battle state are applied as for a normal turn.
            foreach (var u in c.Units)
            {
                var target = CardController.GetByPosition(u.Position);
                target.Synchronize(u);
            }
            UpdateCurrentActingUnit(c.CurrentActingPosition);
            CheckBattleState(c.State, c.Result);
            return null;
        }
        private IAsyncResult BattleChange_NextTurn(IBattleChange change)
        {
            var c = (NextTurnChange)change;
            // The new-turn popup appears only for global turns, not for every unit's turn.
            if (c.GlobalTurn)
            {
                PoupNewTurnWindow.Instance.Show(c.Turn.Turn);
            }

            UpdateCurrentActingUnit(c.CurrentActingPosition);
            return null;
        }

        /// <summary>
        /// Null leaves the UI as it is. An opponent's acting unit puts the UI into waiting, and the
        /// player's own unit starts the timer and opens input.
        /// </summary>
        private void UpdateCurrentActingUnit(int? currentActingUnit)
        {
            if (currentActingUnit.HasValue)
            {
                var currentUnit = _battle.GetUnitByPostion(currentActingUnit.Value);
                if (currentUnit.Owner != GameHelper.Current)
                {
                    CardEndTurnGui();
                }
                else
                {
                    UpdateTimer(DateTime.UtcNow);
                    PrepareForUserMove();
                }
            }
        }
        private IAsyncResult BattleChange_UnitChange(IBattleChange change)
        {
            var c = (UnitChangedChange)change;
            var card = CardController.GetByPosition(c.Unit.Position);
            card.Synchronize(c.Unit);
            return null;
        }

        /// <summary>
        /// In multiplayer the turn timer runs out 27 seconds after watingFrom; single-player has no
        /// timer.
        /// </summary>
        private void UpdateTimer(DateTime watingFrom)
        {
            if (!GameHelper.IsMultiplayer)
                TimerEndOfTurnController.Instance.Hide();
            else
                TimerEndOfTurnController.Instance.Show(watingFrom.AddSeconds(27));
        }

        /// <summary>
        /// Cuts the name to 22 characters and breaks it after the 10th. A 15-character name becomes
        /// 10 characters, a line break and 5 characters. A 30-character name is cut to 22, then
        /// split into 10 and 12.
        /// </summary>
        private string GetOpponentName(string name)
        {
            if (name.Length > 22)
                name = name.Substring(0, 22);
            if (name.Length > 10)
                name = name.Substring(0, 10) + "\r\n" + name.Substring(10);
            return name;
        }
        private void RearrangeCards()
        {
            if (_cardsRearranged)
                return;
            _cardsRearranged = true;
            // Each card at positions 1 to 7 trades world positions with the card at
            // position.GetOpposite().
            for (int position = 1; position <= 7; position++)
            {
                var card = CardController.GetByPosition(position);
                var oppCard = CardController.GetByPosition(position.GetOpposite());

                var cardPosition = card.gameObject.transform.position;
                var oppCardPosition = oppCard.gameObject.transform.position;

                oppCard.gameObject.transform.position = cardPosition;
                card.gameObject.transform.position = oppCardPosition;
            }
        }
        /// <summary>
        /// Finished hides the progress and fetches the reward through the progress window. In
        /// multiplayer the reward is polled once a second for up to 10 seconds, and the fetch
        /// throws if none arrives. Single-player builds it from the battle and its quest settings.
        /// A failed fetch leaves the scene; a reward opens the win/lose popup. Stopped shows a
        /// message, then leaves. Any other state does nothing.
        /// </summary>
        private void CheckBattleState(BattleState state, BattleResult result)
        {


            switch (state)
            {
                case BattleState.Finished:
                    EndTurnController.Instance.ShowProgress = false;
                    ProgressWindowController.Instance.Show(() =>
                    {
                        ConsumeAbilities();

                        if (GameHelper.IsMultiplayer)
                        {
                            var timeout = DateTime.UtcNow.AddSeconds(10);
                            while (timeout > DateTime.UtcNow)
                            {
                                Cpdr.Get<IThreading>().Sleep(1000);
                                var reward = GameHelper.CurrentMP.GetReward();
                                if (reward != null)
                                    return reward;
                            }

                            throw new InvalidOperationException("Error occured while waiting for reward.");
                        }

                        return GameHelper.CurrentSP.GetReward(SceneHelper.Battle, SceneHelper.BattleMainQuest,
                            SceneHelper.BattleMainQuestDifficulty, SceneHelper.BattleSideQuest);
                    }, (exception, reward) =>
                    {
                        if (exception != null)
                        {
                            LeaveBattleScene();
                            return;
                        }
                        PopupWinLoseController.Instance.Show(((BattleReward)reward));
                    });
                    break;
                case BattleState.Stopped:
                    MessageBox.Show("You was disconnected from battle",
                        () =>
                        {
                            LeaveBattleScene();
                        });
                    break;
            }
        }

        /// <summary>
        /// Only single-player battles consume abilities, and only once per scene.
        /// </summary>
        private void ConsumeAbilities()
        {
            if (GameHelper.IsMultiplayer || _abilitiesConsumed)
                return;

            GameHelper.CurrentSP.ConsumeAbilities(_battle);
            _abilitiesConsumed = true;
        }

        private void LeaveBattleScene()
        {
            if (GameHelper.IsMultiplayer)
                SceneManager.LoadScene("Multiplayer");
            else
                SceneManager.LoadScene("GlobalMap");
        }
        /// <summary>
        /// Highlights the acting card, shows its abilities with none selected, and clears the
        /// progress so input is accepted again.
        /// </summary>
        private void PrepareForUserMove()
        {
            if (_battle.CurrentActingUnit != null)
            {
                var actingCard = CardController.GetByPosition(_battle.CurrentActingUnit.Position);
                SelectActingCard(actingCard);
            }


            CardAbilitiesController.Instance.UpdateAbilities(_battle.CurrentActingUnit);
            CardAbilitiesController.Instance.SelectedAbility = null;
            EndTurnController.Instance.ShowProgress = false;
        }

        /// <summary>
        /// The acting card gets Selected when the current player owns its unit and SelectedAlt
        /// otherwise. All other cards have both flags cleared.
        /// </summary>
        private void SelectActingCard(CardController actingCard)
        {
            if (_battle.GetUnitByPostion(actingCard.Position).Owner == GameHelper.Current)
            {
                foreach (var c in CardController.GetAll())
                {
                    if (c == actingCard)
                        c.Selected = true;
                    else
                    {
                        c.SelectedAlt = false;
                        c.Selected = false;
                    }
                }
            }
            else
            {
                foreach (var c in CardController.GetAll())
                {
                    if (c == actingCard)
                        c.SelectedAlt = true;
                    else
                    {
                        c.Selected = false;
                        c.SelectedAlt = false;
                    }
                }
            }
        }


        /// <summary>
        /// Stops BattleUpdater after its current pass and makes queued handlers return without
        /// doing anything.
        /// </summary>
        private void OnDestroy()
        {
            _destroyed = true;
        }


        /// <summary>
        /// An orthographic size is half the view height, so height = size × 2 and width = height ×
        /// aspect. The container is scaled to fit the height and 95% of the width, taking the
        /// smaller scale. Its height comes from the collider's z size. Example: size 5 and aspect
        /// 16/9 give a 10 × 17.78 view. A container 8 wide and 12 deep gives 10/12 = 0.83 against
        /// 16.89/8 = 2.11, so the scale is 0.83.
        /// </summary>
        private void AdjustToScreenResolution()
        {
            var cameraHeight = Camera.main.orthographicSize * 2f;
            var cameraWidth = Camera.main.orthographicSize * 2f *
                        Camera.main.aspect;

            var cardContainer = GameObject.Find("CardContainer");
            var cardContainerColider = cardContainer.GetComponent<BoxCollider>();
            var cardContainerWidth = cardContainerColider.size.x;
            var cardContainerHeight = cardContainerColider.size.z;


            var scaleHeight = cameraHeight / cardContainerHeight;
            var scaleWidth = cameraWidth * 0.95f / cardContainerWidth;
            var scale = Math.Min(scaleHeight, scaleWidth);
            cardContainer.gameObject.transform.localScale = new Vector3(scale, scale, scale);
            var botLeftCorner = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, _backGround.transform.position.z));
            var backGroundSize = _backGround.GetComponent<Renderer>().bounds;

            // The background's center is set half its width right of the screen's left edge, so
            // its left side lines up with the screen.
            _backGround.transform.position = new Vector3(botLeftCorner.x + backGroundSize.size.x / 2, _backGround.transform.position.y,
                                             _backGround.transform.position.z);
        }
    }

    /// <summary>
    /// Shows a number above a card that rises and fades, then hides itself.
    /// </summary>
    class BattleShowImpactHelper : MonoBehaviour
    {
        private GameObject _goTextImpact;
        private Vector3 _defaultPosition;
        private TextMesh _textMesh;
        void Start()
        {
            _goTextImpact = transform.Find("ImpactText").gameObject;
            _defaultPosition = _goTextImpact.transform.localPosition;
            _textMesh = _goTextImpact.GetComponent<TextMesh>();
        }

        /// <summary>
        /// Resets the position and sets alpha back to 1 through the new color; negative values are
        /// yellow, all others green. A new coroutine starts only if the text is not already active.
        /// Showing again mid-fade restarts the same running fade instead of adding a second one.
        /// </summary>
        public void Show(int impact)
        {
            _goTextImpact.transform.localPosition = _defaultPosition;
            _textMesh.text = impact.ToString();

            if (impact < 0)
                _textMesh.color = new Color(1, 1, 0, 1);
            else
                _textMesh.color = new Color(0, 1, 0, 1);



            if (!_goTextImpact.activeInHierarchy)
            {
                StartCoroutine("MoveObject");
            }
            _goTextImpact.SetActive(true);
        }

        /// <summary>
        /// Each frame moves the text 0.005 units upward and lowers alpha by 0.005. From full alpha
        /// that takes 200 frames and about 1 unit of rise, after which the text is deactivated.
        /// </summary>
        public System.Collections.IEnumerator MoveObject()
        {
            Vector3 finalDestination = new Vector3(_defaultPosition.x, _defaultPosition.y + 2f, _defaultPosition.z);

            Vector3 step = (finalDestination - _defaultPosition).normalized * 0.005f;

            while (_textMesh.color.a > 0)
            {
                _goTextImpact.transform.position += step;
                _textMesh.color = new Color(_textMesh.color.r, _textMesh.color.g, _textMesh.color.b,
                    _textMesh.color.a - 0.005f);
                yield return null; //go to next frame
            }
            _goTextImpact.SetActive(false);

        }

    }
}
