/*
 * Six sync service states; NotInitialized is value zero, the default.
 */
namespace Assets.Scripts.UnityHelpers
{
    internal enum SaveSyncServiceStates
    { 
        NotInitialized,
        Working,
        Waiting,
        NotAuthorized,
        Error,
        Synced
    }
}
