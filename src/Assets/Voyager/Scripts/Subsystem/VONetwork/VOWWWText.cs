/*
 * Fetches text with an HTTP GET inside a coroutine, so the caller has to run ExecuteWWWGet until
 * it finishes before it reads returnData. A connection, protocol or data-processing error is
 * logged.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Voyager.Network
{
    public class VOWWWText : VONetwork
    {
        // Gets the text at an url into ReturnData (empty when the request fails)
        public IEnumerator ExecuteWWWGet(string p_url)
        {
            returnData = string.Empty;
            DebugActionObject("WWW Get: " + p_url);

            using (var www = UnityWebRequest.Get(p_url))
            {
                yield return www.SendWebRequest();
                // Set to 1 once the request has finished, whether it succeeded or failed.
                progress = 1f;

                if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError || www.result == UnityWebRequest.Result.DataProcessingError)
                {
                    DebugActionObject("WWW Get error: " + www.result.ToString());
                }
                else
                {
                    returnData = www.downloadHandler.text;
                }
            }
        }
    }
}
