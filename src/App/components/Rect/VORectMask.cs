/*
 * Sets the padding of a RectMask2D on the same object from action blocks. BaseLoopSetParameter
 * picks the side named by the padding parameter and calls the matching setter. Each setter parses
 * the value, optionally turns it into a fraction of this rect's width or height through
 * PercentOfRect, and replaces only its own component of the padding Vector4. Nothing is readable
 * back through BaseLoopGetParameter.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Voyager
{
    /// <summary>
    /// Awake fetches both components once; the setters assume the RectMask2D exists.
    /// </summary>
    public class VORectMask : VOBaseLoop
    {
        // Mask whose padding is controlled
        [HideInInspector]
        public RectMask2D rectMask;
        private RectTransform rect;

        /// <summary>
        /// Parsed from the lowercased percent option to choose which side length a fractional
        /// padding is measured against.
        /// </summary>
        public enum RectDimension
        {
            width,
            height
        }

        /// <summary>
        /// Sealed BaseLoopAwake to be implemented by child class
        /// </summary>
        protected sealed override void BaseLoopAwake()
        {
            // get the component being animated
            rect = GetComponent<RectTransform>();
            rectMask = GetComponent<RectMask2D>();
        }

        /// <summary>
        /// Sealed BaseLoopSetParameter to
        /// be implemented by child class
        /// </summary>
        /// <param name="p_action"></param>
        /// <returns></returns>
        protected sealed override bool BaseLoopSetParameter(ActionBlock p_action)
        {
            // Check if action has parameter
            // naming the side of the mask
            // padding to modify
            if (p_action.ParmProfile.CheckParameter("padding", IndexType.text, out string padding))
            {
                if (string.Equals(padding, "left", StringComparison.OrdinalIgnoreCase))
                {
                    return SetLeftPadding(p_action);
                }

                if (string.Equals(padding, "right", StringComparison.OrdinalIgnoreCase))
                {
                    return SetRightPadding(p_action);
                }

                if (string.Equals(padding, "top", StringComparison.OrdinalIgnoreCase))
                {
                    return SetTopPadding(p_action);
                }

                if (string.Equals(padding, "bottom", StringComparison.OrdinalIgnoreCase))
                {
                    return SetBottomPadding(p_action);
                }
            }

            return false;
        }

        /// <summary>
        /// RectMask2D.padding holds left, bottom, right and top in x, y, z and w, so left is the x
        /// component.
        /// </summary>
        private bool SetLeftPadding(ActionBlock p_action)
        {
            if (DataUtilities.ToSingle(p_action.GetParameter(), out float paddingValue))
            {
                // If we apply a percent, calculate offest
                if (p_action.ParmProfile.CheckParameter("percent", out string dimension))
                {
                    bool invert = p_action.ParmProfile.CheckParameter("invert");

                    paddingValue = PercentOfRect(paddingValue, dimension, invert);
                }

                Vector4 newPadding = new Vector4(paddingValue,
                    rectMask.padding.y,
                    rectMask.padding.z,
                    rectMask.padding.w);

                rectMask.padding = newPadding;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Bottom padding is the y component.
        /// </summary>
        private bool SetBottomPadding(ActionBlock p_action)
        {
            if (DataUtilities.ToSingle(p_action.GetParameter(), out float paddingValue))
            {
                // If we apply a percent, calculate offest
                if (p_action.ParmProfile.CheckParameter("percent", out string dimension))
                {
                    bool invert = p_action.ParmProfile.CheckParameter("invert");

                    paddingValue = PercentOfRect(paddingValue, dimension, invert);
                }

                Vector4 newPadding = new Vector4(rectMask.padding.x,
                    paddingValue,
                    rectMask.padding.z,
                    rectMask.padding.w);

                rectMask.padding = newPadding;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Right padding is the z component.
        /// </summary>
        private bool SetRightPadding(ActionBlock p_action)
        {
            if (DataUtilities.ToSingle(p_action.GetParameter(), out float paddingValue))
            {
                // If we apply a percent, calculate offest
                if (p_action.ParmProfile.CheckParameter("percent", out string dimension))
                {
                    bool invert = p_action.ParmProfile.CheckParameter("invert");

                    paddingValue = PercentOfRect(paddingValue, dimension, invert);
                }

                Vector4 newPadding = new Vector4(rectMask.padding.x,
                    rectMask.padding.y,
                    paddingValue,
                    rectMask.padding.w);

                rectMask.padding = newPadding;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Top padding is the w component.
        /// </summary>
        private bool SetTopPadding(ActionBlock p_action)
        {
            if (DataUtilities.ToSingle(p_action.GetParameter(), out float paddingValue))
            {
                // If we apply a percent, calculate offest
                if (p_action.ParmProfile.CheckParameter("percent", out string dimension))
                {
                    bool invert = p_action.ParmProfile.CheckParameter("invert");

                    paddingValue = PercentOfRect(paddingValue, dimension, invert);
                }

                Vector4 newPadding = new Vector4(rectMask.padding.x,
                    rectMask.padding.y,
                    rectMask.padding.z,
                    paddingValue);

                rectMask.padding = newPadding;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Treats p_value as a fraction of this rect's size. Example: 0.25 of a width of 400 gives
        /// 100, or 300 with invert, since 1 - 0.25 = 0.75. An unparsable dimension gives 0.
        /// Enum.TryParse also accepts numeric text, so an undefined number reaches the final return
        /// and yields the bare fraction.
        /// </summary>
        private float PercentOfRect(float p_value, string p_dimension, bool p_invert)
        {
            if (!Enum.TryParse(p_dimension.ToLower(), out RectDimension dimension))
            {
                return 0;
            }

            if (p_invert)
            {
                p_value = 1 - p_value;
            }

            if (dimension == RectDimension.width)
            {
                return (rect.rect.width * p_value);
            }
            else if (dimension == RectDimension.height)
            {
                return (rect.rect.height * p_value);
            }

            return p_value;
        }

        /// <summary>
        /// Sealed BaseLoopGetParameter to
        /// be implemented by child class
        /// </summary>
        /// <param name="p_profile"></param>
        /// <param name="p_password"></param>
        /// <returns></returns>
        protected sealed override string BaseLoopGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            // Always null; padding cannot be queried.
            return null;
        }
    }
}
