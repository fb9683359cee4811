using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Voyager
{
  /// <summary>
  /// This is the main Canvas MonoBehaviour of the <b>Voyager</b> reference solution.
  /// Intended to be used with Unity UI system
  /// </summary>
  [RequireComponent(typeof(Canvas))]
  [RequireComponent(typeof(CanvasGroup))]
  [RequireComponent(typeof(GraphicRaycaster))]
  public class VOCanvas : MOActionObject
  {
    #region Public Variables

    [Tooltip("Duration of the Alpha animations")]
    public float animDuration = 1.0f;

    #endregion

    #region Private and Serialized Variables

    [Tooltip("Camera Tag name. Will change camera render mode to Screen Space - Camera")]
    [SerializeField]
    private string cameraTag;

    [Tooltip("This Canvas Plane distance")]
    [SerializeField]
    private int distance;

    // Handlers
    private Canvas canvas;
    private CanvasGroup canvasGroup;
    private GraphicRaycaster graphicRaycaster;
    private RectTransform rect;

    #endregion

    /// <summary>
    /// Runs SetCanvasCamera only after the render mode is switched, and only when a camera tag is
    /// set; with no tag the canvas keeps its scene render mode.
    /// </summary>
    protected sealed override void MOActionObjectAwake()
    {
      // Set components
      rect = GetComponent<RectTransform>();
      canvas = GetComponent<Canvas>();
      canvasGroup = GetComponent<CanvasGroup>();
      graphicRaycaster = GetComponent<GraphicRaycaster>();

      // default to camera mode if a camera tag is defined
      if (!string.IsNullOrEmpty(cameraTag)) canvas.renderMode = RenderMode.ScreenSpaceCamera;

      SetCanvasCamera();
    }

    /// <summary>
    /// Any state other than Enabled disables the Canvas component, so the canvas stops drawing
    /// while the GameObject stays active.
    /// </summary>
    public override void UpdateComponentState(ObjectState p_state)
    {
      base.UpdateComponentState(p_state);

      // enable/disable canvas
      canvas.enabled = p_state == ObjectState.Enabled;
    }

    /// <summary>
    /// Returns false when no GraphicRaycaster is found, so the componentstate action reports
    /// failure.
    /// </summary>
    private bool SetGraphicRayCasterState(ObjectState p_state)
    {
      if (graphicRaycaster == null) return false;

      graphicRaycaster.enabled = p_state == ObjectState.Enabled;
      return true;
    }

    private void SetCanvasCamera()
    {
      if (string.IsNullOrEmpty(cameraTag) || canvas == null) return;

      try
      {
        // FindGameObjectWithTag throws when the tag is not defined in the project, which the catch
        // below reports.
        var objCamera = GameObject.FindGameObjectWithTag(cameraTag);
        if (objCamera == null) return;

        // This is null if the tagged object has no Camera.
        canvas.worldCamera = objCamera.GetComponent<Camera>();

        // update the distance for this canvas in relation to the camera
        canvas.planeDistance = distance;
      }
      catch
      {
        DebugActionObject("INVALID: Camera Tag not defined");
      }
    }

    protected sealed override bool MOActionObjectActivate(ActionBlock p_action)
    {
      // parameter = IN
      if (p_action.ParmProfile.CheckParameter("fadein", IndexType.noindex)) return FadeIn(p_action);

      // parameter = OUT
      if (p_action.ParmProfile.CheckParameter("fadeout")) return FadeOut(p_action);

      DebugActionObject("Incorrect Action Parameter for the Operation");
      return false;
    }

    protected sealed override bool MOActionObjectSetParameter(ActionBlock p_action)
    {
      // If the state value does not parse, control leaves this branch and reaches the final return
      // false.
      if (p_action.ParmProfile.CheckParameter("componentstate"))
      {
        if (DataUtilities.EnumParameter(p_action.GetParameter(), out ObjectState state))
        {
          // turn this object on/off
          if (p_action.ParmProfile.CheckParameter("graphicraycaster"))
            // set the Graphic Raycaster state
            return SetGraphicRayCasterState(state);

          // set this canvas state
          UpdateComponentState(state);
          return true;
        }
      }

      else if (p_action.ParmProfile.CheckParameter("alpha", IndexType.noindex))
      {
        // check if we can parse the alpha value
        if (!DataUtilities.ToSingle(p_action.GetParameter(), out float value)) return false;

        bool noInteractivity = p_action.ParmProfile.CheckParameter("nointeractivity");

        // set the alpha without animations
        UpdateAlpha(value, false, noInteractivity);
        return true;
      }

      else if (p_action.ParmProfile.CheckParameter("alpha", IndexType.number, out string alphaIndex))
      {
        // check if we can parse the alpha value
        if (!DataUtilities.ToSingle(p_action.GetParameter(), out float value)) return false;

        // The parse result is not checked. A duration that is not positive makes StartAnimate fall
        // back to animDuration; index "2" gives a 2-second fade.
        DataUtilities.ToSingle(alphaIndex, out float duration);

        // animate the alpha value
        StartCoroutine(StartAnimate(value, duration));
        return true;
      }

      else if (p_action.ParmProfile.CheckParameter("blocksraycasts"))
      {
        // parse the boolean value
        canvasGroup.blocksRaycasts = bool.Parse(p_action.GetParameter());
        return true;
      }

      else if (p_action.ParmProfile.CheckParameter("interactable"))
      {
        // parse the boolean value
        canvasGroup.interactable = bool.Parse(p_action.GetParameter());
        return true;
      }

      else if (p_action.ParmProfile.CheckParameter("rendermode"))
        // set the render mode
        return SetRenderMode(p_action);

      return false;
    }

    private bool SetRenderMode(ActionBlock p_action)
    {
      // Enum.TryParse is case-sensitive here and also accepts numeric strings.
      if (System.Enum.TryParse(p_action.GetParameter(), out RenderMode renderMode))
      {
        canvas.renderMode = renderMode;

        if (renderMode == RenderMode.ScreenSpaceCamera)
          // set camera auto
          SetCanvasCamera();

        return true;
      }

      return false;
    }

    public bool FadeIn(ActionBlock p_action)
    {
      // make sure this canvas is active so animations can run
      UpdateComponentState(ObjectState.Enabled);

      UpdateAlpha(1.0f, p_action.ParmProfile.CheckParameter("animate"), p_action.ParmProfile.CheckParameter("nointeractivity"));
      return true;
    }

    public bool FadeOut(ActionBlock p_action)
    {
      // Interactivity is always removed at once, even while the fade-out is still animating.
      UpdateAlpha(0.0f, p_action.ParmProfile.CheckParameter("animate"), true);
      return true;
    }

    public void UpdateAlpha(float p_targetAlpha, bool p_animate, bool p_noInteractivity)
    {
      // Set before the branch, so interactivity changes even when the alpha is already at its
      // target.
      canvasGroup.interactable = !p_noInteractivity;
      canvasGroup.blocksRaycasts = !p_noInteractivity;

      // check if we animating
      if (!p_animate)
      {
        canvasGroup.alpha = p_targetAlpha;

        // disable canvas if Alpha == 0
        if (p_targetAlpha == 0.0f) UpdateComponentState(ObjectState.Disabled);
      }

      // check if alpha needs to change
      else if (canvasGroup.alpha != p_targetAlpha)
      {
        // make sure this canvas is enabled
        gameObject.SetActive(true);
        StartCoroutine(StartAnimate(p_targetAlpha));
      }
    }

    /// <summary>
    /// Linear ramp from the current alpha. With 0 to 1 over 1 second at 0.02 s per frame, each
    /// frame adds 0.02.
    /// </summary>
    private IEnumerator StartAnimate(float p_targetAlpha, float p_duration = 0.0f)
    {
      float currAlpha = canvasGroup.alpha;
      // The step is fixed at the start, so alpha changes made elsewhere during the fade are not
      // corrected.
      float delta = p_targetAlpha - currAlpha;

      float currTime = 0.0f;
      float endTime = p_duration > 0.0f ? p_duration : animDuration;

      while (currTime < endTime)
      {
        currTime += Time.deltaTime;
        currAlpha += Time.deltaTime / endTime * delta;

        // set new Alpha
        canvasGroup.alpha = currAlpha;

        yield return null;
      }

      // The last frame can overshoot: 0.3 s frames over 1 s end at 1.2 s. This snaps to the exact
      // target.
      canvasGroup.alpha = p_targetAlpha;

      // disable canvas if alpha is 0
      if (p_targetAlpha == 0.0f) UpdateComponentState(ObjectState.Disabled);
    }

    protected sealed override string MOActionObjectGetParameter(ParameterProfile p_profile = null, string p_password = null)
    {
      if (p_profile != null)
      {
        if (p_profile.CheckParameter("width")) return rect.rect.width.ToString();

        if (p_profile.CheckParameter("height")) return rect.rect.height.ToString();

        DebugActionObject("INVALID: Parameter Profile");
      }
      // Null when no profile is given or the profile matches neither width nor height.
      return null;
    }
  }
}
