/*
 * Works with numeric variables and small calculations for the loop system. Activation with addto
 * adds a number to a named variable, and get-parameter answers percent, session token,
 * interpolation and magnitude queries. Inputs arrive as strings from parameter profiles, are
 * parsed to floats and go back as strings. Set-parameter does nothing and returns false. Variables
 * are read and written through the inherited GetVariable and SetVariable.
 */
using UnityEngine;

namespace Voyager
{
    public class VOMath : VOBaseLoop
    {
        protected sealed override void BaseLoopAwake()
        {

        }

        /// <summary>
        /// Only addto with a text value is handled; every other activation returns false.
        /// </summary>
        protected sealed override bool BaseLoopActivate(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("addto", IndexType.text))
            {
                return AddToVariable(p_action);
            }

            return false;
        }

        protected sealed override bool BaseLoopSetParameter(ActionBlock p_action)
        {
            return false;
        }

        private bool AddToVariable(ActionBlock p_action)
        {
            // The text value of addto names the variable, and the action parameter is the amount
            // to add.
            p_action.ParmProfile.CheckParameter("addto", IndexType.text, out string l_variable);

            string l_value = p_action.GetParameter();

            return AddToVariable(l_variable, l_value);
        }

        /// <summary>
        /// A non-numeric or unset variable is overwritten with the amount, not added to, so "3"
        /// plus "2" gives "5" and "abc" plus "2" gives "2". A non-numeric amount returns false and
        /// changes nothing.
        /// </summary>
        private bool AddToVariable(string p_variable, string p_value)
        {
            if (float.TryParse(p_value, out float l_value))
            {
                if (float.TryParse(GetVariable(p_variable), out float l_variable))
                {
                    Add(l_variable, l_value, out float l_add);
                    return SetVariable(p_variable, l_add.ToString());
                }
                else
                {
                    return SetVariable(p_variable, l_value.ToString());
                }
            }

            return false;
        }

        public void Add(float p_variable, float p_value, out float p_result)
        {
            p_result = p_variable + p_value;
        }

        /// <summary>
        /// "invalid" is left in the result whenever parsing or the division fails.
        /// </summary>
        private bool Percent(string p_numerator, string p_denominator, out string p_result)
        {
            p_result = "invalid";
            if (float.TryParse(p_numerator, out float l_numerator) && float.TryParse(p_denominator, out float l_denominator))
            {
                if (Percent(l_numerator, l_denominator, out float l_result))
                {
                    p_result = l_result.ToString();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only a positive denominator is accepted; zero or a negative one yields 0 and false. The
        /// result is a ratio, not a percentage: 1 and 4 give 0.25.
        /// </summary>
        public bool Percent(float p_numerator, float p_denominator, out float p_result)
        {
            p_result = 0f;
            if (p_denominator > 0)
            {
                p_result = p_numerator / p_denominator;

                return true;
            }

            return false;
        }

        protected sealed override string BaseLoopGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            if (p_profile != null)
            {
                if (p_profile.CheckParameter("percent"))
                {                    
                    if (!p_profile.CheckParameter("numerator", IndexType.noindex, out string l_numerator) && !p_profile.CheckParameter("denominator", IndexType.noindex, out string l_denominator))
                    {
                        if (Percent(l_numerator, l_denominator, out string l_result))
                        {
                            return l_result;
                        }
                    }
                }
                else if (p_profile.CheckParameter("sessiontoken"))
                {
                    return DataUtilities.SessionToken();
                }
                else if (p_profile.CheckParameter("interpolation"))
                {
                    return Interpolate(p_profile);
                }
                else if (p_profile.CheckParameter("magnitude"))
                {
                    return Magnitude(p_profile);
                }
            }

            return null;
        }

        /// <summary>
        /// The text value is only logged, and the numeric value is the current value. It is mapped
        /// linearly from the from range to the to range, each a Vector2 of start,end. Value 5 with
        /// from 0,10 and to 100,200 gives 100*5/10+100 = 150. Any missing part returns an empty
        /// string.
        /// </summary>
        private string Interpolate(ParameterProfile p_profile)
        {
            p_profile.CheckParameter("interpolation", IndexType.text, out string l_interpolation);
            if (debugToConsole)
            {
                Debug.Log(l_interpolation);
            }

            if (p_profile.CheckParameter("interpolation", IndexType.number, out string l_currentValue))
            {
                if (p_profile.CheckParameter("from", IndexType.text, out string l_fromRange) && DataUtilities.StringToVector2(l_fromRange, out Vector2 l_from))
                {
                    if (p_profile.CheckParameter("to", IndexType.text, out string l_toRange) && DataUtilities.StringToVector2(l_toRange, out Vector2 l_to))
                    {
                        float l_toSpan = l_to.y - l_to.x;
                        float l_offset = float.Parse(l_currentValue) - l_from.x;
                        float l_fromSpan = l_from.y - l_from.x;
                        float l_result = l_toSpan * l_offset / l_fromSpan + l_to.x;

                        return l_result.ToString();
                    }
                }
            }

            return string.Empty;
        }

        private string Magnitude(ParameterProfile p_profile)
        {
            // The text value is parsed as a Vector3 and its length is returned, so 3,4,0 gives
            // "5". Unparsable input returns an empty string.
            if (p_profile.CheckParameter("magnitude", IndexType.text, out string l_vector3) && DataUtilities.StringToVector3(l_vector3, out Vector3 l_vector))
            {
                return l_vector.magnitude.ToString();
            }

            return string.Empty;
        }
    }
}
