using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Voyager
{
  /// <summary>
  /// This is the Device Camera MonoBehaviour of the <b>Voyager</b> reference solution.
  /// </summary>

  public class VODeviceCamera : MOActionObject, ITexture2D
  {
    // FIELDS
    #region Public Variables

    public Texture2D screenShot;

    #endregion

    #region Private Variables

    private WebCamDevice[] cameraList;
    private bool cameraIsEnabled;

    // Handlers
    private WebCamTexture deviceCam;

    #endregion

    public RawImage rawImage;
    public AspectRatioFitter aspectFitter;

    /// <summary>
    /// Update reads deviceCam every frame, so the component stays disabled until PlayCamera
    /// succeeds.
    /// </summary>
    protected sealed override void MOActionObjectAwake()
    {
      // disable the monoBehaviour for texture generation
      enabled = false;

      FindCameras();
      StopCamera();
    }

    protected sealed override bool MOActionObjectActivate(ActionBlock p_action)
    {
      if (p_action.ParmProfile.CheckParameter("enablecamera"))
      {
        // Started by name, so renaming EnableCamera breaks this call without a compile error.
        StartCoroutine("EnableCamera");
        return true;
      }

      if (p_action.ParmProfile.CheckParameter("play"))
        return PlayCamera(p_action);

      if (p_action.ParmProfile.CheckParameter("stop"))
        return StopCamera();

      if (p_action.ParmProfile.CheckParameter("takescreenshot"))
      {
        StartCoroutine(TakeScreenshot(p_action));
        return true;
      }

      return false;
    }

    private void FindCameras()
    {
      // get all available cameras
      cameraList = WebCamTexture.devices;

      // no camera detected
      if (cameraList.Length == 0)
      {
        // deviceCam stays null here, so PlayCamera later returns false.
        DebugActionObject("INVALID: No Cameras detected");
        return;
      }

      // get the first available BACK facing camera (device camera)
      for (int i = 0; i < cameraList.Length; i++)
      {
        if (!cameraList[i].isFrontFacing)
        {
          // Screen size is only a requested resolution; the device may deliver another.
          deviceCam = new WebCamTexture(cameraList[i].name, Screen.width, Screen.height);
          break;
        }
      }

      // if nothing found, use the default FaceCam
      if (deviceCam == null)
      {
        deviceCam = new WebCamTexture();
      }
    }

    private IEnumerator EnableCamera()
    {
      yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
      cameraIsEnabled = Application.HasUserAuthorization(UserAuthorization.WebCam);

      SendResultEvent("enablecamera", cameraIsEnabled ? "success" : "fail");
    }

    private bool PlayCamera(ActionBlock p_action)
    {
      // EnableCamera must have finished with permission granted before playback can start.
      if (!cameraIsEnabled || deviceCam == null) return false;

      // set RawImage texture intialize
      rawImage.texture = deviceCam;

      // start camera and enable mesh rendering and shader params
      deviceCam.Play();

      // activate Update loop to deliver texture updat in LateUpdate
      enabled = true;

      return true;
    }

    private bool StopCamera()
    {
      // enabled camera if texture is already available
      if (deviceCam != null) deviceCam.Stop();

      // disable texture generation
      enabled = false;

      return true;
    }

    private void FindMicrophones()
    {
    }

    void Update()
    {

      // compute aspect ratio and apply on the height
      float ratio = (float)deviceCam.width / deviceCam.height;
      aspectFitter.aspectRatio = ratio;

      float scaleY = deviceCam.videoVerticallyMirrored ? -1f : 1f;

      rawImage.rectTransform.localScale = new Vector3(1f, scaleY, 1f);

      // Texture pulled from the camera will appear rotated when phone is held in portrait orientation
      int orient = -deviceCam.videoRotationAngle;

      rawImage.rectTransform.localEulerAngles = new Vector3(0, 0, orient);

    }

    /// <summary>
    /// Null until a screenshot has been taken.
    /// </summary>
    public Texture2D GetTexture(ParameterProfile p_profile = null, string p_password = null)
    {
      return screenShot;
    }

    IEnumerator TakeScreenshot(ActionBlock p_action)
    {
      // Sized from rawImage.texture, which is the camera feed only after PlayCamera has run.
      screenShot = new Texture2D(rawImage.texture.width, rawImage.texture.height, TextureFormat.ARGB32, false);

      // this is crazily time-consuming
      screenShot.SetPixels(deviceCam.GetPixels());

      // rotate the captured image when the camera delivers a rotated feed
      for (int turn = 0; turn < deviceCam.videoRotationAngle / 90; turn++)
        screenShot = RotateTexture(screenShot);

      screenShot.Apply();

      // The result event is sent after the current frame has finished rendering.
      yield return new WaitForEndOfFrame();

      if (p_action.ParmProfile.CheckParameter("writetexture"))
      {
        if (BaseAction.SerializeTexture(p_action.GetParameter(), screenShot, debugToConsole))
          SendResultEvent("takescreenshot", "success");
        else
          SendResultEvent("takescreenshot", "fail");
      }

      else SendResultEvent("takescreenshot", "success");

    }

    public Texture2D RotateTexture(Texture2D image)
    {
      // swap width and height for the rotated texture
      var rotated = new Texture2D(image.height, image.width, image.format, false);

      Color32[] pixels = image.GetPixels32(0);
      pixels = RotateTextureGrid(pixels, image.width, image.height);

      rotated.SetPixels32(pixels);
      rotated.Apply();

      return rotated;
    }

    public Color32[] RotateTextureGrid(Color32[] tex, int wid, int hi)
    {
      var rotated = new Color32[wid * hi];

      for (int y = 0; y < hi; y++)
      {
        for (int x = 0; x < wid; x++)
        {
          // Source column x becomes row wid-1-x of a hi-wide grid. With wid 3 and hi 2, pixel
          // (0,0) lands at index 4.
          rotated[y + (wid - 1 - x) * hi] = tex[x + y * wid];
        }
      }

      return rotated;
    }


    private void SendResultEvent(string p_action, string p_result, string p_obs = "")
    {
      // setup and throw action event
      eventData = new VOEventData("", "", "");
      eventData.eventAction = p_action;
      eventData.eventParameter = p_result;
      eventData.eventObs = p_obs;

      BaseEvent.ExecuteEvent(eventData);
    }
  }
}
