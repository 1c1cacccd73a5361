using System;
using UnityEngine;

namespace Assets.Scripts.UnityHelpers
{
    public static class LogHelper
    {
        /// <summary>
        /// Sends the errors the game does not catch to the log.
        /// </summary>
        public static void Initialize()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => LogError((Exception)args.ExceptionObject);
        }

        public static void LogError(Exception exception)
        {
            Debug.LogError(exception);
        }
    }
}
