/*
 * Declares a contract for supplying a Texture2D, optionally chosen by profile and password.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Voyager
{
    #region INTERFACES
    public interface ITexture2D
    {
        UnityEngine.Texture2D GetTexture(ParameterProfile p_profile = null, string p_password = null);
    }


    #endregion // INTERFACES
}
