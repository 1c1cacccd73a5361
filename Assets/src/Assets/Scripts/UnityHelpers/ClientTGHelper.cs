/*
 * Keeps the signed-in game client, its service resolver and the number of pending invitation
 * rewards in static state. The client is saved in platform storage under a key that depends on the
 * service variant and the test flag. Initialize must come first: it sets the application, which
 * the resolver needs, and starts a background thread that polls the reward count. Signing in,
 * registering, signing out and switching test mode all reset the cached count so the thread
 * fetches it again.
 */
using DalsaNia.BasicClientServices;
using DalsaNia.CommonTypes;
using CpdrDependencies = DalsaNia.CommonTypes.CpdrDependencies;

namespace Assets.Scripts.UnityHelpers
{
    internal static class ClientTGHelper
    {
        /// <summary>
        /// Reloaded from storage by Current whenever it is null.
        /// </summary>
        private static ClientTG _currentClient;
        private static bool _isTest;
        private static ServiceResolver _serviceResolver;
        /// <summary>
        /// Null until Initialize. Application and ServiceResolver throw while it is null.
        /// </summary>
        private static ApplicationsTG? _application;
        /// <summary>
        /// Null means the count is unknown and the checker thread should fetch it.
        /// </summary>
        private static int? _pendingInvitationRewards;

        /// <summary>
        /// For a variant V in test mode this gives "ClientTG.Current.V.True". Building the key
        /// reads ServiceResolver, so it throws before Initialize.
        /// </summary>
        private static string GetClientStoreKey()
        {
            return "ClientTG.Current." + ServiceResolver.Variant + "." + IsTest;
        }        

        /// <summary>
        /// False both while the count is still unknown and when it is zero.
        /// </summary>
        public static bool HasRewardForInvitation
        {
            get { return _pendingInvitationRewards.HasValue && _pendingInvitationRewards.Value > 0; }
        }

        public static ApplicationsTG Application
        {
            get { if (!_application.HasValue) throw new System.InvalidOperationException("Not initialized."); return _application.Value; }
        }

        public static ServiceResolver ServiceResolver
        {
            // The resolver is built once per test mode and discarded when IsTest changes.
            get
            {
                if (_serviceResolver == null)
                {
                    if (!_application.HasValue) throw new System.InvalidOperationException("Not initialized.");
                    // Test mode uses a separate service address. The CARDGAME_SERVICES_URL setting
                    // points both modes at another server, such as the stand-in on this machine.
                    var url = System.Environment.GetEnvironmentVariable("CARDGAME_SERVICES_URL");
                    if (IsTest)
                        _serviceResolver = ServiceResolver.Create(Application, string.Empty, url ?? "https://qa-sharedwebservices.example/api/");
                    else
                        _serviceResolver = ServiceResolver.Create(Application, null, url);
                }

                return _serviceResolver;
            }
        }

        public static bool IsTest
        {
            get
            {
                return _isTest;
            }
            // A real change drops the resolver, the client and the count, so each is rebuilt for
            // the new mode. Setting the same value does nothing.
            set
            {
                if (value == _isTest)
                    return;

                _serviceResolver = null;
                _currentClient = null;
                _pendingInvitationRewards = null;
                _isTest = value;
            }
        }

        public static ClientTG Current
        {
            // A null or empty stored value leaves the client null, and the storage is read again
            // on the next access.
            get
            {
                if (_currentClient == null)
                {
                    var store = Cpdr.Get<CpdrDependencies.IPlatformStorage>();
                    string serializedClient = store.GetValue<string>(GetClientStoreKey());
                    if (!string.IsNullOrEmpty(serializedClient))
                        _currentClient = ClientTG.Deserialize(ServiceResolver, serializedClient);
                }

                return _currentClient;
            }
        }

        /// <summary>
        /// Each call starts another checker thread, so one call is expected.
        /// </summary>
        public static void Initialize(ApplicationsTG applicationTG)
        {
            _application = applicationTG;
            Cpdr.Get<CpdrDependencies.IThreading>().CreateThread(InvitationRewarChecker);
        }

        /// <summary>
        /// The count is reset so the checker fetches it for the new account. The client is saved so
        /// Current can restore it later.
        /// </summary>
        public static void LogIn(string email, string password)
        {
            _currentClient = ClientTG.LogIn(ServiceResolver, email, password);
            int installationId = _currentClient.InstallationId;
            _pendingInvitationRewards = null;
            var store = Cpdr.Get<CpdrDependencies.IPlatformStorage>();
            store.SetValue(GetClientStoreKey(), _currentClient.Serialize());
        }

        public static void Register(string nickName, string email, string password, bool allowEmails)
        {
            // Follows the same steps as LogIn: replace the client, reset the count and save the
            // client.
            ClientTG clientTG = ClientTG.Register(ServiceResolver, nickName, email, password, allowEmails);
            int installationId = clientTG.InstallationId;
                _currentClient = clientTG;
            _pendingInvitationRewards = null;
                var store = Cpdr.Get<CpdrDependencies.IPlatformStorage>();
            store.SetValue(GetClientStoreKey(), _currentClient.Serialize());
        }

        public static DalsaNia.BasicClientServices.RegisterOrLoginWithFacebookResult RegisterWithFacebook(string accessToken)
        {
            // State changes only when the result carries a client. Otherwise the result is
            // returned untouched for the caller to inspect.
            RegisterOrLoginWithFacebookResult result = ClientTG.RegisterOrLoginWithFacebook(ServiceResolver, accessToken);
            if(result.ClientTG != null)
            {
                _currentClient = result.ClientTG;
                int installationId = _currentClient.InstallationId;
                _pendingInvitationRewards = null;

                GetClientStoreKey();
                var store = Cpdr.Get<CpdrDependencies.IPlatformStorage>();
                store.SetValue(GetClientStoreKey(), _currentClient.Serialize());
            }

            return result;
        }

        /// <summary>
        /// Without forget, the stored client remains, so the next read of Current loads it back
        /// from storage.
        /// </summary>
        public static void LogOut(bool forget)
        {
            if (forget)
            {
                var store = Cpdr.Get<CpdrDependencies.IPlatformStorage>();
                store.SetValue<string>(GetClientStoreKey(), null);
            }
            
            _currentClient = null;
            _pendingInvitationRewards = null;
        }

        /// <summary>
        /// The checker notices the null and fetches the count on its next pass, within about 5
        /// seconds.
        /// </summary>
        public static void RefreshInvitationRewards()
        {
            _pendingInvitationRewards = null;
        }

        /// <summary>
        /// Polls every 5 seconds and backs off to 30 seconds after any exception, which is logged.
        /// It fetches only when the count is unknown and a client exists. A known count is not
        /// fetched again until something resets it.
        /// </summary>
        static void InvitationRewarChecker()
        {
            while (true)
            {
                int sleepTime = 5 * 1000;

                try
                {
                    var client = Current;
                    if (!_pendingInvitationRewards.HasValue && client != null)
                    {
                        var count = client.GetPendingRewardForInvitedUsersCount();
                        // A count fetched for an account signed out meanwhile is dropped.
                        if (client == _currentClient)
                            _pendingInvitationRewards = count;
                    }
                }
                catch (System.Exception e)
                {
                    Cpdr.Logger.LogError(e);
                    sleepTime = 30 * 1000;
                }

                Cpdr.Get<CpdrDependencies.IThreading>().Sleep(sleepTime);
            }
        }        
    }
}
