/*
 * Controls a SpriteRenderer from action blocks. It switches the renderer on or off, swaps the
 * sprite, and sets colour or alpha. The static helpers find sprites in the application atlas, in
 * Resources or in a file, and wrap textures as sprites; the renderer lookup elsewhere also uses
 * the atlas helper. UpdateSprite tries the action's source texture first, then the atlas,
 * Resources, file and asset-bundle lookups in turn, and finally an optional fallback atlas name.
 */
using UnityEngine;

namespace Voyager
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class VOSprite : VOBaseLoop
    {
        SpriteRenderer spriteComp;

        /// <summary>
        /// Returns null when the application has no sprite atlas or the atlas has no sprite by that
        /// name.
        /// </summary>
        public static Sprite GetSpriteFromAtlas(string p_name)
        {
            if (VOApplication.appSpriteAtlas != null)
            {
                return VOApplication.appSpriteAtlas.GetSprite(p_name);
            }

            return null;
        }

        /// <summary>
        /// Wraps the whole texture with a centred pivot at 100 pixels per unit; a null texture
        /// gives a null sprite and false.
        /// </summary>
        public static bool CreateSprite(Texture2D p_texture, out Sprite p_sprite)
        {
            p_sprite = null;

            if (p_texture != null)
            {
                p_sprite = Sprite.Create(p_texture, new Rect(0f, 0f, p_texture.width, p_texture.height), new Vector2(0.5f, 0.5f), 100.0f);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The trimmed name is appended to the application's image resource folder to form the
        /// Resources path.
        /// </summary>
        public static Sprite GetSpriteFromResources(string p_name)
        {
            if (string.IsNullOrEmpty(p_name))
            {
                return null;
            }

            return Resources.Load<Sprite>(VOApplication.appImageResourceFolder + p_name.Trim());
        }

        public static Sprite GetSpriteFromFile(string p_fileName, bool p_debug = false)
        {
            Texture2D texture = BaseAction.DeSerializeTexture(p_fileName, p_debug);

            if (texture != null)
            {
                CreateSprite(texture, out var sprite);
                return sprite;
            }

            return null;
        }

        protected sealed override void BaseLoopAwake()
        {
            spriteComp = GetComponent<SpriteRenderer>();
        }

        protected sealed override void BaseLoopStart()
        {
            // Applies the stored componentState when the object starts, so the renderer's enabled
            // flag matches it from the first frame.
            SetState(componentState);
        }

        protected sealed override bool BaseLoopSetParameter(ActionBlock p_action)
        {
            // The first matching parameter wins; a componentstate value that does not parse as an
            // ObjectState returns false.
            if (p_action.ParmProfile.CheckParameter("componentstate"))
            {
                if (DataUtilities.EnumParameter(p_action.GetParameter(), out ObjectState l_state))
                {
                    SetState(l_state);
                    return true;
                }
            }
            else if (p_action.ParmProfile.CheckParameter("sprite"))
            {
                return UpdateSprite(p_action);
            }
            else if (p_action.ParmProfile.CheckParameter("color"))
            {
                return SetSpriteColor(p_action);
            }
            else if (p_action.ParmProfile.CheckParameter("alpha"))
            {
                return SetSpriteColorAlpha(p_action);
            }

            return false;
        }

        /// <summary>
        /// Re-fetches the renderer if it is unset, because this method can be called from Start or
        /// an action before Awake has stored it.
        /// </summary>
        private void SetState(ObjectState p_state)
        {
            if (spriteComp == null)
            {
                spriteComp = GetComponent<SpriteRenderer>();
            }

            spriteComp.enabled = (p_state == ObjectState.Enabled);
        }

        private bool UpdateSprite(ActionBlock p_action)
        {
            if (spriteComp == null)
            {
                spriteComp = GetComponent<SpriteRenderer>();
            }

            if (p_action != null)
            {
                Sprite sprite;

                // Get texture from the action source and set the sprite
                if (CreateSprite(p_action.Source.GetTexture(), out sprite))
                {
                    // Set sprite from a texture
                    return spriteComp.sprite = sprite;
                }

                // The optional nosource value names an atlas sprite to show when the file lookup
                // fails.
                p_action.ParmProfile.CheckParameter("nosource", out var noSource);

                // get the file reference from the parameter
                string fileName = p_action.GetParameter();
                return UpdateSprite(fileName, noSource);
            }
            else
            {
                // A null action goes straight to the name-based lookup with an empty file name.
                return UpdateSprite();
            }
        }

        /// <summary>
        /// Tries the atlas, Resources, the file and the asset bundle in that order, stopping at the
        /// first hit. Only when all four miss is a warning logged and the nosource atlas sprite
        /// tried; false means nothing was assigned.
        /// </summary>
        private bool UpdateSprite(string p_fileName = "", string p_noSource = "")
        {
            if (spriteComp == null)
            {
                spriteComp = GetComponent<SpriteRenderer>();
            }
            // Grab the image file name from parameters
            Sprite spriteImage = GetSpriteFromAtlas(p_fileName);

            // grab reference to atlas if render lib is set.
            // try to load the image from resources
            if (spriteImage == null)
            {
                spriteImage = GetSpriteFromResources(p_fileName);

                if (spriteImage == null)
                {
                    spriteImage = GetSpriteFromFile(p_fileName, debugToConsole);

                    if (spriteImage == null)
                    {
                        var assetTexture = Network.VOAssetBundle.GetTexture2D(p_fileName);

                        if (assetTexture != null)
                        {
                            CreateSprite(assetTexture, out spriteImage);
                        }
                        else
                        {
                            DebugActionObject("WARNING: Image asset (" + p_fileName + ") wasn't found");

                            if (!string.IsNullOrEmpty(p_noSource))
                            {
                                spriteImage = GetSpriteFromAtlas(p_noSource);
                            }

                            if (spriteImage == null)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            // render using the sprite material
            spriteComp.sprite = spriteImage;

            return true;
        }

        private bool SetSpriteColor(ActionBlock p_action)
        {
            if (spriteComp == null)
            {
                spriteComp = GetComponent<SpriteRenderer>();
            }

            if (!DataUtilities.StringToColor(p_action.GetParameter(), out var color))
            {
                return false;
            }

            // Grab the image color from parameters
            spriteComp.color = color;

            return true;
        }

        private bool SetSpriteColorAlpha(ActionBlock p_action)
        {
            if (spriteComp == null)
            {
                spriteComp = GetComponent<SpriteRenderer>();
            }

            string parameter = p_action.GetParameter();

            // Only the alpha is replaced; the current red, green and blue are kept.
            if (DataUtilities.ToSingle(parameter, out var alpha))
            {
                Color color = new Color(spriteComp.color.r, spriteComp.color.g, spriteComp.color.b, alpha);
                spriteComp.color = color;
                return true;
            }

            return false;
        }
    }
}
