/*
 * Builds one overlay canvas on first use that draws above the other canvases. It keeps the canvas
 * in CacheHelper so later reads reuse it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UnityHelpers
{
    public static class CanvasHelper
    {
        /// <summary>
        /// Creates the canvas only when the cache has none. The cache is then read again for the
        /// return value, so the caller always gets the cached instance.
        /// </summary>
        public static Canvas Topmost
        {
            get
            {
                const string key = "CanvasHelper.Topmost";
                Canvas cachedVal = CacheHelper.Get<Canvas>(key);
                if (cachedVal == null)
                {
                    GameObject go = new GameObject();
                    go.name = key;

                    cachedVal = go.AddComponent<Canvas>();
                    // 32767 is the largest signed 16-bit value, putting this canvas above every
                    // lower sorting order.
                    cachedVal.sortingOrder = 32767; 
                    cachedVal.renderMode = RenderMode.ScreenSpaceOverlay;

                    var scaler = go.AddComponent<CanvasScaler>();
                    scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                    scaler.referenceResolution = new Vector2(1366f, 768f);
                    // A match value of 0 scales by width only, relative to 1366 pixels.
                    scaler.matchWidthOrHeight = 0f;

                    go.AddComponent<GraphicRaycaster>();
                    CacheHelper.Set(key, cachedVal);
                }

                return CacheHelper.Get<Canvas>(key);
            }
        }
    }
}
