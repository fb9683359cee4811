/*
 * Binds whichever Unity text component sits on the same GameObject (legacy Text, TextMeshProUGUI,
 * InputField or TMP_InputField) to a ServerBlock source, so the component shows the source's value
 * and answers styling commands. BaseLoopAwake picks one set of setter delegates and a getter for
 * the component found, and every later path writes or reads text only through those delegates.
 * BaseLoopStart pushes the source value once, syncs component visibility and sets enabled to
 * false; BaseLoopActivate, Loop and a "source" parameter action each push the value again.
 * BaseLoopSetParameter sends named parameter actions to the delegates, while BaseLoopGetParameter
 * and UntagFixedTag read the displayed text back.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Rendering;

namespace Voyager
{
    public class VOText : VOBaseLoop
    {
        public delegate string GetTextDelegate();
        public delegate bool SetAlphaDelegate(string p_size);
        public delegate bool SetColorDelegate(string p_color);
        public delegate bool SetSizeDelegate(string p_size);
        public delegate bool SetStyleDelegate(string p_style);
        public delegate bool SetTextDelegate(string p_text);

        [SerializeField]
        [Tooltip("Server of this Text`s content")]
        private ServerBlock source;
        [SerializeField]
        [Tooltip("Mask applied to Source Parameter. Leave empty to use Source Parametert value")]
        private string sourceMask;

        /// <summary>
        /// Each setter returns false when the component kind does not support the operation or the
        /// input is rejected, and true once the value has been applied.
        /// </summary>
        public SetTextDelegate SetTextValue;
        public SetColorDelegate SetTextColor;
        public SetSizeDelegate SetTextSize;
        public SetAlphaDelegate SetTextAlpha;
        public SetStyleDelegate SetTextStyle;

        /// <summary>
        /// Unlike the setters, this gets no default and stays null when none of the four components
        /// is present; BaseLoopGetParameter checks for that before calling it.
        /// </summary>
        public GetTextDelegate GetTextValue;

        private Text textComp;
        private TextMeshProUGUI tmproComp;
        private InputField inputFieldComp;
        private TMP_InputField tmproInputField;

        private int language;

        // COMMON METHODS

        protected sealed override void BaseLoopAwake()
        {
            textComp = GetComponent<Text>();
            tmproComp = GetComponent<TextMeshProUGUI>();

            inputFieldComp = GetComponent<InputField>();
            tmproInputField = GetComponent<TMP_InputField>();

            // The setters start on the always-false defaults so that, with no text component at
            // all, calls such as SetTextValue(...) in BaseLoopStart still have a target.
            SetTextValue = SetDefaultText;
            SetTextColor = SetDefaultColor;
            SetTextSize = SetDefaultSize;
            SetTextAlpha = SetDefaultAlpha;
            SetTextStyle = SetDefaultStyle;

            // The four blocks run in order and each overwrites the previous assignment, so the
            // last component found wins: an object with both TextMeshProUGUI and TMP_InputField
            // ends up driving the TMP_InputField.
            if (textComp != null)
            {
                SetTextValue = SetTextCompValue;
                SetTextColor = SetTextCompColor;
                SetTextSize = SetTextCompSize;
                SetTextAlpha = SetTextCompAlpha;
                SetTextStyle = SetTextCompStyle;

                GetTextValue = GetTextCompValue;
            }

            if (tmproComp != null)
            {
                SetTextValue = SetTmproCompValue;
                SetTextColor = SetTmproCompColor;
                SetTextSize = SetTmproCompSize;
                SetTextAlpha = SetTmproCompAlpha;
                SetTextStyle = SetTmproCompStyle;

                GetTextValue = GetTmproCompValue;
            }

            if (inputFieldComp != null)
            {
                SetTextValue = SetInputFieldCompValue;
                SetTextColor = SetInputFieldCompColor;
                SetTextSize = SetInputFieldCompSize;
                SetTextAlpha = SetInputFieldCompAlpha;
                SetTextStyle = SetInputFieldCompStyle;

                GetTextValue = GetInputFieldCompValue;
            }

            if (tmproInputField != null)
            {
                SetTextValue = SetTMPInputFieldCompValue;
                SetTextColor = SetTMPInputFieldCompColor;
                SetTextSize = SetTMPInputFieldCompSize;
                SetTextAlpha = SetTMPInputFieldCompAlpha;
                SetTextStyle = SetTMPInputFieldCompStyle;

                GetTextValue = GetTMPInputFieldCompValue;
            }

            // The source is prepared here with the base class's container; BaseLoopStart then
            // calls source.Start before reading its parameter.
            source.Awake(container);

        }

        /// <summary>
        /// Fallback setters used when no supported component exists; they change nothing and report
        /// failure.
        /// </summary>
        private bool SetDefaultText(string p_value)
        {
            return false;
        }

        private bool SetDefaultColor(string p_value)
        {
            return false;
        }

        private bool SetDefaultSize(string p_value)
        {
            return false;
        }

        private bool SetDefaultAlpha(string p_value)
        {
            return false;
        }

        private bool SetDefaultStyle(string p_value)
        {
            return false;
        }

        protected sealed override void BaseLoopStart()
        {
            source.Start();

            // Shows the source's initial value before the component state is applied.
            SetTextValue(source.GetParameter());
            // Brings the enabled flag of each found component in line with the current
            // componentState.
            UpdateComponentState(componentState);
            
            enabled = false;
        }

        protected sealed override bool BaseLoopActivate(ActionBlock p_action)
        {
            // Only a parameterless activation refreshes the text from the source; an activation
            // carrying any parameters returns false without changing anything.
            if (p_action.ParmProfile.Count == 0)
            {
                SetTextValue(source.GetParameter());

                return true;
            }

            return false;
        }

        public override void UpdateComponentState(ObjectState p_newState)
        {
            base.UpdateComponentState(p_newState);

            if (textComp != null)
            {
                // Any state other than ObjectState.Enabled disables the component, so the text is
                // hidden rather than left stale.
                textComp.enabled = p_newState == ObjectState.Enabled;
            }

            if (tmproComp != null)
            {
                tmproComp.enabled = p_newState == ObjectState.Enabled;
            }

            if (inputFieldComp != null)
            {
                inputFieldComp.enabled = p_newState == ObjectState.Enabled;
            }

            if (tmproInputField != null)
            {
                tmproInputField.enabled = p_newState == ObjectState.Enabled;
            }
        }

        protected sealed override bool BaseLoopSetParameter(ActionBlock p_action)
        {
            // The parameter names are tested in this order and the first match handles the action;
            // a match whose delegate is null falls through to the final return false.
            if (p_action.ParmProfile.CheckParameter("color"))
            {
                string l_color = p_action.GetParameter();

                if (SetTextColor != null)
                {
                    return SetTextColor(l_color);
                }
            }
            else if (p_action.ParmProfile.CheckParameter("alpha"))
            {
                string l_alpha = p_action.GetParameter();

                if (SetTextAlpha != null)
                {
                    return SetTextAlpha(l_alpha);
                }
            }
            else if (p_action.ParmProfile.CheckParameter("size"))
            {
                string l_size = p_action.GetParameter();

                if (SetTextSize != null)
                {
                    return SetTextSize(l_size);
                }
            }
            else if (p_action.ParmProfile.CheckParameter("style"))
            {
                string l_style = p_action.GetParameter();

                if (SetTextStyle != null)
                {
                    return SetTextStyle(l_style);
                }
            }
            else if (p_action.ParmProfile.CheckParameter("interactable") && (tmproInputField != null || inputFieldComp != null))
            {
                return SetInputFieldParameter(p_action);
            }
            else if (p_action.ParmProfile.CheckParameter("source"))
            {
                // When the source accepts the action, which is checked with the base class's
                // password, the new source value is shown at once, and true is returned even if no
                // setter is assigned.
                if (source.ExecuteAction(p_action, password))
                {
                    if (SetTextValue != null)
                    {
                        SetTextValue(source.GetParameter());
                    }

                    return true;
                }
            }

            return false;
        }

        private bool SetInputFieldParameter(ActionBlock p_action)
        {
            bool l_isInteractable;

            // bool.TryParse accepts "true" or "false" in any letter case; any other value, such as
            // "1", leaves interactable unchanged and returns false.
            if (bool.TryParse(p_action.GetParameter(), out l_isInteractable))
            {
                // TMP_InputField is checked first, matching the priority BaseLoopAwake gives it
                // when both input fields exist.
                if (tmproInputField != null)
                {
                    tmproInputField.interactable = l_isInteractable;
                }
                else if(inputFieldComp != null)
                {
                    inputFieldComp.interactable = l_isInteractable;
                }

                return true;
            }

            return false;
        }

        public void SetSourceValue(string p_text)
        {
            // The source is updated before the display so that later refreshes from Loop or
            // BaseLoopActivate show the same value instead of reverting it.
            source.SetParameter(p_text);
            SetTextValue(p_text);
        }

        private bool SetTextCompValue(string p_value)
        {
            textComp.text = p_value;
            return true;
        }

        private bool SetTextCompColor(string p_color)
        {
            Color l_outputColor;
            // A colour string that StringToColor rejects leaves the current colour unchanged.
            if (!DataUtilities.StringToColor(p_color, out l_outputColor))
            {
                return false;
            }

            textComp.color = l_outputColor;
            return true;
        }

        private bool SetTextCompSize(string p_size)
        {
            try
            {
                // int.Parse throws on non-integer or out-of-range text, and the catch turns that
                // into false: "14" sets size 14, while "14.5" fails and keeps the old size.
                textComp.fontSize = int.Parse(p_size);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private bool SetTextCompAlpha(string p_alpha)
        {
            try
            {
                // Keeps the current RGB and replaces only alpha; any exception raised while
                // converting the string is caught and reported as false.
                textComp.color = new Color(textComp.color.r, textComp.color.g, textComp.color.b, DataUtilities.ToSingle(p_alpha));
                return true;
            }
            catch
            {
                return false;
            }
        }

        private bool SetTextCompStyle(string p_style)
        {
            // Only "bold" and "normal" are recognised, in any letter case; other styles such as
            // "italic" return false, and assigning Bold replaces the whole style rather than
            // adding to it.
            if (string.Equals(p_style, "bold", StringComparison.OrdinalIgnoreCase))
            {
                textComp.fontStyle = FontStyle.Bold;
            }
            else if (string.Equals(p_style, "normal", StringComparison.OrdinalIgnoreCase))
            {
                textComp.fontStyle = FontStyle.Normal;
            }
            else
            {
                return false;
            }

            return true;
        }

        private bool SetTmproCompValue(string p_value)
        {
            tmproComp.text = p_value;
            return true;
        }

        private bool SetTmproCompColor(string p_color)
        {
            Color l_outputColor;
            if (!DataUtilities.StringToColor(p_color, out l_outputColor))
            {
                return false;
            }

            tmproComp.color = l_outputColor;
            return true;
        }

        private bool SetTmproCompSize(string p_size)
        {
            try
            {
                // fontSize is a float on TextMeshProUGUI, but int.Parse still restricts input to
                // whole numbers, so "12.5" fails here as well.
                tmproComp.fontSize = int.Parse(p_size);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private bool SetTmproCompAlpha(string p_alpha)
        {
            try
            {
                tmproComp.color = new Color(tmproComp.color.r, tmproComp.color.g, tmproComp.color.b, DataUtilities.ToSingle(p_alpha));
                return true;
            }
            catch
            {
                return false;
            }
        }

        private bool SetTmproCompStyle(string p_style)
        {
            if (string.Equals(p_style, "bold", StringComparison.OrdinalIgnoreCase))
            {
                // FontStyles is a flag set; assigning it replaces every existing flag instead of
                // combining with them.
                tmproComp.fontStyle = FontStyles.Bold;
            }
            else if (string.Equals(p_style, "normal", StringComparison.OrdinalIgnoreCase))
            {
                tmproComp.fontStyle = FontStyles.Normal;
            }
            else
            {
                return false;
            }

            return true;
        }

        private bool SetInputFieldCompValue(string p_value)
        {
            inputFieldComp.text = p_value;

            return true;
        }

        /// <summary>
        /// Input fields support only text changes here; colour, size, alpha and style requests all
        /// report failure.
        /// </summary>
        private bool SetInputFieldCompColor(string p_color)
        {
            return false;
        }

        private bool SetInputFieldCompSize(string p_size)
        {
            return false;
        }

        private bool SetInputFieldCompAlpha(string p_alpha)
        {
            return false;
        }

        private bool SetInputFieldCompStyle(string p_style)
        {
            return false;
        }

        private bool SetTMPInputFieldCompValue(string p_value)
        {
            tmproInputField.text = p_value;

            return true;
        }

        private bool SetTMPInputFieldCompColor(string p_color)
        {
            return false;
        }

        private bool SetTMPInputFieldCompSize(string p_size)
        {
            return false;
        }

        private bool SetTMPInputFieldCompAlpha(string p_alpha)
        {
            return false;
        }

        private bool SetTMPInputFieldCompStyle(string p_style)
        {
            return false;
        }

        protected sealed override void Loop(bool p_editor)
        {
            // Each call writes the source's current value into the component and replaces whatever
            // text it holds, including text a user has typed into an input field.
            SetTextValue(source.GetParameter());
        }

        protected sealed override string BaseLoopGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            // Only a "text" request is answered: the displayed text, passed through
            // DataUtilities.ProcessString. A null profile, any other parameter name or a missing
            // component gives null.
            if (p_profile != null && p_profile.CheckParameter("text") && GetTextValue != null)
            {
                return DataUtilities.ProcessString(GetTextValue());
            }

            return null;
        }

        private string GetTextCompValue()
        {
            return textComp.text;
        }

        private string GetTmproCompValue()
        {
            return tmproComp.text;
        }

        private string GetInputFieldCompValue()
        {
            return inputFieldComp.text;
        }

        private string GetTMPInputFieldCompValue()
        {
            return tmproInputField.text;
        }

        public override string UntagFixedTag(string p_variable, string p_fullTag, string p_source)
        {
            string l_source = p_source;

            if (string.Equals("<text>", p_variable, StringComparison.OrdinalIgnoreCase))
            {

                // p_fullTag is used as a regular-expression pattern, matched without regard to
                // case; "$" in the text is doubled because Regex.Replace treats "$" as a
                // substitution marker, so a displayed "$5" is inserted as "$5" rather than as
                // group 5.
                return System.Text.RegularExpressions.Regex.Replace(l_source, p_fullTag, GetTextValue().Replace("$", "$$"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                
            }
            else
            {
                // Any tag other than "<text>" is resolved by the base class.
                return base.UntagFixedTag(p_variable, p_fullTag, l_source);
            }
        }
    }
}
