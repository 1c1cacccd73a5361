/*
 * Holds the one game currently in use, a single-player SPGame or a multiplayer MPGame, in a static
 * field that the typed getters cast. Account changes through ClientTGHelper are followed by
 * LogOutMP, so a multiplayer game held at the time of the change is disposed, and LogInMP and
 * RegisterMPGame build a fresh one for the current account.
 */
using CardGame.ClientBll.Common;
using CardGame.ClientBll.SinglePlayer;
using CardGame.ClientBll.Multiplayer;
using Assets.Scripts.UnityHelpers;
using CardGame.SharedClientServer;
using DalsaNia.BasicClientServices;
using CardGame.BattleEngine;

namespace Assets.Scripts.Common
{
    static class GameHelper
    {
        private static IClientGame _current;

        public static IClientGame Current
        {
            get { return GameHelper._current; }
        }
        public static SPGame CurrentSP
        {
            get { return _current as SPGame; }
        }
        public static MPGame CurrentMP
        {
            get { return _current as MPGame; }
        }
        public static bool IsMultiplayer
        {
            // True whenever the current game is not an SPGame, including when no game is set.
            get { return CurrentSP == null; }
        }

        public static void LoginClient(string email, string password)
        {
            ClientTGHelper.LogIn(email, password);
            LogOutMP(false);
        }

        public static void RegisterClient(string nickName, string email, string password, bool allowEmails)
        {
            ClientTGHelper.Register(nickName, email, password, allowEmails);
            LogOutMP(false);
        }

        public static void RegisterMPGame(CardTemplate hero)
        {
            LogOutMP(false);
            MPGame.Register(ClientTGHelper.Current, hero, ClientTGHelper.IsTest);
            _current = MPGame.Create(ClientTGHelper.Current, DBHelper.ContentDB);
        }

        public static RegisterOrLoginWithFacebookResult RegisterWithFacebook(string accessToken)
        {
            var result = ClientTGHelper.RegisterWithFacebook(accessToken);
            // The multiplayer game is kept when no account came back, as when a Facebook user
            // still has to choose a name.
            if(result.ClientTG != null)
            {
                LogOutMP(false);
            }
            return result;
        }

        public static bool LogInMP()
        {
            LogOutMP(false);
            _current = MPGame.Create(ClientTGHelper.Current, DBHelper.ContentDB);

            // Returns false when MPGame.Create gives null, which also leaves _current empty.
            return _current != null;
        }

        /// <summary>
        /// Does nothing unless the current game is multiplayer. With forget set, it also logs the
        /// account out through ClientTGHelper before the game is disposed and cleared.
        /// </summary>
        public static void LogOutMP(bool forget)
        {
            if (CurrentMP == null)
                return;

            if (forget)
            {
                ClientTGHelper.LogOut(true);
            }
            CurrentMP.Dispose();
            _current = null;
        }

        /// <summary>
        /// Only clears the reference; the SPGame is not disposed.
        /// </summary>
        public static void LogOutSP()
        {
            if (CurrentSP == null)
                return;

            _current = null;
        }

        public static void SetActiveSPGame(SPGame game)
        {
            _current = game;
        }

        public static void LoadSP(Races race)
        {
            _current = SPGame.Get(race, DBHelper.ChangeableDB, DBHelper.ContentDB);
        }
    }
}
