/*
 * Screen event lifecycle: None, then Started, Ongoing and finally Ended.
 */
namespace Assets.Scripts.UnityHelpers.Internal.Behaviors
{
    public enum ControllerScreenEventState
    {
        None,
        Started,
        Ongoing,
        Ended
    }
}
