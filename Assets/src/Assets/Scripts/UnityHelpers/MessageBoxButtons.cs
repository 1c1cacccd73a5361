/*
 * Three button sets a message box offers: Ok, OkCancel, YesNo.
 */
namespace Assets.Scripts.UnityHelpers
{
    internal enum MessageBoxButtons
    {
        Ok,
        OkCancel,
        YesNo
    }
}
