
/*
 * Handler signature that shows a message box described by MessageBoxShowData.
 */
namespace Assets.Scripts.UnityHelpers
{
    internal delegate void MessageBoxShowDelegate(MessageBoxShowData data);
}
