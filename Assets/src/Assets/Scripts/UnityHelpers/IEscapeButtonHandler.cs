/*
 * A single callback, OnEscape, for types that handle the escape button.
 */
namespace Assets.Scripts.UnityHelpers
{
    internal interface IEscapeButtonHandler
    {
        void OnEscape();
    }
}
