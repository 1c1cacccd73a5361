using Assets.Scripts.UnityHelpers.Internal.Behaviors;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.CpdrDependencies;
using UnityEngine;
using UnityEngine.Assertions.Must;

namespace Assets.Scripts.UnityHelpers
{
    /// <summary>
    /// Handles sound reproduction
    /// </summary>
    static class SoundHelper
    {
        #region init

        static bool _initialized = false;

        #endregion

        #region Public properties

        /// <summary>
        /// Sound on/off from cpdr 
        /// </summary>
        /// <value> is on cpdr    </value>
        public static bool IsSoundOn
        {
            get
            {
                var storage = Cpdr.Get<IPlatformStorage>();
                if (!storage.HasValue("IsSoundOn"))
                    return true;
                return storage.GetValue<int>("IsSoundOn") == 1;
            }
            set
            {
                var storage = Cpdr.Get<IPlatformStorage>();
                storage.SetValue("IsSoundOn", value ? 1 : 0);
                // The controller is updated at once, so the change takes effect without waiting
                // for Initialize.
                SoundController.IsSoundOn = value;
            }
        }

        /// <summary>
        /// Music on/off from cpdr 
        /// </summary>
        /// <value> is on cpdr    </value>
        public static bool IsMusicOn
        {
            get
            {
                var storage = Cpdr.Get<IPlatformStorage>();
                if (!storage.HasValue("IsMusicOn"))
                    return true;
                return storage.GetValue<int>("IsMusicOn") == 1;
            }
            set
            {
                var storage = Cpdr.Get<IPlatformStorage>();
                storage.SetValue("IsMusicOn", value ? 1 : 0);

                SoundController.IsMusicOn = value;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Adds background music to a group of background tracks
        /// </summary>
        /// <param name="group"></param>
        /// <param name="clipResource"></param>
        public static void AddBackgroundTrack(string group, string clipResource)
        {
            Initialize();
            // Background tracks go through the cross-scene instance, so music survives scene
            // loads; single sounds use the per-scene Instance.
            SoundController.InstanceCrossScene.AddBackgroundTrack(group, clipResource);
        }

        /// <summary>
        /// Starts playing a group of background tracks
        /// </summary>
        /// <param name="group"></param>
        public static void PlayBackGroundGroup(string group)
        {
            Initialize();

            SoundController.InstanceCrossScene.PlayBackGroundGroup(group);
        }

        /// <summary>
        /// Plays a sound clip resource
        /// </summary>
        /// <param name="clipResource"></param>
        public static void PlaySound(string clipResource)
        {
            Initialize();

            SoundController.Instance.PlaySound(clipResource);
        }
        #endregion

        #region Private methods

        private static void Initialize()
        {
            if (_initialized)
                return;

            // The flag is set before the settings are pushed, so the stored settings reach
            // SoundController only once per run.
            _initialized = true;
            SoundController.IsMusicOn = IsMusicOn;
            SoundController.IsSoundOn = IsSoundOn;
        }

        #endregion
    }
}
