/*
 * Drives a UI Image or RawImage on the same GameObject from action blocks. Awake picks
 * component-specific delegates, Start applies the inherited component state, and set-parameter
 * routes named parameters to sprite loading, sizing, masking, color and raycast settings. Every
 * sprite change passes through UpdateSourceImage. It takes a sprite from the action's own source
 * or from the content server field, or it looks a name up in the atlas, Resources, a file and
 * asset bundles in that order, then hands the sprite to SetTextureValue. Get-parameter reports the
 * RectTransform size, and activation can write the current texture out.
 */
using UnityEngine;
using UnityEngine.UI;
using Voyager.Network;

namespace Voyager
{
    public class VOImage : VOBaseInteractable
    {
        public delegate bool SetTextureDelegate(Sprite p_texture);

        public delegate Texture2D GetTextureDelegate();

        public delegate void SetStateDelegate(ObjectState p_state);

        /// <summary>
        /// Content server block, set up in Awake with the container. It supplies the image when no
        /// file name is given and handles source actions.
        /// </summary>
        [Tooltip("Content Server")]
        [SerializeField]
        private ServerBlock source;

        /// <summary>
        /// Assigned in BaseInteractableAwake. It stays on SetDefaultTexture, which returns false,
        /// when neither image component exists, so sprite updates then report failure instead of
        /// throwing.
        /// </summary>
        public SetTextureDelegate SetTextureValue;

        /// <summary>
        /// Left null when neither component exists; SerializeTexture checks for null before calling
        /// it.
        /// </summary>
        public GetTextureDelegate GetTextureValue;

        /// <summary>
        /// Left null without an Image or RawImage, which is why every caller tests it before
        /// invoking.
        /// </summary>
        public SetStateDelegate SetCompState;

        private Image imageComp;

        private RawImage rawImageComp;

        private RectTransform rect;

        protected sealed override void BaseInteractableAwake()
        {
            imageComp = GetComponent<Image>();
            rawImageComp = GetComponent<RawImage>();

            if (imageComp == null && rawImageComp == null && debugToConsole)
            {
                DebugActionObject("Missing Image/Raw Image Component");
            }

            // Set first so the setter is never null; the component checks below overwrite it.
            SetTextureValue = SetDefaultTexture;

            if (imageComp != null)
            {
                SetTextureValue = SetImageCompValue;
                GetTextureValue = GetImageCompValue;

                SetCompState = SetImageState;
            }

            // Checked after Image, so when both components are present the RawImage delegates
            // replace the Image ones.
            if (rawImageComp != null)
            {
                SetTextureValue = SetRawImageCompValue;
                GetTextureValue = GetRawImageCompValue;

                SetCompState = SetRawImageState;
            }

            rect = GetComponent<RectTransform>();

            // Prepared in Awake so that SetState in Start can already read the server block's
            // parameter.
            source.Awake(container);
        }

        private bool SetDefaultTexture(Sprite p_value)
        {
            return false;
        }

        protected sealed override void BaseInteractableStart()
        {
            // Applies the initial state; when that state is Enabled this also loads the image from
            // the content server.
            SetState(componentState);
        }

        private void SetState(ObjectState p_state)
        {
            if (SetCompState != null)
            {
                SetCompState(p_state);
            }

            // Only Enabled triggers a load; the content server's parameter is passed on as the
            // image to load.
            switch (p_state)
            {
                case ObjectState.Enabled:
                    UpdateSourceImage(source.GetParameter());
                    break;
                default:
                    break;
            }
        }

        private void SetImageState(ObjectState p_state)
        {
            if (imageComp != null)
            {
                // The component's enabled flag follows the state: Enabled shows it and any other
                // state hides it.
                imageComp.enabled = p_state == ObjectState.Enabled;
            }
        }

        private void SetRawImageState(ObjectState p_state)
        {
            if (rawImageComp != null)
            {
                rawImageComp.enabled = p_state == ObjectState.Enabled;
            }
        }


        /// <summary>
        /// Reapplies the current component state on each activation. It writes the texture out only
        /// when the profile has writetexture, and otherwise reports success.
        /// </summary>
        protected sealed override bool BaseInteractableActivate(ActionBlock p_action)
        {
            if (SetCompState != null)
            {
                SetCompState(componentState);
            }

            if (p_action.ParmProfile.CheckParameter("writetexture"))
            {
                return SerializeTexture(p_action);
            }

            return true;
        }

