/*
 * Attaches the battle scene's scripts: the help drawer with seven rows, the card, ability and
 * timer controllers on the world objects, the popups on the canvas, and BattleController last.
 */
using System;
using Assets.Scripts.Scenes.Battle;
using CardGame.BattleEngine;
using UnityEngine;

namespace Player
{
	internal static partial class Scenes
	{
		private static void Battle()
		{
			Drawer(7);
			const string world = "World/";
			At(world + "BackGround");
			At(world + "CardContainer/BattlePanel/Top/BattleName");
			At(world + "CardContainer/EndTurn").AddComponent<EndTurnController>();
			// There is one weather object per BattleGlobaleEffects name, and each starts hidden.
			foreach(var effect in Enum.GetNames(typeof(BattleGlobaleEffects)))
			{
				At(world + "WeatherEffects/" + effect).SetActive(false);
			}
			// Cards run from 1 to 14, each with a card controller and an impact helper; abilities
			// run from 1 to 6.
			for(int i = 1; i <= 14; i++)
			{
				var card = At(world + "CardContainer/Card_" + i);
				card.AddComponent<CardController>();
				card.AddComponent<BattleShowImpactHelper>();
			}
			for(int i = 1; i <= 6; i++)
			{
				At(world + "CardAbilities/Ability_" + i).AddComponent<CardAbilityController>();
			}
			At(world + "CardAbilities").AddComponent<CardAbilitiesController>();
			At(world + "Timer").AddComponent<TimerEndOfTurnController>();

			var weather = At("Canvas/WeatherWindow/EnabledContainer");
			// Wired before the container is hidden, because GameObject.Find does not return
			// inactive objects.
			Button("Canvas/WeatherWindow/EnabledContainer/Panel/Close", go => weather.SetActive(false));
			weather.SetActive(false);
			At("Canvas/AbilityTooltip").AddComponent<PopupAbilityTooltipWindowController>();
			At("Canvas/AbilityTooltip/EnabledContainer").SetActive(false);
			At("Canvas/NewTurn").AddComponent<PoupNewTurnWindow>();
			var winLose = At("Canvas/WinLose").AddComponent<PopupWinLoseController>();
			winLose.winLoseAnimation = At("Canvas/WinLose/Animation");
			winLose.winLoseAnimation.SetActive(false);
			winLose.redRing = Resources.Load<Material>("Materials/RedRing");

			// Added last, so every component above is already attached when AddComponent runs its
			// Awake.
			At(world + "BattleController").AddComponent<BattleController>();
		}
	}
}
