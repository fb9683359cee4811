/*
 * Drives a GameObject's transform from script actions. BaseLoopActivate and BaseLoopSetParameter
 * read an ActionBlock's parameters and dispatch to handlers for rotate, translate, position,
 * rotation and scale, and to setters for a camera-based grid. Each handler turns the action text
 * into a target Vector3 field and checks an optional rule through the attached VORuleNode. It then
 * either applies the change at once, or flags an animation and activates the script so that Loop
 * advances it each frame. Grid positions come from the grid settings of a VOTransformController
 * that acts as grid controller, read through its accessor properties; BaseLoopAwake makes that
 * controller this same component.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Voyager
{
    /// <summary>
    /// Holds both the transform actions and the grid state; when another instance uses this one as
    /// its grid controller, it reads these grid values through the Acc properties.
    /// </summary>
    [RequireComponent(typeof(Transform))]
    public class VOTransformController : VOBaseLoop
    {
        /// <summary>
        /// Smoothing time of the current animation, shared by position, rotation and scale, so
        /// starting one channel while another runs changes the timing of both.
        /// </summary>
        private float duration;
        /// <summary>
        /// Reciprocal of duration, used by continuous animations as the fraction of the vector
        /// applied per second; a duration of 2 gives 0.5, so a (0,90,0) rotation turns 45 degrees
        /// each second.
        /// </summary>
        private float speed;
        /// <summary>
        /// Chooses localEulerAngles over eulerAngles for absolute rotation; each rotate or
        /// set-rotation action resets it from its own local flag.
        /// </summary>
        private bool localRot;
        /// <summary>
        /// Chooses localPosition over position; BaseLoopActivate sets it from the local flag before
        /// dispatch, and both grid translations force it to false.
        /// </summary>
        private bool localPos;
        /// <summary>
        /// Rotation target for SetRotation, or the angle delta applied over one duration for
        /// Rotate.
        /// </summary>
        private Vector3 rotVector;
        /// <summary>
        /// Position target, or the translation delta per duration when moving continuously.
        /// </summary>
        private Vector3 posVector;
        /// <summary>
        /// Target local scale.
        /// </summary>
        private Vector3 sclVector;
        /// <summary>
        /// Per-channel flags that Loop checks each frame; Loop deactivates the script only when all
        /// three are false.
        /// </summary>
        private bool animatingRot;
        private bool animatingPos;
        private bool animatingScl;
        /// <summary>
        /// SmoothDamp velocity state for each channel, carried between frames and into later
        /// animations because nothing here resets it.
        /// </summary>
        private Vector3 rotVel;
        private Vector3 trsVel;
        private Vector3 sclVel;
        /// <summary>
        /// When true, the channel moves by its vector every frame with no end point, as Rotate and
        /// Translate use it; when false, it eases toward a target and stops near it.
        /// </summary>
        private bool keepAnimatingRot;
        private bool keepAnimatingPos;
        private bool keepAnimatingScl;
        /// <summary>
        /// Space used by the relative Rotate and Translate calls.
        /// </summary>
        private Space space;
        /// <summary>
        /// When set, children are detached before scaling and reattached afterwards with their
        /// world pose kept, so the parent's new scale does not resize them; each scale action sets
        /// it, and Loop clears it after an animated scale finishes.
        /// </summary>
        private bool preserveChildrenScale = true;
        /// <summary>
        /// Children detached by UnparentChildren, kept so that ParentChildList can reattach them
        /// later.
        /// </summary>
        private List<Transform> childList = new List<Transform>();

        /// <summary>
        /// Optional rule evaluator; when ruleNode is not -1 and this component is missing, every
        /// guarded action and animation step is refused.
        /// </summary>
        private VORuleNode ruleComp;
        /// <summary>
        /// Rule index taken from the action's rule parameter, or -1 for none.
        /// </summary>
        private int ruleNode;

        /// <summary>
        /// Component whose grid settings GridPivotPosition reads; BaseLoopAwake sets it to this
        /// component.
        /// </summary>
        private VOTransformController gridController;
        /// <summary>
        /// Size of the camera's view slice at gridsDistance, derived in UpdateGrid.
        /// </summary>
        private float frustumWidth;
        private float frustumHeight;
        /// <summary>
        /// Frustum side that is split into gridsNumber cells when the origin is lowerleft.
        /// </summary>
        private GridsBy gridsBy = GridsBy.width;
        private int gridsNumber = 1;
        private GridOrigin gridOrigin;
        /// <summary>
        /// Anchor used when gridOrigin is gameobject.
        /// </summary>
        private GameObject gridOriginGO = null;
        /// <summary>
        /// Offset along world Z from the camera to the grid plane; it also sets the distance used
        /// for the frustum size.
        /// </summary>
        private float gridsDistance;
        private Camera renderCam;
        /// <summary>
        /// Edge length of one grid cell in world units.
        /// </summary>
        private float gridScale;

        /// <summary>
        /// Names are lowercase because SetGridOrigin and SetGridsBy lowercase the input before
        /// parsing, so text such as LowerLeft still matches.
        /// </summary>
        public enum GridOrigin { camera, lowerleft, gameobject };
        public enum GridsBy { height, width, highest };

        /// <summary>
        /// Read-only views, used when another component treats this one as its grid controller and
        /// by DebugGrid.
        /// </summary>
        public float FrustumWidthAcc { get { return frustumWidth; } }
        public float FrustumHeightAcc { get { return frustumHeight; } }
        public GridsBy GridsByAcc { get { return gridsBy; } }
        public GameObject GridOriginGOAcc { get { return gridOriginGO; } }
        public GridOrigin GridOriginAcc { get { return gridOrigin; } }
        public int GridsNumberAcc { get { return gridsNumber; } }
        public float GridsDistanceAcc { get { return gridsDistance; } }
        public Camera RenderCamAcc { get { return renderCam; } }
        public float GridScaleAcc { get { return gridScale; } }

        /// <summary>
        /// Caches the rule component and makes this component its own grid controller, which also
        /// runs UpdateGrid with the default settings.
        /// </summary>
        protected sealed override void BaseLoopAwake()
        {
            ruleComp = GetComponent<VORuleNode>();
            SetGridController(gameObject);
        }

        /// <summary>
        /// Sets the rule index and the local flag for the whole action, then runs the first handler
        /// whose keyword is present, in this order; it returns false when no keyword matches or the
        /// handler fails. An action that carries both rotate and translate therefore only rotates.
        /// </summary>
        protected sealed override bool BaseLoopActivate(ActionBlock p_action)
        {
            ruleNode = p_action.ParmProfile.CheckParameter("rule", IndexType.number, out string num) ? int.Parse(num) : -1;
            localPos = p_action.ParmProfile.CheckParameter("local");

            if (p_action.ParmProfile.CheckParameter("rotate")) return Rotate(p_action);
            if (p_action.ParmProfile.CheckParameter("translate")) return Translate(p_action);
            if (p_action.ParmProfile.CheckParameter("translatetogridcenter")) return TranslateToGridCenter(p_action);
            if (p_action.ParmProfile.CheckParameter("translatetogridpivot")) return TranslateToGridPivot(p_action);
            if (p_action.ParmProfile.CheckParameter("scaletogrid")) return SetScale(p_action);
            return false;
        }

        /// <summary>
        /// Same first-match dispatch for absolute values and grid settings; here each handler reads
        /// the local flag itself.
        /// </summary>
        protected sealed override bool BaseLoopSetParameter(ActionBlock p_action)
        {
            ruleNode = p_action.ParmProfile.CheckParameter("rule", IndexType.number, out string num) ? int.Parse(num) : -1;

            if (p_action.ParmProfile.CheckParameter("rotation")) return SetRotation(p_action);
            if (p_action.ParmProfile.CheckParameter("position")) return SetPosition(p_action);
            if (p_action.ParmProfile.CheckParameter("scale")) return SetScale(p_action);
            if (p_action.ParmProfile.CheckParameter("gridscale")) return SetGridScale(p_action);
            if (p_action.ParmProfile.CheckParameter("gridsby")) return SetGridsBy(p_action);
            if (p_action.ParmProfile.CheckParameter("gridsorigin")) return SetGridOrigin(p_action);
            if (p_action.ParmProfile.CheckParameter("gridsnumber")) return SetGridsNumber(p_action);
            if (p_action.ParmProfile.CheckParameter("gridsdistance")) return SetGridsCameraDistance(p_action);
            if (p_action.ParmProfile.CheckParameter("rendercamera")) return SetRenderCamera(p_action);
            if (p_action.ParmProfile.CheckParameter("gridcontroller")) return SetGridController(p_action);

            return false;
        }

        /// <summary>
        /// Adopts the VOTransformController of the action's GameObject. When the lookup returns
        /// null, the previous controller stays, and the call still succeeds if one was already set.
        /// </summary>
        private bool SetGridController(ActionBlock p_action)
        {
            GameObject controller = p_action.GetGameObject();
            if (controller != null) SetGridController(controller);
            if (gridController != null) return true;
            gridController = null;
            if (debugToConsole) DebugActionObject("INVALID: Action Source must return a valid GameObject with a VOTransformController Component");
            return false;
        }

        /// <summary>
        /// Public variant that finds the controller by name with GameObject.Find, which only
        /// returns active objects; it reports failure only through the debug log.
        /// </summary>
        public void SetGridController(string p_controller)
        {
            GameObject controller = GameObject.Find(p_controller);
            if (controller != null) SetGridController(controller);
            if (gridController != null) return;
            gridController = null;
            if (debugToConsole) DebugActionObject("INVALID: Action Source must return a valid GameObject with a VOTransformController Component");
        }

        /// <summary>
        /// The controller is null when the object has no VOTransformController; UpdateGrid still
        /// recomputes this component's own grid values either way.
        /// </summary>
        private void SetGridController(GameObject p_controller)
        {
            gridController = p_controller.GetComponent<VOTransformController>();
            UpdateGrid();
        }

        /// <summary>
        /// First treats the parameter as a GameObject name; if no such object exists, it falls back
        /// to a camera whose culling mask is exactly the given layer. A named object without a
        /// Camera fails without trying the layer path.
        /// </summary>
        private bool SetRenderCamera(ActionBlock p_action)
        {
            GameObject cameraGO = GameObject.Find(p_action.GetParameter());
            if (cameraGO != null)
            {
                renderCam = cameraGO.GetComponent<Camera>();
                if (renderCam == null)
                {
                    if (debugToConsole) DebugActionObject("INVALID: Action Source Server has no 'Camera' component");
                    return false;
                }
                UpdateGrid();
                return true;
            }

            // GetLayerCamera writes renderCam through its out parameter, so a layer with no
            // matching camera leaves renderCam null.
            if (p_action.ParmProfile.CheckParameter("layer", IndexType.text, out string layer) && GetLayerCamera(layer, out renderCam))
            {
                UpdateGrid();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches only a camera that renders that one layer, because the mask is compared for
        /// equality, and returns the first match in FindObjectsOfType order. An unknown layer name,
        /// for which NameToLayer gives -1, returns false.
        /// </summary>
        private bool GetLayerCamera(string p_layer, out Camera p_camera)
        {
            if (LayerMask.NameToLayer(p_layer) != -1)
            {
                // One bit for the layer: layer 8 gives mask 256.
                LayerMask mask = 1 << LayerMask.NameToLayer(p_layer);
                Camera[] cameras = FindObjectsOfType<Camera>();
                for (int n = 0; n < cameras.Length; n++)
                    if (cameras[n].cullingMask == mask)
                    {
                        p_camera = cameras[n];
                        return true;
                    }
            }
            p_camera = null;
            return false;
        }

        /// <summary>
        /// Stores the cell size directly without calling UpdateGrid, so the value holds only until
        /// the next grid setting recomputes it; on a parse failure TryParse writes 0 into gridScale
        /// and the method returns false.
        /// </summary>
        public bool SetGridScale(ActionBlock p_action)
        {
            return float.TryParse(p_action.GetParameter(), out gridScale);
        }

        private bool SetGridsBy(ActionBlock p_action)
        {
            // Repeats the dispatcher's keyword check; Enum.TryParse also accepts a numeric string,
            // such as 2 for highest.
            if (p_action.ParmProfile.CheckParameter("gridsby") && Enum.TryParse(p_action.GetParameter().ToLower(), out GridsBy by))
            {
                gridsBy = by;
                UpdateGrid();
                return true;
            }
            return false;
        }

        /// <summary>
        /// A recognised origin name sets the mode and keeps any earlier anchor; any other text is
        /// taken as an anchor GameObject name. If Find returns null, gridOriginGO is null and
        /// GridPivotPosition leaves the pivot at (0,0,0).
        /// </summary>
        private bool SetGridOrigin(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("gridsorigin"))
            {
                if (Enum.TryParse(p_action.GetParameter().ToLower(), out GridOrigin origin)) gridOrigin = origin;
                else
                {
                    gridOrigin = GridOrigin.gameobject;
                    gridOriginGO = GameObject.Find(p_action.GetParameter());
                }
                UpdateGrid();
                return true;
            }
            return false;
        }

        /// <summary>
        /// On a parse failure TryParse still writes 0 into gridsNumber, and UpdateGrid is not run.
        /// </summary>
        private bool SetGridsNumber(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("gridsnumber") && int.TryParse(p_action.GetParameter(), out gridsNumber))
            {
                UpdateGrid();
                return true;
            }
            return false;
        }

        /// <summary>
        /// On a parse failure gridsDistance becomes 0 and the grid is not recomputed.
        /// </summary>
        private bool SetGridsCameraDistance(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("gridsdistance") && float.TryParse(p_action.GetParameter(), out gridsDistance))
            {
                UpdateGrid();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Recomputes this component's frustum slice and cell size. Height is 2·d·tan(fov/2) and
        /// width is height times aspect: fov 60 and distance 10 give about 11.55 high, and with
        /// aspect 16/9 about 20.53 wide. Without a render camera the last frustum values remain.
        /// </summary>
        private void UpdateGrid()
        {
            if (renderCam != null)
            {
                frustumHeight = 2.0f * gridsDistance * Mathf.Tan(renderCam.fieldOfView * 0.5f * Mathf.Deg2Rad);
                frustumWidth = frustumHeight * renderCam.aspect;
            }

            // Only the lowerleft origin derives the cell size from the frustum: gridsBy width with
            // 10 cells and the width above gives about 2.05. A gridsNumber of 0 leaves gridScale
            // unchanged, and the other origins reset it to 1.
            if(gridOrigin == GridOrigin.lowerleft)
            {
                if (gridsBy == GridsBy.height && gridsNumber != 0)
                    gridScale = frustumHeight / gridsNumber;
                else if (gridsBy == GridsBy.width && gridsNumber != 0)
                    gridScale = frustumWidth / gridsNumber;
                else if (gridsBy == GridsBy.highest && gridsNumber != 0)
                    gridScale = (frustumHeight > frustumWidth ? frustumHeight : frustumWidth) / gridsNumber;
            }
            else
                gridScale = 1.0f;

            // DebugGrid reports the controller's values, which match the values just computed only
            // while this component is its own controller.
            if(debugToConsole) DebugActionObject(DebugGrid());
        }

        /// <summary>
        /// Parses x;y;z cell coordinates and moves the pivot by half a cell on every axis, Z
        /// included; with a cell size of 2, the centre of cell (0,0,0) is the pivot plus (1,1,1).
        /// </summary>
        private bool GridCenterPosition(string p_gridCoords, out Vector3 p_centerVector)
        {
            p_centerVector = Vector3.zero;
            if (!DataUtilities.StringToVector3(p_gridCoords, out Vector3 vCoords)) return false;

            if(GridPivotPosition(vCoords, out Vector3 pivotVector))
            {
                float x = pivotVector.x + gridController.GridScaleAcc / 2.0f;
                float y = pivotVector.y + gridController.GridScaleAcc / 2.0f;
                float z = pivotVector.z + gridController.GridScaleAcc / 2.0f;
                p_centerVector = new Vector3(x, y, z);
                return true;
            }
            return false;
        }

        /// <summary>
        /// String overload for pivot placement; it fails when the text is not a Vector3.
        /// </summary>
        private bool GridPivotPosition(string p_gridCoords, out Vector3 p_pivotCoords)
        {
            p_pivotCoords = Vector3.zero;
            if (!DataUtilities.StringToVector3(p_gridCoords, out Vector3 vCoords)) return false;
            return GridPivotPosition(vCoords, out p_pivotCoords);
        }

        /// <summary>
        /// Converts cell coordinates to world space using the grid controller's camera, distance,
        /// scale and origin, not this component's own grid fields. It fails only when the
        /// controller has no render camera, and it uses world axes without the camera's rotation.
        /// </summary>
        private bool GridPivotPosition(Vector3 p_gridCoords, out Vector3 p_pivotVector)
        {
            p_pivotVector = Vector3.zero;
            float newX = 0, newY = 0, newZ = 0;


            if (gridController.RenderCamAcc == null)
            {
                if (debugToConsole) DebugActionObject("INVALID: Grid Controller has no Render Camera defined");
                return false;
            }
            if(gridController.GridOriginAcc == GridOrigin.lowerleft)
            {
                // Lower-left origin: the frustum slice is centred on the camera's X and Y, so half
                // its width and height are subtracted. With the camera at the world origin, a
                // width of 20.53, a height of 11.55, a scale of 2.05 and a distance of 10, cell
                // (1,0,0) lands at about (-8.21, -5.77, 10).
                newX = gridController.RenderCamAcc.transform.position.x - (gridController.FrustumWidthAcc / 2.0f) + (gridController.GridScaleAcc * p_gridCoords.x);
                newY = gridController.RenderCamAcc.transform.position.y - (gridController.FrustumHeightAcc / 2.0f) + (gridController.GridScaleAcc * p_gridCoords.y);
                newZ = gridController.RenderCamAcc.transform.position.z + gridController.GridsDistanceAcc + (gridController.GridScaleAcc * p_gridCoords.z);
            }
            else if (gridController.GridOriginAcc == GridOrigin.camera)
            {
                // Camera origin: cell (0,0,0) sits on the camera's X and Y, gridsDistance ahead
                // along world Z.
                newX = gridController.RenderCamAcc.transform.position.x + (gridController.GridScaleAcc * p_gridCoords.x);
                newY = gridController.RenderCamAcc.transform.position.y + (gridController.GridScaleAcc * p_gridCoords.y);
                newZ = gridController.RenderCamAcc.transform.position.z + gridController.GridsDistanceAcc + (gridController.GridScaleAcc * p_gridCoords.z);
            }
            else if(gridController.GridOriginGOAcc != null)
            {
                // GameObject origin: cells step from the anchor's position without the
                // gridsDistance offset; with no anchor set, the pivot stays at (0,0,0) and still
                // counts as success.
                newX = gridController.GridOriginGOAcc.transform.position.x + (gridController.GridScaleAcc * p_gridCoords.x);
                newY = gridController.GridOriginGOAcc.transform.position.y + (gridController.GridScaleAcc * p_gridCoords.y);
                newZ = gridController.GridOriginGOAcc.transform.position.z + (gridController.GridScaleAcc * p_gridCoords.z);
            }

            p_pivotVector = new Vector3(newX, newY, newZ);
            return true;
        }

        /// <summary>
        /// bool.TryParse accepts true or false in any letter case; any other text returns false
        /// without changing the state.
        /// </summary>
        public override bool SetScriptState(string p_state)
        {
            return bool.TryParse(p_state, out bool state) && SetScriptState(state);
        }

        public override bool SetScriptState(bool p_state)
        {
            //Kill position and rotation animations if set inactive by external method
            if(p_state == false)
            {
                animatingPos = false;
                animatingRot = false;
            }

            // The scale animation flag is not cleared here, so Loop continues a pending scale
            // animation whenever it runs again.
            return base.SetScriptState(p_state);
        }

        /// <summary>
        /// Relative rotation. The parameter is an x;y;z angle delta; with a rotate text index of x,
        /// y or z, it is a single angle for that axis with zeros elsewhere, so index y with value
        /// 45 becomes 0;45;0. Duration defaults to 1.
        /// </summary>
        private bool Rotate(ActionBlock p_action)
        {
            localRot = p_action.ParmProfile.CheckParameter("local");
            space = localRot ? Space.Self : Space.World;
            string rotVal = p_action.GetParameter();
            bool animate = p_action.ParmProfile.CheckParameter("animate");
            if (!p_action.ParmProfile.CheckParameter("duration", IndexType.number, out string dur)) dur = "1";

            if (p_action.ParmProfile.CheckParameter("rotate", IndexType.text, out string comp))
            {
                StringBuilder sb = new StringBuilder();
                if (string.Equals(comp, "x", StringComparison.CurrentCultureIgnoreCase)) sb.Append(rotVal).Append(";0;0");
                else if (string.Equals(comp, "y", StringComparison.CurrentCultureIgnoreCase)) sb.Append(("0;")).Append(rotVal).Append(";0");
                else if (string.Equals(comp, "z", StringComparison.CurrentCultureIgnoreCase)) sb.Append("0;0;").Append(rotVal);
                rotVal = sb.ToString();
            }

            return Rotate(rotVal, animate, DataUtilities.ToSingle(dur));
        }

        /// <summary>
        /// Without animation the delta is applied at once in the chosen space. With animation it
        /// becomes a continuous rate in Loop with no end; a call made while rotation is already
        /// animating only swaps in the new rotVector and keeps the running duration.
        /// </summary>
        private bool Rotate(string p_rotAngles, bool animate = false, float p_duration = 1.0f)
        {
            //Check rule pointer
            if (ruleNode != -1)
            {
                if (ruleComp == null || !ruleComp.EvaluateRule(ruleNode)) return false;
            }
            //Check if angles are valid coordinates
            if (!DataUtilities.StringToVector3(p_rotAngles, out rotVector)) return false;

            //Animate or post straight value
            if (animate)
            {
                if (!animatingRot)
                {
                    duration = p_duration;
                    speed = 1 / duration;
                    animatingRot = true;
                    keepAnimatingRot = true;
                    // Activating the script is what makes Loop run.
                    SetScriptState(true);
                }
            }
            else transform.Rotate(rotVector, space);

            return true;
        }

        /// <summary>
        /// Absolute rotation. With local and an x, y or z index, the other two axes are filled from
        /// the current local Euler angles, so only one of them changes; without local the index is
        /// ignored and the parameter must hold all three angles.
        /// </summary>
        private bool SetRotation(ActionBlock p_action)
        {
            localRot = p_action.ParmProfile.CheckParameter("local");
            space = localRot ? Space.Self : Space.World;
            string rotVal = p_action.GetParameter();
            bool animate = p_action.ParmProfile.CheckParameter("animate");
            if (!p_action.ParmProfile.CheckParameter("duration", IndexType.number, out string dur)) dur = "1";

            if(localRot && p_action.ParmProfile.CheckParameter("rotation", IndexType.text, out string comp))
            {
                StringBuilder sb = new StringBuilder();
                if (string.Equals(comp, "x", StringComparison.CurrentCultureIgnoreCase)) sb.Append(rotVal).Append(";").Append(transform.localEulerAngles.y).Append(";").Append(transform.localEulerAngles.z);
                else if (string.Equals(comp, "y", StringComparison.CurrentCultureIgnoreCase)) sb.Append(transform.localEulerAngles.x).Append(";").Append(rotVal).Append(";").Append(transform.localEulerAngles.z);
                else if (string.Equals(comp, "z", StringComparison.CurrentCultureIgnoreCase)) sb.Append(transform.localEulerAngles.x).Append(";").Append(transform.localEulerAngles.y).Append(";").Append(rotVal);
                rotVal = sb.ToString();
            }

            if (!DataUtilities.StringToVector3(rotVal, out rotVector)) return false;

            return SetRotation(animate, DataUtilities.ToSingle(dur));
        }

        /// <summary>
        /// Applies rotVector at once, or eases toward it in Loop.
        /// </summary>
        private bool SetRotation(bool animate = false, float p_duration = 1.0f)
        {
            //Check rule pointer
            if (ruleNode != -1)
            {
                if (ruleComp == null || !ruleComp.EvaluateRule(ruleNode)) return false;
            }

            if (animate)
            {
                // Wraps each angle into 0–360, the range Unity reports for Euler angles, so the
                // end test in Loop can be met: -90 becomes ((-90 % 360) + 360) % 360 = 270.
                // SmoothDamp then moves each component separately, so going from 350 to 10 passes
                // back through 180.
                rotVector = new Vector3((rotVector.x % 360f + 360f) % 360f, (rotVector.y % 360f + 360f) % 360f, (rotVector.z % 360f + 360f) % 360f);
                if (!animatingRot)
                {
                    duration = p_duration;
                    speed = 1 / duration;
                    animatingRot = true;
                    keepAnimatingRot = false;
                    SetScriptState(true);
                }
            }
            else
            {
                if (localRot)
                    transform.localEulerAngles = rotVector;
                else
                    transform.eulerAngles = rotVector;
            }

            return true;
        }

        /// <summary>
        /// Builds the scale target from one of three forms: an x;y;z vector, a single axis with the
        /// other two taken from the current local scale, or, under scaletogrid, a uniform value
        /// times the cell size and the current X scale.
        /// </summary>
        private bool SetScale(ActionBlock p_action)
        {
            string sclVal = p_action.GetParameter();
            // Replaces the default of true on every scale action, so children are preserved only
            // when the action asks for it.
            preserveChildrenScale = p_action.ParmProfile.CheckParameter("preservechildren");
            bool animate = p_action.ParmProfile.CheckParameter("animate");
            if (!p_action.ParmProfile.CheckParameter("duration", IndexType.number, out string dur)) dur = "1";

            if (!string.IsNullOrEmpty(sclVal))
            {
                if (p_action.ParmProfile.CheckParameter("scale", IndexType.text, out string comp))
                {
                    StringBuilder sb = new StringBuilder();
                    if (string.Equals(comp, "x", StringComparison.CurrentCultureIgnoreCase)) sb.Append(sclVal).Append(";").Append(transform.localScale.y).Append(";").Append(transform.localScale.z);
                    else if (string.Equals(comp, "y", StringComparison.CurrentCultureIgnoreCase)) sb.Append(transform.localScale.x).Append(";").Append(sclVal).Append(";").Append(transform.localScale.z);
                    else if (string.Equals(comp, "z", StringComparison.CurrentCultureIgnoreCase)) sb.Append(transform.localScale.x).Append(";").Append(transform.localScale.y).Append(";").Append(sclVal);
                    sclVal = sb.ToString();
                }
                else if (p_action.ParmProfile.CheckParameter("scaletogrid"))
                {
                    // Uses this component's gridScale, not the grid controller's: a value of 1
                    // with a cell size of 2 and an X scale of 0.5 gives 1;1;1.
                    float fVal = DataUtilities.ToSingle(sclVal) * gridScale * transform.localScale.x;
                    sclVal = fVal + ";" + fVal + ";" + fVal;
                }
            }

            // When the text is not a three-part vector, a single number is tried as a uniform
            // factor, so 2 gives (2,2,2).
            if (!DataUtilities.StringToVector3(sclVal, out sclVector))
            {
                //try to pass a single value
                if (DataUtilities.ToSingle(sclVal, out float enlargeValue)) sclVector = new Vector3(enlargeValue, enlargeValue, enlargeValue);
                else return false;
            }

            return SetScale(animate, DataUtilities.ToSingle(dur));
        }

        /// <summary>
        /// Detaches the children before scaling unless a scale animation is already running. In
        /// that case they are already detached, childCount is zero, and clearing childList would
        /// lose them. An immediate scale reattaches them right away; an animated one leaves that to
        /// Loop.
        /// </summary>
        private bool SetScale(bool animate = false, float p_duration = 1.0f)
        {
            //Check rule pointer
            if (ruleNode != -1)
            {
                if (ruleComp == null || !ruleComp.EvaluateRule(ruleNode)) return false;
            }

            if (preserveChildrenScale && !animatingScl)
            {
                UnparentChildren();
            }

            if (animate)
            {
                if (!animatingScl)
                {
                    duration = p_duration;
                    speed = 1 / duration;
                    animatingScl = true;
                    keepAnimatingScl = false;
                    SetScriptState(true);
                }
            }
            else
            {
                transform.localScale = sclVector;
                if (preserveChildrenScale)
                {
                    ParentChildList(transform);
                }
            }
            return true;
        }

        /// <summary>
        /// Records every direct child before detaching any, because each SetParent call shrinks
        /// childCount and shifts the child indexes.
        /// </summary>
        private void UnparentChildren()
        {
            childList.Clear();
            for(int n = 0; n < transform.childCount; n++)
            {
                Transform t = transform.GetChild(n);
                childList.Add(t);
            }
            ParentChildList(null);
        }

        /// <summary>
        /// worldPositionStays true keeps each child's world position, rotation and scale, so
        /// reattaching after the parent's scale changes makes up for it in the child's local scale.
        /// </summary>
        private void ParentChildList(Transform p_parent)
        {
            for(int n = 0; n < childList.Count; n++)
            {
                childList[n].SetParent(p_parent, true);
            }
        }

        /// <summary>
        /// Moves to a cell's lower corner as an absolute world position, either at once or eased.
        /// </summary>
        private bool TranslateToGridPivot(ActionBlock p_action)
        {
            bool animate = p_action.ParmProfile.CheckParameter("animate");
            if (!p_action.ParmProfile.CheckParameter("duration", IndexType.number, out string dur)) dur = "1";

            if (GridPivotPosition(p_action.GetParameter(), out posVector))
            {
                localPos = false;
                return SetPosition(animate, DataUtilities.ToSingle(dur));
            }

            return false;
        }

        /// <summary>
        /// Moves to a cell's centre as an absolute world position, either at once or eased.
        /// </summary>
        private bool TranslateToGridCenter(ActionBlock p_action)
        {
            bool animate = p_action.ParmProfile.CheckParameter("animate");
            if (!p_action.ParmProfile.CheckParameter("duration", IndexType.number, out string dur)) dur = "1";

            if (GridCenterPosition(p_action.GetParameter(), out posVector))
            {
                if (debugToConsole)
                {
                    DebugActionObject("Translate To Grid Center: " + posVector.ToString());
                }
                localPos = false;
                return SetPosition(animate, DataUtilities.ToSingle(dur));
            }

            return false;
        }

        /// <summary>
        /// Relative move built like Rotate: an index of x with value 3 gives 3;0;0. The space
        /// follows the local flag.
        /// </summary>
        private bool Translate(ActionBlock p_action)
        {
            localPos = p_action.ParmProfile.CheckParameter("local");
            space = localPos ? Space.Self : Space.World;
            string posVal = p_action.GetParameter();
            bool animate = p_action.ParmProfile.CheckParameter("animate");
            if (!p_action.ParmProfile.CheckParameter("duration", IndexType.number, out string dur)) dur = "1";

            if (p_action.ParmProfile.CheckParameter("translate", IndexType.text, out string comp))
            {
                StringBuilder sb = new StringBuilder();
                if (string.Equals(comp, "x", StringComparison.CurrentCultureIgnoreCase)) sb.Append(posVal).Append(";0;0");
                else if (string.Equals(comp, "y", StringComparison.CurrentCultureIgnoreCase)) sb.Append(("0;")).Append(posVal).Append(";0");
                else if (string.Equals(comp, "z", StringComparison.CurrentCultureIgnoreCase)) sb.Append("0;0;").Append(posVal);
                posVal = sb.ToString();
            }

            if (!DataUtilities.StringToVector3(posVal, out posVector)) return false;

            return Translate(posVector, animate, DataUtilities.ToSingle(dur));
        }

        /// <summary>
        /// Immediate moves apply posVector in space; animated ones become a continuous move of
        /// posVector per duration, which Loop runs until the script is deactivated.
        /// </summary>
        private bool Translate(Vector3 p_posVector, bool animate = false, float p_duration = 1.0f)
        {
            //Check rule pointer
            if (ruleNode != -1)
            {
                if (ruleComp == null || !ruleComp.EvaluateRule(ruleNode)) return false;
            }

            if (animate)
            {
                if (!animatingPos)
                {
                    duration = p_duration;
                    speed = 1 / duration;
                    animatingPos = true;
                    keepAnimatingPos = true;
                    SetScriptState(true);
                }
            }
            else transform.Translate(posVector, space);

            return true;
        }

        /// <summary>
        /// Absolute position. With local, a localposition index of x, y or z keeps the other two
        /// local coordinates; without local, a position index keeps the other two world
        /// coordinates. Invalid vectors are reported when debugging.
        /// </summary>
        private bool SetPosition(ActionBlock p_action)
        {
            localPos = p_action.ParmProfile.CheckParameter("local");
            space = localPos ? Space.Self : Space.World;
            string posVal = p_action.GetParameter();
            bool animate = p_action.ParmProfile.CheckParameter("animate");
            if (!p_action.ParmProfile.CheckParameter("duration", IndexType.number, out string dur)) dur = "1";

            //check local vs world
            if (localPos)
            {
                if (p_action.ParmProfile.CheckParameter("localposition", IndexType.text, out string comp))
                {
                    StringBuilder sb = new StringBuilder();
                    if (string.Equals(comp, "x", StringComparison.CurrentCultureIgnoreCase)) sb.Append(posVal).Append(";").Append(transform.localPosition.y).Append(";").Append(transform.localPosition.z);
                    else if (string.Equals(comp, "y", StringComparison.CurrentCultureIgnoreCase)) sb.Append(transform.localPosition.x).Append(";").Append(posVal).Append(";").Append(transform.localPosition.z);
                    else if (string.Equals(comp, "z", StringComparison.CurrentCultureIgnoreCase)) sb.Append(transform.localPosition.x).Append(";").Append(transform.localPosition.y).Append(";").Append(posVal);
                    posVal = sb.ToString();
                }
            }
            else
            {
                if (p_action.ParmProfile.CheckParameter("position", IndexType.text, out string comp))
                {
                    StringBuilder sb = new StringBuilder();
                    if (string.Equals(comp, "x", StringComparison.CurrentCultureIgnoreCase)) sb.Append(posVal).Append(";").Append(transform.position.y).Append(";").Append(transform.position.z);
                    else if (string.Equals(comp, "y", StringComparison.CurrentCultureIgnoreCase)) sb.Append(transform.position.x).Append(";").Append(posVal).Append(";").Append(transform.position.z);
                    else if (string.Equals(comp, "z", StringComparison.CurrentCultureIgnoreCase)) sb.Append(transform.position.x).Append(";").Append(transform.position.y).Append(";").Append(posVal);
                    posVal = sb.ToString();
                }
            }

            if (!DataUtilities.StringToVector3(posVal, out posVector))
            {
                if (debugToConsole) DebugActionObject("INVALID: (" + posVal + ") is not a valid position vector");
                return false;
            }

            return SetPosition(animate, DataUtilities.ToSingle(dur));
        }

        /// <summary>
        /// Writes the target to localPosition or position at once, or starts an eased move; while a
        /// move is running, a new call only changes the target.
        /// </summary>
        private bool SetPosition(bool animate = false, float p_duration = 1.0f)
        {
            //Check rule pointer
            if (ruleNode != -1)
            {
                if (ruleComp == null || !ruleComp.EvaluateRule(ruleNode)) return false;
            }

            if (animate)
            {
                if (!animatingPos)
                {
                    duration = p_duration;
                    speed = 1 / duration;
                    animatingPos = true;
                    keepAnimatingPos = false;
                    SetScriptState(true);
                }
            }
            else
            {
                if (localPos)
                    transform.localPosition = posVector;
                else
                    transform.position = posVector;
            }


            return true;
        }

        /// <summary>
        /// Runs while the script is active. Each channel first re-checks the rule, and a failed
        /// rule returns at once. That skips the later channels and the deactivation step, so the
        /// script stays active and tries again next frame.
        /// </summary>
        protected sealed override void Loop(bool p_editor)
        {
            // Fraction of the per-duration vector for this frame: speed 0.5 at 60 frames per
            // second gives about 0.0083.
            float speedTime = speed * Time.deltaTime;
            if (animatingPos)
            {
                //Check rule pointer
                if (ruleNode != -1)
                {
                    if (ruleComp == null || !ruleComp.EvaluateRule(ruleNode)) return;
                }

                // Continuous move: with duration 2 and posVector (4,0,0), the object travels 2
                // units per second until deactivated.
                if (keepAnimatingPos) transform.Translate(posVector.x * speedTime, posVector.y * speedTime, posVector.z * speedTime, space);
                else if (localPos)
                {
                    // SmoothDamp with smoothTime equal to duration reaches the target in roughly
                    // that time; the check below snaps to it once within 0.001.
                    Vector3 valPos = Vector3.SmoothDamp(transform.localPosition, posVector, ref trsVel, duration);
                    transform.localPosition = valPos;
                    if (Vector3.Distance(posVector, transform.localPosition) < 0.001f)
                    {
                        transform.localPosition = posVector;
                        animatingPos = false;
                    }
                }
                else
                {
                    Vector3 valPos = Vector3.SmoothDamp(transform.position, posVector, ref trsVel, duration);
                    transform.position = valPos;
                    if (Vector3.Distance(posVector, transform.position) < 0.001f)
                    {
                        transform.position = posVector;
                        animatingPos = false;
                    }
                }
            }
            if (animatingRot)
            {
                //Check rule pointer
                if (ruleNode != -1)
                {
                    if (ruleComp == null || !ruleComp.EvaluateRule(ruleNode)) return;
                }

                if (keepAnimatingRot) transform.Rotate(rotVector.x * speedTime, rotVector.y * speedTime, rotVector.z * speedTime, space);
                else if (localRot)
                {
                    // Eases each Euler angle separately and snaps once within 0.01 degrees.
                    Vector3 valRot = Vector3.SmoothDamp(transform.localEulerAngles, rotVector, ref rotVel, duration);
                    transform.localEulerAngles = valRot;
                    if (Vector3.Distance(rotVector, transform.localEulerAngles) < 0.01f)
                    {
                        transform.localEulerAngles = rotVector;
                        animatingRot = false;
                    }
                }
                else
                {
                    // The world variant compares against eulerAngles, which Unity reports in
                    // 0–360; this is why SetRotation wraps its targets into that range.
                    Vector3 valRot = Vector3.SmoothDamp(transform.eulerAngles, rotVector, ref rotVel, duration);
                    transform.eulerAngles = valRot;
                    if (Vector3.Distance(rotVector, transform.eulerAngles) < 0.01f)
                    {
                        transform.eulerAngles = rotVector;
                        animatingRot = false;
                    }
                }
            }
            if (animatingScl)
            {
                //Check rule pointer
                if (ruleNode != -1)
                {
                    if (ruleComp == null || !ruleComp.EvaluateRule(ruleNode)) return;
                }

                if (keepAnimatingScl) transform.localScale = new Vector3(sclVector.x * speedTime, sclVector.y * speedTime, sclVector.z * speedTime);
                else
                {
                    // Eases the local scale and snaps once within 0.01.
                    Vector3 valScl = Vector3.SmoothDamp(transform.localScale, sclVector, ref sclVel, duration);
                    transform.localScale = valScl;
                    if (Vector3.Distance(sclVector, transform.localScale) < 0.01f)
                    {
                        transform.localScale = sclVector;
                        animatingScl = false;
                    }
                }
            }
            // Once every channel is done, the script deactivates and any children detached for
            // scaling are reattached; the flag is then cleared, so later frames do not reparent
            // them again.
            if(!animatingPos && !animatingRot && !animatingScl)
            {
                SetScriptState(false);
                if (preserveChildrenScale)
                {
                    ParentChildList(transform);
                    preserveChildrenScale = false;
                }
            }
        }

        private bool SetPosition(string p_axis, float p_value, bool p_global)
        {
            return true;
        }

        private bool SetPosition(string p_axis, Vector2 p_value, bool p_global)
        {
            return true;
        }

        private void SetPosition(bool p_global)
        {

        }
        private void SetRotation(string p_type, bool p_global)
        {
        }

        private void SetScale()
        {
        }

        private void SetScale(string p_axis)
        {

        }

        /// <summary>
        /// Returns transform values as text. gridsize gives the cell size repeated on three axes,
        /// and parent gives the parent's name or empty. rotation gives Euler angles, or x;y;z;w
        /// with quaternion, and position gives the position or its magnitude, each local or world.
        /// Rotation is checked before position, and unmatched requests or unknown axis letters
        /// return an empty string.
        /// </summary>
        protected sealed override string BaseLoopGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            if (p_profile != null)
            {
                // Reports this component's gridScale, not the grid controller's.
                if (p_profile.CheckParameter("gridsize")) return gridScale + ";" + gridScale + ";" + gridScale;
                if (p_profile.CheckParameter("parent")) return transform.parent != null ? transform.parent.gameObject.name : string.Empty;
                if (p_profile.CheckParameter("rotation"))
                {
                    if (p_profile.CheckParameter("local"))
                    {
                        if (p_profile.CheckParameter("rotation", IndexType.text, out string comp))
                        {
                            if (string.Equals(comp, "x", StringComparison.CurrentCultureIgnoreCase)) return transform.localEulerAngles.x.ToString();
                            else if (string.Equals(comp, "y", StringComparison.CurrentCultureIgnoreCase)) return transform.localEulerAngles.y.ToString();
                            else if (string.Equals(comp, "z", StringComparison.CurrentCultureIgnoreCase)) return transform.localEulerAngles.z.ToString();
                        }
                        else
                        {
                            StringBuilder sb = new StringBuilder();
                            if (p_profile.CheckParameter("quaternion")) sb.Append(transform.localRotation.x).Append(";").Append(transform.localRotation.y).Append(";").Append(transform.localRotation.z).Append(";").Append(transform.localRotation.w);
                            else sb.Append(transform.localEulerAngles.x).Append(";").Append(transform.localEulerAngles.y).Append(";").Append(transform.localEulerAngles.z);
                            return sb.ToString();
                        }
                    }
                    else
                    {
                        if (p_profile.CheckParameter("rotation", IndexType.text, out string comp))
                        {
                            if (string.Equals(comp, "x", StringComparison.CurrentCultureIgnoreCase)) return transform.eulerAngles.x.ToString();
                            else if (string.Equals(comp, "y", StringComparison.CurrentCultureIgnoreCase)) return transform.eulerAngles.y.ToString();
                            else if (string.Equals(comp, "z", StringComparison.CurrentCultureIgnoreCase)) return transform.eulerAngles.z.ToString();
                        }
                        else
                        {
                            StringBuilder sb = new StringBuilder();
                            if (p_profile.CheckParameter("quaternion")) sb.Append(transform.rotation.x).Append(";").Append(transform.rotation.y).Append(";").Append(transform.rotation.z).Append(";").Append(transform.rotation.w);
                            else sb.Append(transform.eulerAngles.x).Append(";").Append(transform.eulerAngles.y).Append(";").Append(transform.eulerAngles.z);
                            return sb.ToString();
                        }
                    }
                }
                else if (p_profile.CheckParameter("position"))
                {
                    if (p_profile.CheckParameter("local"))
                    {
                        if (p_profile.CheckParameter("magnitude")) return transform.localPosition.magnitude.ToString();
                        if (p_profile.CheckParameter("position", IndexType.text, out string comp))
                        {
                            if (string.Equals(comp, "x", StringComparison.CurrentCultureIgnoreCase)) return transform.localPosition.x.ToString();
                            else if (string.Equals(comp, "y", StringComparison.CurrentCultureIgnoreCase)) return transform.localPosition.y.ToString();
                            else if (string.Equals(comp, "z", StringComparison.CurrentCultureIgnoreCase)) return transform.localPosition.z.ToString();
                        }
                        else
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append(transform.localPosition.x).Append(";").Append(transform.localPosition.y).Append(";").Append(transform.localPosition.z);
                            return sb.ToString();
                        }
                    }
                    else
                    {
                        if (p_profile.CheckParameter("magnitude")) return transform.position.magnitude.ToString();
                        if (p_profile.CheckParameter("position", IndexType.text, out string comp))
                        {
                            if (string.Equals(comp, "x", StringComparison.CurrentCultureIgnoreCase)) return transform.position.x.ToString();
                            else if (string.Equals(comp, "y", StringComparison.CurrentCultureIgnoreCase)) return transform.position.y.ToString();
                            else if (string.Equals(comp, "z", StringComparison.CurrentCultureIgnoreCase)) return transform.position.z.ToString();
                        }
                        else
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append(transform.position.x).Append(";").Append(transform.position.y).Append(";").Append(transform.position.z);
                            return sb.ToString();
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds a multi-line summary for the debug log: the render camera line is this
        /// component's, and the remaining values come from the grid controller. It stops after the
        /// first line when no controller is set.
        /// </summary>
        public string DebugGrid()
        {
            StringBuilder sb = new StringBuilder("Grid Control (");
            if (gridController == null) return sb.Append("none").Append(")\n").ToString();
            else sb.Append(gridController.name).Append(")\n");
            if(renderCam == null)
                sb.Append("Render Camera is null!").Append("\n");
            else
            {
                sb.Append("Render Camera: ").Append(renderCam.name).Append("\n");
                sb.Append("Camera position: ").Append(renderCam.transform.position).Append("\n");
            }
            sb.Append("Grids distance: ").Append(gridController.GridsDistanceAcc).Append("\n");
            sb.Append("Frustum: W= ").Append(gridController.FrustumWidthAcc).Append(", H= ").Append(gridController.FrustumHeightAcc).Append("\n");
            sb.Append("Grids By: ").Append(gridController.GridsByAcc).Append("\n");
            sb.Append("Grids Number: ").Append(gridController.GridsNumberAcc).Append("\n");
            sb.Append("Grid Scale: ").Append(gridController.GridScaleAcc).Append("\n");
            sb.Append("Grid Origin: ").Append(gridController.GridOriginAcc.ToString()).Append("\n");
            sb.Append("Grid Origin GameObject: ").Append(gridController.GridOriginGOAcc != null ? gridController.GridOriginGOAcc.name : "null").Append("\n");
            return sb.ToString();
        }
    }
}
