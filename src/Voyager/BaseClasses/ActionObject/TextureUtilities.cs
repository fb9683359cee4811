using System;
using UnityEngine;

namespace Voyager
{
    /// <summary>
    /// from Sprite Atlas -> Resources -> FileStorage
    /// </summary>
    public static class TextureUtilities
    {
        /// <summary>
        /// Return a Texture2D retrived from the currently loaded Sprite Atlas;
        /// if executed outside the MasterApp, will return null
        /// </summary>
        /// <param name="p_name">name of the sprite atlas to be retrieved</param>
        /// <param name="p_debug">debug flags enables Cosole debug messages</param>
        /// <returns>Texture2D</returns>
        public static Texture2D GetTextureFromAtlas(string p_name, bool p_debug = false)
        {
            if (VOApplication.appSpriteAtlas != null)
            {
                Texture2D result = VOApplication.appSpriteAtlas.GetSprite(p_name)?.texture;

                if (p_debug)
                {
                    Debug.Log("Texture requested from Sprite Atlas (" +
                               VOApplication.appSpriteAtlas.ToString() + "/" + p_name + ") = " +
                               result?.ToString());
                }

                return result;
            }
            else return null;
        }

        /// <summary>
        /// Return a Texture2D from the application's default Resources folder.
        /// </summary>
        /// <param name="p_name">Name of the resource to be loaded</param>
        /// <param name="p_debug">debug flags enables Cosole debug messages</param>
        /// <returns>Texture2D</returns>
        public static Texture2D GetTextureFromResources(string p_name, bool p_debug = false)

        {
            if (String.IsNullOrEmpty(p_name)) return null;

            Texture2D result = Resources.Load<Texture2D>(VOApplication.appImageResourceFolder + p_name.Trim());

            if (p_debug)
            {
                Debug.Log("Texture requested from Resources (" + VOApplication.appImageResourceFolder +
                          p_name.Trim() + ") = " + result?.ToString());
            }

            return result;
        }

        /// <summary>
        /// Returns a Texture2D stored at local streaged as PNG.
        /// Every png is loaded as RGTA8 (no fliping)
        /// </summary>
        /// <param name="p_name"></param>
        /// <param name="p_debug">debug flags enables Cosole debug messages</param>
        /// <returns></returns>
        public static Texture2D GetTextureFromFile(string p_name, bool p_debug = false)
        {
            Texture2D result = BaseAction.DeSerializeTexture(p_name, false);

            if (p_debug)
            {
                Debug.Log("Texture file requested from local storage (" + p_name + ") = " + result?.ToString());
            }

            return result;
        }
    }
}
