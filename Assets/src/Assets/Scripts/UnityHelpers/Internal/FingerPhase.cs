/*
 * Three phases of a finger contact: down, pressed and up.
 */
namespace Assets.Scripts.UnityHelpers.Internal
{
    public enum FingerPhase
    {
        Down,
        Press,
        Up
    }
}
