using UnityEngine;

namespace Voyager
{
    /// <summary>
    /// Sets the main texture or colour of this object's renderer materials from actions, and
    /// toggles the renderer with the component state.
    /// </summary>
    [RequireComponent(typeof(Renderer))]
    public class VORenderer : VOBaseLoop
    {
        /// <summary>
        /// Renderer being controlled
        /// </summary>
        Renderer meshRenderer;

        /// <summary>
        /// Sealed BaseLoopAwake to be implemented by child class
        /// </summary>
        protected sealed override void BaseLoopAwake()
        {
            // Get the Renderer component attached to this game object
            meshRenderer = GetComponent<Renderer>();
        }

        #region Actions
        /// <summary>
        /// Sealed BaseLoopSetParameter to
        /// be implemented by child class
        /// </summary>
        /// <param name="p_action"></param>
        /// <returns></returns>
        protected sealed override bool BaseLoopSetParameter(ActionBlock p_action)
        {
            // Both material and texture, or material and color, must be present. Texture is
            // checked first.
            if (p_action.ParmProfile.CheckParameter("material"))
            {
                if (p_action.ParmProfile.CheckParameter("texture"))
                {
                    return SetMaterialMainTexture(p_action);
                }

                if (p_action.ParmProfile.CheckParameter("color"))
                {
                    return SetMaterialColor(p_action);
                }
            }

            if (debugToConsole)
            {
                DebugActionObject("WARNING: Action parameters are not Renderer specific" + p_action.DebugActionBlock);
            }

            return false;
        }

        public override void UpdateComponentState(ObjectState p_state)
        {
            // Only Enabled shows the renderer; every other state hides it.
            meshRenderer.enabled = (p_state == ObjectState.Enabled);
            base.UpdateComponentState(p_state);
        }

        private bool SetMaterialMainTexture(ActionBlock p_action)
        {
            Texture2D texture;
            // Get the name of the image
            string imageName = p_action.GetParameter();

            if (string.IsNullOrEmpty(imageName))
            {
                return false;
            }

            // Check for a texture2D source
            ParameterProfile profile = new ParameterProfile("texture");
            // This should capture references to textures in the media dictionary
            texture = p_action.Source.GetTexture(profile);

            if (texture == null)
            {
                Sprite spriteImage;
                // Try to get the texture from the rendered atlas
                spriteImage = VOSprite.GetSpriteFromAtlas(imageName);
                if (spriteImage != null)
                {
                    // A packed sprite's texture is the whole atlas texture, not just the sprite's
                    // region.
                    texture = spriteImage.texture;
                }
                else
                {
                    // Try to load the image from resources
                    texture = TextureUtilities.GetTextureFromResources(imageName, debugToConsole);

                    // If not found in our resources check our asset bundles
                    if (texture == null)
                    {
                        texture = Network.VOAssetBundle.GetTexture2D(imageName);

                        if (texture == null)
                        {
                            // If we dont find it in assetbundles try to load from file
                            texture = TextureUtilities.GetTextureFromFile(imageName, debugToConsole);

                            // If we still haven't found the image fail to set
                            if (texture == null)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            if (p_action.ParmProfile.CheckParameter("material", out var materialName))
            {
                SetMaterialMainTexture(texture, materialName);
            }
            else
            {
                SetMaterialMainTexture(texture);
            }

            return true;
        }

        /// <summary>
        /// Apply a main texture to a material of our renderer
        /// </summary>
        /// <param name="p_texture"></param>
        /// <param name="p_materialName"></param>
        public void SetMaterialMainTexture(Texture2D p_texture, string p_materialName = "")
        {
            if (!string.IsNullOrEmpty(p_materialName))
            {
                // Find the material
                foreach (Material material in meshRenderer.materials)
                {
                    // The first material whose name contains the text, in any case, gets the
                    // change. Renderer.materials hands back per-renderer instances. With no match,
                    // control falls through to the first material.
                    if (material.name.Contains(p_materialName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        material.mainTexture = p_texture;
                        return;
                    }
                }
            }

            // Create a new material
            meshRenderer.material.mainTexture = p_texture;
            return;
        }

        private bool SetMaterialColor(ActionBlock p_action)
        {
            if (!DataUtilities.StringToColor(p_action.GetParameter(), out var color))
            {
                return false;
            }

            if (p_action.ParmProfile.CheckParameter("material", out var materialName))
            {
                SetMaterialColor(color, materialName);
            }
            else
            {
                SetMaterialColor(color);
            }

            return true;
        }

        public void SetMaterialColor(Color p_color, string p_materialName = "")
        {
            // A public entry point that may run before Awake has cached the renderer.
            if (meshRenderer == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(p_materialName))
            {
                // Find the material
                foreach (Material material in meshRenderer.materials)
                {
                    if (material.name.Contains(p_materialName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        material.color = p_color;
                        return;
                    }
                }
            }

            // Create a new material
            meshRenderer.material.color = p_color;
            return;
        }

        #endregion Actions

        protected sealed override string BaseLoopGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            return null;
        }
    }
}
