/*
 * Attaches the multiplayer scene's scripts: registration, the info and invite popups, the ad
 * reward and invite icons, and the scene controller last.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Scenes.Multiplayer;
using UnityEngine;

namespace Player
{
	internal static partial class Scenes
	{
		private static void Multiplayer()
		{
			// With zero help rows, only the drawer's fixed objects are looked up.
			Drawer(0);
			At("RegisterCanvas").AddComponent<RegisterController>();
			At("PopupInfoCanvas/EnabledController").SetActive(false);
			At("PopupInfoCanvas").AddComponent<PopupInfoController>();
			At("Canvas/Background/PersonalStatistics/Invite").AddComponent<PopupInviteFirendIconController>();
			At("Canvas/Background/PersonalStatistics/AdReward").AddComponent<RewardVideoAdController>();
			At("InviteCanvas").AddComponent<PopupInviteFirendController>();
			At("Multiplayer").AddComponent<MultuplayerContoller>();
		}
	}
}
