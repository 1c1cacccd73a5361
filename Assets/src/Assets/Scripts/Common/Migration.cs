/*
 * Upgrades stored PlayerPrefs data to the current version, which is kept under
 * "Migration.Version". Execute returns when the stored version matches the constant. Otherwise the
 * steps run in ascending order, and each one acts only when the stored version equals its source
 * version, then writes its target version. An empty stored version therefore passes through both
 * steps in one call.
 */
using System;
using CardGame.BattleEngine;
using UnityEngine;

namespace Assets.Scripts.Common
{
    internal static class Migration
    {
        private const string version = "2";

        private static string Version
        {
            get { return PlayerPrefs.GetString("Migration.Version") ?? string.Empty; }
        }

        public static void Execute()
        {
            if (Version == version)
                return;

            // This step must run first, so that a fresh install reaches "1" before the next step
            // checks for it.
            Migration_none_to_1();
            Migration_1_to_2();
        }

        private static void Migration_1_to_2()
        {
            if (Version != "1")
                return;

            MigrateAppSettings_1_to_2();

            SetVersion("2");
        }

        private static void MigrateAppSettings_1_to_2()
        {
            var value = PlayerPrefs.GetString("AppSettings.IsOn");

            if (string.IsNullOrEmpty(value))
                return;

            // The old setting is one string, and whether it contains "Music" or "Sound" sets each
            // flag. For example, a value of "Music" alone turns music on and sound off.
            Assets.Scripts.UnityHelpers.SoundHelper.IsMusicOn = value.Contains("Music");
            Assets.Scripts.UnityHelpers.SoundHelper.IsSoundOn = value.Contains("Sound");
            PlayerPrefs.DeleteKey("AppSettings.IsOn");
        }

        private static void Migration_none_to_1()
        {
            if (!string.IsNullOrEmpty(Version))
                return;

            SetVersion("1");
        }

        private static string GetSlotName(Races race)
        {
            switch (race)
            {
                case Races.Elf:
                    return "SaveSlot.Elf";
                case Races.Human:
                    return "SaveSlot.Human";
                case Races.Ogre:
                    return "SaveSlot.Ogre";
                case Races.Orc:
                    return "SaveSlot.Orc";
                default:
                    throw new NotSupportedException();
            }
        }

        private static void SetVersion(string version)
        {
            PlayerPrefs.SetString("Migration.Version", version);
            PlayerPrefs.Save();
        }
    }
}
