/*
 * Static helpers that run web requests as coroutines on the CoroutineExecutor singleton and report
 * results through callbacks. Each public wrapper starts its matching enumerator, and the
 * enumerators can also be yielded directly from another coroutine. Get hands back the response
 * text, or "" on error. The texture loaders call back only on success and just log on failure. The
 * upload calls back whether it succeeded or not. CheckConnection reports whether a ping finished
 * within the timeout.
 */
using FENLEREN.Debugging;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace FENLEREN.Utils
{
    public static class Web
    {
        public static void UploadTexture(string url, Texture2D tex, Action callback)
        {
            Singleton<CoroutineExecutor>.Instance.StartCoroutine(UploadTextureEnumerator(url, tex, callback));
        }

        public static void GetTexture(string url, Action<Texture> callback)
        {
            Singleton<CoroutineExecutor>.Instance.StartCoroutine(UnityWebRequestTextureEnumerator(url, callback));
        }

        public static IEnumerator UnityWebRequestTextureEnumerator(string url, Action<Texture> cb)
        {
            // The using block disposes the request after the coroutine ends, including through the
            // yield break.
            using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(url))
            {
                yield return request.SendWebRequest();
                if (request.isNetworkError || request.isHttpError)
                    Debug.LogErrorFormat("UnityWebRequestTexture encountered and error: {0}", request.error);
                else
                {
                    Texture texture = DownloadHandlerTexture.GetContent(request);
                    if (texture == null)
                    {
                        Debug.LogError("UnityWebRequestTexture did not return a valid texture");
                        yield break;
                    }
                    cb(texture);
                }
            }
        }

        public static IEnumerator UploadTextureEnumerator(string url, Texture2D tex, Action callback)
        {
            byte[] bytes = tex.EncodeToPNG();
            // The texture is sent as PNG bytes in a PUT body.
            UnityWebRequest www = UnityWebRequest.Put(url, bytes);

            yield return www.SendWebRequest();
            // Only isNetworkError selects the error log, and a non-null callback runs in both
            // cases with no result passed.
            if (www.isNetworkError)
                M.Log("WebUtils", www.error);
            else
                M.Log("WebUtils", "Upload complete!");

            if (callback != null)
                callback();
        }

        public static void LoadTexture(string url, Action<Texture> callback)
        {
            Singleton<CoroutineExecutor>.Instance.StartRoutine(LoadTextureEnumerator(url, callback));
        }
        #region REST GET requests
        public static void Get(string url, Action<string> callback)
        {
            Singleton<CoroutineExecutor>.Instance.StartRoutine(GetRequestEnumerator(url, callback));
        }

        public static IEnumerator GetRequestEnumerator(string url, Action<string> callback)
        {
            WWW request = new WWW(url);

            yield return request;

            // A null or empty error means success. On failure the callback still runs, with "", so
            // callers must treat empty text as a failed request.
            if (string.IsNullOrEmpty(request.error))
                callback(request.text);
            else
            {
                M.LogWarningF("WebUtils", "Url '{0}' returned error: '{1}'", url, request.error);
                callback("");
                yield break;
            }
        }
        #endregion

        public static IEnumerator LoadTextureEnumerator(string url, Action<Texture> callback)
        {
            WWW request = new WWW(url);

            yield return request;

            if (string.IsNullOrEmpty(request.error))
            {
                Texture2D texture = request.texture;
                // A zero width counts as an invalid texture. Both failure branches log and end
                // without calling back.
                if (texture != null && texture.width > 0)
                    callback(texture);
                else
                {
                    M.LogErrorF("WebUtils", "{0} did not return a valid texture", url);
                    yield break;
                }
            }
            else
            {
                M.LogErrorF("WebUtils", "{0} returned error: {1}", url, request.error);
                yield break;
            }
        }

        /// <summary>
        /// The default ping target and a two-second timeout apply unless the caller passes others.
        /// </summary>
        public static void CheckConnection(Action<bool> callback, string pingTarget = "8.8.8.8", float timeout = 2f)
        {
            Singleton<CoroutineExecutor>.Instance.StartRoutine(PingGoogleEnumerator(callback, pingTarget, timeout));
        }

        public static IEnumerator PingGoogleEnumerator(Action<bool> callback, string pingTarget, float timeout)
        {
            // When Unity reports no reachability, the result is false at once and no ping is sent.
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                float waited = 0f;
                float checkInterval = 0.1f;
                Ping ping = new Ping(pingTarget);

                // The loop counts fixed 0.1-second steps rather than measuring real time. With the
                // default timeout of 2, it polls at most 20 times before giving up.
                while (waited < timeout && ping.isDone == false)
                {
                    waited += checkInterval;
                    yield return new WaitForSeconds(checkInterval);
                }

                // The result is true only if the ping finished before the wait ran out.
                callback(ping.isDone);
            }
            else
                callback(false);
        }
    }
}
