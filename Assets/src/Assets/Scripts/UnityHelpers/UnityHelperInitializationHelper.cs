using Assets.Scripts.UnityHelpers.Internal.Behaviors;

namespace Assets.Scripts.UnityHelpers
{
    /// <summary>
    /// A this point UnityHelpers library si initialized at UnityHelpers project level. This class exists for manual initialization from other unity projects.
    /// </summary>
    public static class UnityHelperInitializationHelper
    {
        public static void Initialize()
        {
            // This is the only initialization step, for projects that set the library up by hand.
            ScreenEventController.Initialize();
        }
    }
}