        protected sealed override bool BaseInteractableSetParameter(ActionBlock p_action)
        {
            bool l_return = false;

            // With mask, componentstate toggles the Mask component; without it, componentstate
            // toggles the Image or RawImage. A state that fails to parse leaves the result false.
            if (p_action.ParmProfile.CheckParameter("componentstate", IndexType.noindex))
            {
                if (DataUtilities.EnumParameter<ObjectState>(p_action.GetParameter(), out ObjectState l_state))
                {
                    if (p_action.ParmProfile.CheckParameter("mask"))
                    {
                        l_return = SetMaskState(l_state);
                    }
                    else
                    {
                        if (SetCompState != null)
                        {
                            SetCompState(l_state);
                            l_return = true;
                        }
                    }
                }
            }
            else if (p_action.ParmProfile.CheckParameter("mask"))
            {
                // A mask parameter without componentstate is handled only for showmaskgraphic; any
                // other mask parameter returns false.
                if (p_action.ParmProfile.CheckParameter("showmaskgraphic"))
                {
                    return SetShowMaskGraphic(p_action);
                }
            }
            else
            {
                // Tried in order and the first match wins. raycasttarget, alpha and color need the
                // Image component and are passed over when only a RawImage is present.
                if (p_action.ParmProfile.CheckParameter("sourceimage"))
                {
                    return UpdateSourceImage(p_action);
                }

                if (p_action.ParmProfile.CheckParameter("size"))
                {
                    return SetSize(p_action);
                }

                if (imageComp != null && p_action.ParmProfile.CheckParameter("raycasttarget"))
                {
                    // bool.Parse throws a FormatException for text other than true or false,
                    // unlike the TryParse used for showmaskgraphic.
                    imageComp.raycastTarget = bool.Parse(p_action.GetParameter());
                    l_return = true;
                }
                else if (imageComp != null && p_action.ParmProfile.CheckParameter("alpha"))
                {
                    if (!DataUtilities.ToSingle(p_action.GetParameter(), out float l_fade)) return false;
                    Color c_imageColor = imageComp.color;
                    // Only the alpha channel changes and the RGB of the current color is kept; a
                    // value of 0.5 gives half opacity.
                    c_imageColor.a = l_fade;
                    imageComp.color = c_imageColor;
                    l_return = true;
                }
                else if (imageComp != null && p_action.ParmProfile.CheckParameter("color", IndexType.noindex))
                {
                    if (!DataUtilities.StringToColor(p_action.GetParameter(), out Color c_color))
                    {
                        return false;
                    }

                    imageComp.color = c_color;
                    l_return = true;
                }
                else if (p_action.ParmProfile.CheckParameter("source", IndexType.noindex))
                {
                    // The server block receives the action first. The image is then reloaded from
                    // the same action, which tries the action's source texture before using its
                    // parameter as a file name.
                    source.ExecuteAction(p_action, password);

                    return UpdateSourceImage(p_action);
                }
            }

            return l_return;
        }

        private bool SetMaskState(ObjectState p_newState)
        {
            // Returns false when no Mask component is on this object; the state is otherwise
            // applied as enabled or disabled.
            Mask msk = GetComponent<Mask>();
            if (msk != null)
            {
                msk.enabled = p_newState == ObjectState.Enabled;

                return true;
            }

            return false;
        }

        private bool SetShowMaskGraphic(ActionBlock p_action)
        {
            Mask msk = GetComponent<Mask>();
            // Fails when there is no Mask or when the parameter is not true or false, leaving
            // showMaskGraphic unchanged.
            if (msk != null && bool.TryParse(p_action.GetParameter(), out bool l_show))
            {
                msk.showMaskGraphic = l_show;

                return true;
            }

            return false;
        }

        private bool SetImageCompValue(Sprite p_value)
        {
            imageComp.sprite = p_value;

            return true;
        }

        private bool SetRawImageCompValue(Sprite p_value)
        {
            // RawImage takes a texture, so the sprite's whole texture is used, not its sub-rect;
            // null clears the image.
            rawImageComp.texture = p_value == null ? null : p_value.texture; 

            return true;
        }

