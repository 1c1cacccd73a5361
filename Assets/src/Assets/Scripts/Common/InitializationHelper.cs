/*
 * Runs the app's one-time setup: logging, platform service registrations, Facebook, messaging,
 * migration, store review links, music, the message box, language, translations, the account
 * service, in-app purchasing and save sync. A static flag set only at the very end makes later
 * calls return at once; if a step throws, the flag stays false and the next call starts again from
 * the top. The purchase handler decides for each product whether the bought item can be applied
 * now and tells Unity IAP whether the transaction is finished.
 */
using System.Linq;
using Assets.Scripts.Scenes.Shop;
using Assets.Scripts.UnityHelpers;
using CardGame.BattleEngine;
using CardGame.SharedClientServer;
using DalsaNia.BasicClientServices;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.MessageNetworking;
using Assets.Scripts.UnityHelpers.UnityCpdrDependencies;
using UnityEngine.Purchasing;

namespace Assets.Scripts.Common
{
    public class InitializationHelper
    {
        private static bool _initialized;

        public static void Initialize()
        {
            if(_initialized)
            {
                return;
            }

            LogHelper.Initialize();

            // Platform implementations are registered with Cpdr before any later step in this
            // method runs.
            Cpdr.Add<DalsaNia.CommonTypes.CpdrDependencies.IHttpNetworking>(new HttpNetworking());
            Cpdr.Add<DalsaNia.CommonTypes.CpdrDependencies.IPlatformStorage>(new PlatformStorage());
            Cpdr.Add<DalsaNia.CommonTypes.CpdrDependencies.IThreading>(new Threading());

            FBHelper.Init();
            MQChannelFactory.Initialize(2, 10);

            Migration.Execute();

            ReviewHelper.Initialize(
                "market://details?id=ANDROID_PACKAGE_ID",
                "ms-windows-store://review/?ProductId=WINDOWS_STORE_PRODUCT_ID",
                "ms-windows-store:reviewapp?appid=WINDOWS_STORE_APP_ID");

            SoundHelper.AddBackgroundTrack("MainMenu", "Music/Other/Main");

            // A music path can belong to more than one group; Other gets two tracks, and Battle
            // gets two.
            SoundHelper.AddBackgroundTrack("Other", "Music/Other/Main");
            SoundHelper.AddBackgroundTrack("Other", "Music/Other/Other");

            SoundHelper.AddBackgroundTrack("Battle", "Music/Battle/Fight_1");
            SoundHelper.AddBackgroundTrack("Battle", "Music/Battle/Fight_2");

            // From here on, MessageBox.Show calls, such as those in the login controller, appear
            // in the OK/Cancel popup.
            MessageBox.Implementation = (mdata) =>
            {
                PopupOkCancelController.Instance.Show(mdata);
            };

            // The system language sets Russian only as a default; a language saved under
            // UserLanguage is applied near the end and takes precedence.
            if(UnityEngine.Application.systemLanguage == UnityEngine.SystemLanguage.Russian)
            {
                GlobalSettings.Language = Language.Russian;
            }

            TranslationHelper.TranslationDB = DBHelper.ContentDB;

            ClientTGHelper.Initialize(ApplicationsTG.AzedeemCardGame);

            // Only products marked as real money are registered with the store.
            Purchasing.Initialize(PurchaseType.GetAll().Where(p => p.IsRealMoney).Select(p => p.Id), 1);
            Purchasing.PurchaseFailed += (product, error) =>
            {
                MessageBox.Show(string.Format("Purchase {0} failed. ", product.definition.id) + error);
            };
            // Returning Pending leaves the transaction open in Unity IAP so it is delivered again
            // later; that happens here when the account or single-player game the product belongs
            // to is not loaded yet.
            Purchasing.PurchaseSucceded += (args) =>
            {
                var paymentType = PurchaseType.GetById(args.ProductTypeId);

                if(paymentType.IsMultiplayer && ClientTGHelper.Current == null)
                {
                    return UnityEngine.Purchasing.PurchaseProcessingResult.Pending;
                }

                if (!paymentType.IsMultiplayer && GameHelper.CurrentSP == null)
                {
                    return UnityEngine.Purchasing.PurchaseProcessingResult.Pending;
                }

                try
                {
                   
                    if (paymentType.IsMultiplayer)
                    {
                        // The receipt is registered with the server; a false result is reported,
                        // and the transaction is still closed with Complete.
                        var success = ClientTGHelper.Current.RegisterPurchase(args.Receipt);
                        if(!success)
                        {
                            MessageBox.Show("There is delay in purchase processing. Please, contact developers.");
                            return PurchaseProcessingResult.Complete;
                        }

                        
                        // When a multiplayer game is loaded, its data is refreshed before the
                        // success message so the coin display shows the new balance.
                        if (GameHelper.CurrentMP != null)
                        {
                            ProgressWindowController.Instance.Show(()=>
                            {
                                GameHelper.CurrentMP.Refresh();
                            }, (e, s) =>
                            {
                                MessageBox.Show("Purchase succeeded!");
                                MPProductsController.RefreshCoins();
                            }, false);
                            
                        }
                        else
                        {
                            MessageBox.Show("Purchase succeeded!");
                        }
                    }
                    else
                    {
                        // Single-player purchases are applied to the local game and the coin
                        // display is refreshed right away.
                        GameHelper.CurrentSP.Purchase(paymentType);
                        SPProductsController.RefreshCoins();
                        MessageBox.Show("Purchase succeeded!");
                    }

                    return PurchaseProcessingResult.Complete;
                }
                catch (PurchaseFailedException ex)
                {
                    // A PurchaseFailedException closes the transaction with Complete, while any
                    // other exception leaves it Pending for another attempt.
                    MessageBox.Show("Error occured while processing purchase! " + ex.Message);
                    return PurchaseProcessingResult.Complete;
                }
                catch(System.Exception e)
                {
                    MessageBox.Show("Error occured while processing purchase! " + e.Message);
                    return PurchaseProcessingResult.Pending;
                }
            };

            SaveSyncService.Initialize();

            if(UnityEngine.PlayerPrefs.HasKey("UserLanguage"))
            {
                // A saved language choice overrides the system-language default set earlier.
                GlobalSettings.Language = Language.GetById(UnityEngine.PlayerPrefs.GetInt("UserLanguage"));
            }

            _initialized = true;
            
        }
    }
}
