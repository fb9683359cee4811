/*
 * Exposes Unity's PlayerPrefs string storage through the action-object interface. Set-parameter
 * actions store a string under the name in the profile's "key" entry, and get-parameter queries
 * read it back. Remove actions delete either one key or every stored preference. Reads and deletes
 * check HasKey first, so an absent key gives back "keynotfound" or false instead of PlayerPrefs'
 * default value.
 */
using UnityEngine;

namespace Voyager
{
    public class VOPlayerPrefs : MOActionObject
    {
        string value;
        protected sealed override bool MOActionObjectActivate(ActionBlock p_action)
        {
            return false;
        }
        protected sealed override bool MOActionObjectRemoveElement(ActionBlock p_action)
        {
            // "allkeys" is tested before "key", so a profile carrying both wipes every stored
            // preference instead of a single key.
            if (p_action.ParmProfile.CheckParameter("allkeys")) { PlayerPrefs.DeleteAll(); return true; }
            // Here the key name is the action's parameter value, whereas setting and getting take
            // the name from the profile's "key" entry.
            if (p_action.ParmProfile.CheckParameter("key")) return DeleteKey(p_action.GetParameter());
            DebugActionObject("INVALID: Action Target parameters");
            return false;
        }
        protected sealed override bool MOActionObjectSetParameter(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("key", IndexType.text, out string key))
            {
                // The key name comes from the text-typed "key" entry, and the stored string is the
                // action's parameter value.
                SetPlayerPrefsParameter(key, p_action.GetParameter());
                return true;
            }
            DebugActionObject("INVALID: Action Target parameters");
            return false;
        }
        protected sealed override string MOActionObjectGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            if (p_profile != null)
            {
                if (p_profile.CheckParameter("key", IndexType.text, out string key))
                {
                    // An absent key yields the literal "keynotfound", so a stored value with that
                    // same text looks the same as a missing key.
                    return GetPlayerPrefsParameter(key);
                }
                // A profile without a text "key" entry is logged and falls through to null.
                DebugActionObject("INVALID: Parameter Profile");
            }
            return null;
        }
        bool DeleteKey(string p_key)
        {
            // Returns false for a key that was never stored, so the action reports failure instead
            // of a silent no-op.
            if (PlayerPrefs.HasKey(p_key)) { PlayerPrefs.DeleteKey(p_key); return true; }
            return false;
        }
        string GetPlayerPrefsParameter(string p_key)
        {
            if (PlayerPrefs.HasKey(p_key))
            {
                return PlayerPrefs.GetString(p_key);
            }
            return "keynotfound";
        }
        bool SetPlayerPrefsParameter(string p_key, string p_value)
        {
            PlayerPrefs.SetString(p_key, p_value);
            // Only the last string written through this object is kept here.
            value = p_value;
            return true;
        }
    }
}