        /// <summary>
        /// width and height report RectTransform.sizeDelta, not the rendered rect. With
        /// minus=positionx, width subtracts anchoredPosition.x, so width 300 at x 50 returns "250".
        /// A null or unmatched profile returns null.
        /// </summary>
        protected sealed override string BaseInteractableGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            if (p_profile != null)
            {
                if (p_profile.CheckParameter("width"))
                {
                    float l_width = rect.sizeDelta.x;
                    if (p_profile.CheckParameter("minus", IndexType.text, out string l_minus) && string.Equals(l_minus, "positionx", System.StringComparison.OrdinalIgnoreCase))
                    {
                        l_width -= rect.anchoredPosition.x;
                    }

                    return l_width.ToString();
                }
                else if (p_profile.CheckParameter("height"))
                {
                    float l_height = rect.sizeDelta.y;

                    return l_height.ToString();
                }
                else if (debugToConsole)
                {
                    DebugActionObject("INVALID: Parameter Profile");
                }
            }

            return null;
        }

        public bool SetSize(ActionBlock p_action)
        {
            string l_size = p_action.GetParameter();
            // Each flag is true just when the profile carries that parameter name, so
            // preserveaspect is off unless it is given.
            bool l_preserveAspect = p_action.ParmProfile.CheckParameter("preserveaspect");
            bool l_isWidthPercent = p_action.ParmProfile.CheckParameter("widthpercent");
            bool l_isHeightPercent = p_action.ParmProfile.CheckParameter("heightpercent");

            return SetSize(l_size, l_preserveAspect, l_isWidthPercent, l_isHeightPercent);
        }

