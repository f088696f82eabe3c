/*
 * Captures the screen as PNG bytes into the shared static ScreenshotData. The coroutine must be
 * run with StartCoroutine, and a new capture replaces any earlier data.
 */
using System;
using System.Collections;
using UnityEngine;

namespace SRDebugger.Internal
{
    public class BugReportScreenshotUtil
    {
        public static byte[] ScreenshotData;

        public static IEnumerator ScreenshotCaptureCo()
        {
            if (ScreenshotData != null)
            {
                Debug.LogWarning("[SRDebugger] Warning, overriding existing screenshot data.");
            }

            // Waiting for the end of the frame lets rendering finish, so ReadPixels copies the
            // completed frame.
            yield return new WaitForEndOfFrame();

            var tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            tex.Apply();
            ScreenshotData = tex.EncodeToPNG();
            UnityEngine.Object.Destroy(tex);
        }
    }
}
