/*
 * Four states: None by default, Connecting, then two hero-choosing steps.
 */
namespace Assets.Scripts.Scenes.Multiplayer
{
    public enum RegisterControllerState
    {
        None,
        Connecting,
        RegisterChooseHeroClass,
        RegisterChooseHeroRace
    }
}