        /// <summary>
        /// Sizes the RectTransform against the parent's rect, using the sprite's height/width
        /// ratio, or 1 when there is no sprite. Only an Image component is supported. "full" covers
        /// the parent, "fit" stays inside it, the percent flags take a fraction of one parent side,
        /// and any other text is parsed as an x,y pair.
        /// </summary>
        public bool SetSize(string p_size, bool p_preserveAspect = true, bool p_widthPercent = false, bool p_heightPercent = false)
        {
            if (imageComp == null)
            {
                return false;
            }

            RectTransform canvas = transform.parent.GetComponent<RectTransform>();
            float aspect = 1f;
            if (imageComp.sprite != null)
            {
                // Ratio is height over width, so a 200x100 texture gives 0.5.
                aspect = (float)imageComp.sprite.texture.height / imageComp.sprite.texture.width;
            }

            if (string.Equals(p_size, "full", System.StringComparison.OrdinalIgnoreCase))
            {
                float canvasAspect = canvas.rect.height / canvas.rect.width;
                // Full: when the image is relatively taller than the parent, it matches the width
                // and the height overflows. A parent of 800x600 (0.75) with aspect 1.0 gives
                // 800x800.
                if (aspect >= canvasAspect)
                {
                    float vWidth = canvas.rect.width;
                    float vHeight = vWidth * aspect;
                    rect.sizeDelta = new Vector2(vWidth, vHeight);
                }
                else
                {
                    float vHeight = canvas.rect.height;
                    float vWidth = vHeight / aspect;
                    rect.sizeDelta = new Vector2(vWidth, vHeight);
                }

                return true;
            }
            else if (string.Equals(p_size, "fit", System.StringComparison.OrdinalIgnoreCase))
            {
                float canvasAspect = canvas.rect.height / canvas.rect.width;
                // Fit picks the other side: the same 800x600 parent with aspect 1.0 gives 600x600,
                // so the whole image stays within the parent.
                if (aspect >= canvasAspect)
                {
                    float vHeight = canvas.rect.height;
                    float vWidth = vHeight / aspect;
                    rect.sizeDelta = new Vector2(vWidth, vHeight);
                }
                else
                {
                    float vWidth = canvas.rect.width;
                    float vHeight = vWidth * aspect;
                    rect.sizeDelta = new Vector2(vWidth, vHeight);
                }

                return true;
            }
            else if (p_widthPercent)
            {
                // The value is a fraction, so 0.5 of an 800-wide parent gives width 400 and height
                // 400 times aspect. A failed parse ends in false.
                if (DataUtilities.ToSingle(p_size, out float l_width))
                {
                    float vWidth = l_width * canvas.rect.width;
                    float vHeight = vWidth * aspect;
                    rect.sizeDelta = new Vector2(vWidth, vHeight);

                    return true;
                }
            }
            else if (p_heightPercent)
            {
                if (DataUtilities.ToSingle(p_size, out float l_height))
                {
                    float vHeight = l_height * canvas.rect.height;
                    float vWidth = vHeight / aspect;
                    rect.sizeDelta = new Vector2(vWidth, vHeight);

                    return true;
                }
            }
            else if (DataUtilities.StringToVector2(p_size, out Vector2 l_size))
            {
                // Preserving aspect keeps only x and derives the height, so "100,50" with aspect 2
                // becomes 100x200.
                if (p_preserveAspect)
                {
                    float l_height = l_size.x * aspect;
                    rect.sizeDelta = new Vector2(l_size.x, l_height);
                }
                else
                {
                    rect.sizeDelta = l_size;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries the action's own source texture first. If no sprite can be made from it, the
        /// parameter is used as a file name, and the text value of nosource becomes a fallback
        /// atlas name. A null action loads from the content server field.
        /// </summary>
        private bool UpdateSourceImage(ActionBlock p_action)
        {
            if (p_action != null)
            {
                if (VOSprite.CreateSprite(p_action.Source.GetTexture(), out Sprite l_sprite))
                {
                    return SetTextureValue(l_sprite);
                }

                p_action.ParmProfile.CheckParameter("nosource", IndexType.text, out string l_source);

                string l_fileName = p_action.GetParameter();

                return UpdateSourceImage(l_fileName, l_source);
            }

            return UpdateSourceImage();
        }

        private bool UpdateSourceImage(string p_fileName = "", string p_noSource = "")
        {
            if (string.IsNullOrEmpty(p_fileName))
            {
                // With no name the image comes from the content server. If no sprite can be made,
                // this still returns true and the current image is kept.
                return !VOSprite.CreateSprite(source.GetTexture(), out Sprite l_sprite) || SetTextureValue(l_sprite);
            }
            else if (string.Equals(p_fileName, "none", System.StringComparison.OrdinalIgnoreCase))
            {
                // "none", in any case, clears the image by passing a null sprite.
                return SetTextureValue(null);
            }
            // Lookup order is atlas, Resources, file, then asset bundle texture; the first
            // non-null sprite is used.
            Sprite newSprite = VOSprite.GetSpriteFromAtlas(p_fileName);
            if (newSprite == null)
            {
                newSprite = VOSprite.GetSpriteFromResources(p_fileName);
                if (newSprite == null)
                {
                    newSprite = VOSprite.GetSpriteFromFile(p_fileName, debugToConsole);
                    if (newSprite == null)
                    {
                        Texture2D l_tex = VOAssetBundle.GetTexture2D(p_fileName);
                        if (l_tex != null)
                        {
                            VOSprite.CreateSprite(l_tex, out newSprite);
                        }
                        else
                        {
                            if (debugToConsole)
                            {
                                DebugActionObject("WARNING: Image asset (" + p_fileName + ") wasn't found");
                            }

                            // Only reached when every source failed. The fallback is searched in
                            // the atlas alone, and without it the method returns false with the
                            // image unchanged.
                            if (!string.IsNullOrEmpty(p_noSource))
                            {
                                newSprite = VOSprite.GetSpriteFromAtlas(p_noSource);
                            }

                            if (newSprite == null)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            // Guards the delegate even though Awake always assigns it.
            return SetTextureValue != null && SetTextureValue(newSprite);
        }

        private Texture2D GetImageCompValue()
        {
            if (imageComp.sprite != null)
            {
                return imageComp.sprite.texture;
            }

            return null;
        }

        private Texture2D GetRawImageCompValue()
        {
            // The as cast gives null when the RawImage holds a texture that is not a Texture2D,
            // such as a RenderTexture.
            return rawImageComp.texture as Texture2D;
        }

        /// <summary>
        /// Fails when there is no image component or no texture to write. The action's parameter is
        /// passed as the first argument to BaseAction.SerializeTexture.
        /// </summary>
        private bool SerializeTexture(ActionBlock p_action)
        {
            Texture2D l_img = GetTextureValue != null ? GetTextureValue() : null;
            if (l_img == null) return false;

            return BaseAction.SerializeTexture(p_action.GetParameter(), l_img, debugToConsole);
        }
    }
}
