/*
 * Opens a store review page chosen by the runtime platform, using link strings that static
 * Initialize stores once, so Initialize must run before RedirectToReview.
 */
using UnityEngine;

namespace Assets.Scripts.UnityHelpers
{
    internal class ReviewHelper
    {
        private static string _windows8_1;
        private static string _windows10;
        private static string _android;

        public ReviewHelper()
        {

        }

        public static bool IsSupported { get { return true; } }

        public static void Initialize(string android, string win10, string win8_1)
        {
            _windows8_1 = win8_1;
            _windows10 = win10;
            _android = android;
        }

        /// <summary>
        /// Universal Windows players on ARM, x64 or x86 open the Windows 10 link and Android opens
        /// its own; any other platform returns without opening anything.
        /// </summary>
        public static void RedirectToReview()
        {
            if (Application.platform == RuntimePlatform.WSAPlayerARM ||
                Application.platform == RuntimePlatform.WSAPlayerX64 ||
                Application.platform == RuntimePlatform.WSAPlayerX86)
            {
                Application.OpenURL(_windows10);
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                Application.OpenURL(_android);
            }
        }
    }
}
