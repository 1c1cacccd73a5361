/*
 * Sends an HTTP POST with Unity's WWW and blocks the calling thread until the response arrives.
 * Creating the WWW and every read of its state are handed to ThreadHelper.Invoke. A shared
 * ManualResetEvent signals each step back to the waiting caller. The loop polls about every 100 ms
 * until the request reports an error or completion, then decodes the body as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using DalsaNia.CommonTypes.CpdrDependencies;
using UnityEngine;

namespace Assets.Scripts.UnityHelpers.UnityCpdrDependencies
{
    class HttpNetworking : IHttpNetworking
    {
        /// <summary>
        /// Both timeouts are 10 seconds: one for creating the request, one for each poll of its
        /// state.
        /// </summary>
        private const int big_time_out = 10000;
        private const int small_time_out = 10000;
        /// <summary>
        /// Pause between polls, in milliseconds.
        /// </summary>
        private const int int_time_out = 100;

        public string Post(string url, IEnumerable<KeyValuePair<string, string>> headers, string data)
        {
            var toSend = new Dictionary<string, string>();
            if (headers != null)
            {
                foreach (var header in headers)
                    toSend[header.Key] = header.Value;
            }

            // Set after the caller's headers, so the body is always sent as JSON.
            toSend["Content-Type"] = "application/json";
            if (string.IsNullOrEmpty(data))
                data = "{ }"; // unity WWW object errors out on empty data
            
            WWW request = null;
            var mre = new ManualResetEvent(false);
            Action requestCreation = () =>
                { 
                    request = new WWW(url, Encoding.UTF8.GetBytes(data), toSend);
                    mre.Set();
                };
            ThreadHelper.Invoke(requestCreation);
            // Invoke hands the lambda to ThreadHelper, so the wait throws if it has not run within
            // 10 seconds.
            if (!mre.WaitOne(big_time_out))
                throw new Exception("WWW was not created.");

            // wait for result.
            byte[] bytes = null;
            string error = null;
            bool isDone = false;
            while (true)
            {
                mre.Reset();
                ThreadHelper.Invoke(() =>
                    { 
                        isDone = request.isDone;
                        if (isDone)
                            bytes = request.bytes;
                        error = request.error;
                        mre.Set();
                    });
                if (!mre.WaitOne(small_time_out))
                    throw new Exception("Failed to query WWW object.");

                // The error is checked before completion, so a finished request that carries an
                // error still throws.
                if (!string.IsNullOrEmpty(error))
                    throw new Exception(error);
                else if (isDone)
                    break;
                // poor man's coroutine wait
                mre.Reset();
                mre.WaitOne(int_time_out);
            }

            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }
    }
}
