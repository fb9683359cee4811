using UnityEngine;


namespace Voyager
{

  /// <summary>
  /// This is the re-usable MonoBehaviour for the Action Object feature of the <b>Voyager</b> reference solution.
  /// 
  /// Must define a 'Camera' component to this VO Camera game object
  /// </summary>

  [RequireComponent(typeof(Camera))]
  public class VOCamera : MOActionObject
  {
    // This VO Camera Behaviour handle since it will be accessed many times
    private Camera cameraComp;

    // Internal variables

    // Define the current layer being rendered by this camera
    private string renderLayer;

    protected sealed override void MOActionObjectAwake()
    {
      cameraComp = GetComponent<Camera>();
    }
    
    protected sealed override void MOActionObjectStart()
    {
      UpdateComponentState(componentState);
    }

    public override void UpdateComponentState(ObjectState p_state)
    {
      // Set Camera component state
      cameraComp.enabled = p_state == ObjectState.Enabled;

      // Process all other components defined in the class
      base.UpdateComponentState(p_state);
    }

    #region Base Methods Overloaded

    protected sealed override bool MOActionObjectActivate(ActionBlock p_action)
    {
      return false;
    }

    /// <summary>
    /// Set any specific 'Camera' action parameter
    /// </summary>
    /// <param name="p_action"></param>
    protected sealed override bool MOActionObjectSetParameter(ActionBlock p_action)
    {
      if (p_action.ParmProfile.CheckParameter("projection")) return SetCameraProjection(p_action);

      if (p_action.ParmProfile.CheckParameter("clearflags")) return SetClearFlags(p_action);

      if (p_action.ParmProfile.CheckParameter("backgroundcolor")) return SetBackgroundColor(p_action);

      if (p_action.ParmProfile.CheckParameter("fieldofview")) return SetFieldOfView(p_action);

      if (p_action.ParmProfile.CheckParameter("cullingmask")) return SetCullingMask(p_action);

      if (debugToConsole) DebugActionObject("WARNING: Action parameters are not Camera specific" + p_action.DebugActionBlock, null);

      return false;
    }

    private bool SetCullingMask(ActionBlock p_action)
    {
      string layerName = p_action.GetParameter();

      if (LayerMask.NameToLayer(layerName) == -1) return false;

      // if render layer name is valid, update the rendering mask and save internal
      cameraComp.cullingMask = LayerMask.GetMask(layerName);
      renderLayer = layerName;
      return true;
    }

    private bool SetCameraProjection(ActionBlock p_action)
    {
      cameraComp.orthographic = string.Equals(p_action.GetParameter(), "orthographic", System.StringComparison.OrdinalIgnoreCase);
      return true;
    }

    private bool SetClearFlags(ActionBlock p_action)
    {
      if (System.Enum.TryParse(p_action.GetParameter(), out CameraClearFlags clearFlag))
      {
        cameraComp.clearFlags = clearFlag;
        return true;
      }

      return false;
    }

    private bool SetBackgroundColor(ActionBlock p_action)
    {
      if (!DataUtilities.StringToColor(p_action.GetParameter(), out Color color)) return false;

      cameraComp.backgroundColor = color;
      return true;
    }
    private bool SetFieldOfView(ActionBlock p_action)
    {
      if (float.TryParse(p_action.GetParameter(), out float fov))
      {
        cameraComp.fieldOfView = fov;
        return true;
      }

      return false;
    }

    protected sealed override string MOActionObjectGetParameter(ParameterProfile p_profile = null, string p_password = null)
    {
      if (p_profile != null)
      {
        if (p_profile.CheckParameter("layer")) return renderLayer;

        if (debugToConsole) DebugActionObject("INVALID: Parameter Profile", null);
      }
      return null;
    }

    #endregion
  }
}
