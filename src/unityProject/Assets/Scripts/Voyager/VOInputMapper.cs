/*
 * Routes Input System callbacks to numbered action nodes on the same object, filtered by per-entry
 * profiles. Awake resolves each profile's camera tag once into profileCamera, a list kept
 * index-aligned with profile. OnInputAction first claims or checks the application-wide current
 * mapper and stores pass-through cursor values. It then scans enabled profiles whose name and
 * phase match the action: camera profiles fire only on a UI or physics raycast hit under the last
 * cursor position, while camera-less ones fire at once. Activate, Deactivate and SetParameter
 * toggle action maps, the PlayerInput component and single profile states, and the getters expose
 * cursor values and the last raycast selection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Voyager
{
    [RequireComponent(typeof(PlayerInput))]
    [RequireComponent(typeof(VOActionNode))]
    public class VOInputMapper : VOBaseInteractable
    {
        [Tooltip("Graphic Raycaster used for all UI click detections")]
        public GraphicRaycaster uiRayCaster;
        [Tooltip("Actions")]
        [SerializeField]
        private List<InputProfile> profile;
        /// <summary>
        /// One input rule: an action name fragment, the phase the action must be in, an optional
        /// camera tag and layer name that make it pointer-driven, and the action node index to
        /// fire, where -1 fires nothing.
        /// </summary>
        [System.Serializable]
        public struct InputProfile
        {
            public string BaseName;
            public ObjectState state;
            public InputActionPhase phase;
            public string cameraTag;
            public string layer;
            public int actionNode;
        }

        /// <summary>
        /// Parallel to profile: entry i holds the camera found for profile[i].cameraTag during
        /// Awake, or null when the tag is empty or no tagged object with a Camera existed then; a
        /// null entry makes that profile camera-less.
        /// </summary>
        private List<Camera> profileCamera = new List<Camera>();

        private PlayerInput playerInput;

        private RaycastHit lastRayHit;

        /// <summary>
        /// Last object hit by a world raycast, redirected to its proxy target when it has one; set
        /// to null when a raycast misses and otherwise kept until the next raycast, so the getters
        /// report the most recent hit.
        /// </summary>
        private GameObject selectedObject;

        private VOActionNode actionNode;

        /// <summary>
        /// Written only by the CursorPosition and CursorDelta pass-through actions; both stay at
        /// zero until the first such callback, and every raycast uses cursorPosition.
        /// </summary>
        private Vector2 cursorPosition;
        private Vector2 cursorDelta;

        protected sealed override void BaseInteractableAwake()
        {
            actionNode = GetComponent<VOActionNode>();
            playerInput = GetComponent<PlayerInput>();

            // Adds exactly one entry per profile, null included, so profileCamera[i] lines up with
            // profile[i] in OnInputAction.
            for (int i = 0; i < profile.Count; ++i)
            {
                Camera cameraComponent = null;
                if (!string.IsNullOrEmpty(profile[i].cameraTag))
                {
                    cameraComponent = GetCamera(profile[i].cameraTag);
                }

                profileCamera.Add(cameraComponent);
            }
        }

        private Camera GetCamera(string p_cameraTag)
        {
            GameObject cameraGO = null;

            if (!string.IsNullOrEmpty(p_cameraTag))
            {
                cameraGO = GameObject.FindGameObjectWithTag(p_cameraTag);
            }

            // The null-conditional call returns null when no object carries the tag or when that
            // object has no Camera.
            return cameraGO?.GetComponent<Camera>();
        }

        protected sealed override bool BaseInteractableActivate(ActionBlock p_action)
        {
            if (componentState == ObjectState.Disabled)
            {
                return false;
            }

            // An "actionmap" parameter enables the named map; any other activation succeeds
            // without doing anything, unless the component is disabled.
            if (p_action.ParmProfile.CheckParameter("actionmap"))
            {
                return SetActionMapState(p_action.GetParameter(), true);
            }

            return true;
        }

        protected sealed override bool BaseInteractableDeactivate(ActionBlock p_action)
        {
            if (componentState == ObjectState.Disabled)
            {
                return false;
            }
            
            // Mirror of activation: an "actionmap" parameter disables the named map.
            if (p_action.ParmProfile.CheckParameter("actionmap"))
            {
                return SetActionMapState(p_action.GetParameter(), false);
            }

            return true;
        }

        protected sealed override bool BaseInteractableSetParameter(ActionBlock p_action)
        {
            // "componentstate" switches the whole PlayerInput on or off, and the current-mapper
            // claim with it; a value that does not parse as ObjectState falls through to return
            // false.
            if (p_action.ParmProfile.CheckParameter("componentstate"))
            {
                if (DataUtilities.EnumParameter<ObjectState>(p_action.GetParameter(), out ObjectState l_state))
                {
                    SetPlayerInputState(l_state == ObjectState.Enabled);
                    return true;
                }
            }
            else if (p_action.ParmProfile.CheckParameter("profile") && p_action.ParmProfile.CheckParameter("state"))
            {
                // Needs both a "profile" and a "state" parameter; the parsed state is applied to
                // one profile or to all of them.
                return SetProfileState(p_action);
            }

            return false;
        }

        private bool SetProfileState(ActionBlock p_action)
        {
            // The parameter value is the new ObjectState, and the target comes from the "profile"
            // parameter. A numeric index that fails ValidateIndex returns false; a "profile"
            // parameter without an index applies the state to every profile, e.g. with three
            // profiles all three become Disabled and OnInputAction then skips them all.
            if (DataUtilities.EnumParameter<ObjectState>(p_action.GetParameter(), out ObjectState l_profileState))
            {
                if (p_action.ParmProfile.CheckParameter("profile", IndexType.number, out string l_index))
                {
                    if (DataUtilities.ValidateIndex(profile, int.Parse(l_index), false))
                    {
                        return SetProfileState(int.Parse(l_index), l_profileState);
                    }
                }
                else if (p_action.ParmProfile.CheckParameter("profile", IndexType.noindex))
                {
                    for (int i = 0; i < profile.Count; ++i)
                    {
                        SetProfileState(i, l_profileState);
                    }

                    return true;
                }
            }

            return false;
        }

        private bool SetProfileState(int p_profile, ObjectState p_state)
        {
            // InputProfile is a struct, so indexing the list yields a copy; the edited copy has to
            // be written back or the change would be lost.
            InputProfile l_profile = profile[p_profile];
            l_profile.state = p_state;
            profile[p_profile] = l_profile;

            return true;
        }

        private bool SetActionMapState(string p_actionMap, bool p_state)
        {
            try
            {
                if (p_state)
                {
                    // FindActionMap with throwIfNotFound set to true throws for an unknown map
                    // name, and the catch turns that into a false result with an optional console
                    // message.
                    playerInput.actions.FindActionMap(p_actionMap, true).Enable();
                }
                else
                {
                    playerInput.actions.FindActionMap(p_actionMap, true).Disable();
                }
                return true;
            }
            catch
            {
                if (debugToConsole)
                {
                    VOApplication.DebugMessage("INVALID: Action Map (" + p_actionMap + ") not found");
                }

                return false;
            }
        }

        private void SetPlayerInputState(bool p_state)
        {
            // Enabling claims this mapper as current by its instance ID; disabling writes 0, which
            // the next OnInputAction on any mapper treats as unclaimed.
            playerInput.enabled = p_state;

            if (p_state)
            {
                VOApplication.SetCurrentInputMapper(GetInstanceID());
            }
            else
            {
                VOApplication.SetCurrentInputMapper(0);
            }
        }

        public void OnInputAction(InputAction.CallbackContext context)
        {
            // Only one mapper handles input at a time: 0 means none, so the first mapper to
            // receive a callback takes over, and a mapper that is not current returns here without
            // effect.
            if (VOApplication.CurrentInputMapper == 0)
            {
                VOApplication.SetCurrentInputMapper(GetInstanceID());
            }
            else if (VOApplication.CurrentInputMapper != GetInstanceID())
            {
                return;
            }

            if (debugToConsole)
            {
                DebugActionObject("OnInputAction: " + context.action.name + "\nPhase: " + context.action.phase.ToString() + "\n@" + Time.time.ToString());
            }

            // Pass-through actions only update the cursor values and never reach the profiles.
            if (context.action.type == InputActionType.PassThrough)
            {
                SetPassThroughActionValue(context);   
                return;
            }

            for (int i = 0; i < profile.Count; ++i)
            {
                if (profile[i].state == ObjectState.Disabled)
                {
                    continue;
                }

                // Matching is by substring: a BaseName of "ClickLeft" matches an action named
                // "Click" as well as "ClickLeft", and the profile phase must equal the action's
                // current phase, e.g. Performed. Each matching enabled profile with a camera is
                // handled in turn.
                if (profile[i].BaseName.Contains(context.action.name) && profile[i].phase == context.action.phase)
                {
                    // Camera profiles fire only on something under the cursor, checked first
                    // against UI and then against world colliders.
                    if (profileCamera[i] != null)
                    {
                        if (uiRayCaster != null)
                        {
                            PointerEventData eventData = new PointerEventData(VOEventSender.appEventSystem)
                            {
                                position = cursorPosition,
                            };

                            List<RaycastResult> raycastResults = new List<RaycastResult>();
                            uiRayCaster.Raycast(eventData, raycastResults);
                            // A UI hit settles this profile: its node fires only when the topmost
                            // result's layer equals the profile's named layer, and either way the
                            // world raycast below is skipped. An empty layer name therefore means
                            // a UI hit never fires the profile.
                            if (raycastResults.Count > 0)
                            {
                                if (debugToConsole)
                                {
                                    DebugActionObject("Raycast hit (" + raycastResults[0].gameObject + ") on layer (" + raycastResults[0].gameObject.layer + ")");
                                }
                                if (string.IsNullOrEmpty(profile[i].layer))
                                {
                                    continue;
                                }
                                else if (raycastResults[0].gameObject.layer != LayerMask.NameToLayer(profile[i].layer))
                                {
                                    continue;
                                }

                                if (debugToConsole)
                                {
                                    DebugActionObject("Activating Node (" + profile[i].actionNode + ")");
                                }
                                if (profile[i].actionNode == -1)
                                {
                                    continue;
                                }


                                actionNode.ActivateNode(profile[i].actionNode);

                                continue;
                            }
                        }

                        // Reached when there is no raycaster or the UI raycast hit nothing; the
                        // ray runs from this profile's camera through the cursor position.
                        Ray ray = profileCamera[i].ScreenPointToRay(cursorPosition);
                        selectedObject = Physics.Raycast(ray, out lastRayHit) ? lastRayHit.collider.gameObject : null;

                        if (selectedObject != null)
                        {
                            if (debugToConsole)
                            {
                                DebugActionObject("Raycast hit (" + selectedObject.name + ") on layer (" + selectedObject.layer + ")");
                            }

                            // An empty layer name accepts a hit on any layer.
                            if (!string.IsNullOrEmpty(profile[i].layer))
                            {
                                int selectedObjectLayer = LayerMask.NameToLayer(profile[i].layer);
                                if (selectedObjectLayer != selectedObject.layer)
                                {
                                    continue;
                                }
                            }

                            // A VOPhysics component naming a proxy target substitutes that target,
                            // so the selection and the getters report the target rather than the
                            // collider actually hit.
                            VOPhysics l_po = selectedObject.GetComponent<VOPhysics>();
                            if (l_po != null)
                            {
                                if (l_po.IsProxyOf != null)
                                {
                                    if (debugToConsole)
                                    {
                                        DebugActionObject("Selected object (" + selectedObject + ") is proxy of (" + l_po.IsProxyOf + ")");
                                    }
                                    selectedObject = l_po.IsProxyOf;
                                }
                            }

                            if (selectedObject != null)
                            {
                                if (profile[i].actionNode != -1)
                                {
                                    if (debugToConsole)
                                    {
                                        DebugActionObject("Activating Node (" + profile[i].actionNode + ")");
                                    }
                                    actionNode.ActivateNode(profile[i].actionNode);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A camera-less profile fires immediately and ends the scan, so later
                        // matching profiles are not checked for this callback.
                        if (profile[i].actionNode != -1)
                        {
                            if (debugToConsole)
                            {
                                DebugActionObject("Activating Node (" + profile[i].actionNode + ")");
                            }
                            actionNode.ActivateNode(profile[i].actionNode);
                        }

                        return;
                    }
                }
            }
        }

        private void SetPassThroughActionValue(InputAction.CallbackContext p_context)
        {
            // Pass-through actions with other names are ignored.
            switch (p_context.action.name)
            {
                case "CursorPosition":
                    cursorPosition = p_context.action.ReadValue<Vector2>();
                    break;
                case "CursorDelta":
                    cursorDelta = p_context.action.ReadValue<Vector2>();
                    break;
                default:
                    break;
            }
        }

        protected sealed override string BaseInteractableGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            if (p_profile != null)
            {
                if (p_profile.CheckParameter("cursorposition"))
                {
                    // Returns "x;y", e.g. a cursor at (120, 40) gives "120;40"; null comes back
                    // for unknown keys, a null profile, or "selectedobject" when nothing is
                    // selected.
                    return cursorPosition.x + ";" + cursorPosition.y;
                }
                else if (p_profile.CheckParameter("cursordelta"))
                {
                    return cursorDelta.x + ";" + cursorDelta.y;
                }
                else if (p_profile.CheckParameter("selectedobject") && selectedObject != null)
                {
                    return selectedObject.name;
                }
                else if (debugToConsole)
                {
                    DebugActionObject("INVALID: Parameter Profile");
                }
            }

            return null;
        }

        protected sealed override GameObject MOActionObjectGetGameObject(ParameterProfile p_profile = null, string p_password = null)
        {
            if (p_profile != null)
            {
                if (p_profile.CheckParameter("selectedobject"))
                {
                    // The last raycast selection, which may be null.
                    return selectedObject;
                }
                else if (debugToConsole)
                {
                    DebugActionObject("INVALID: Parameter Profile");
                }
            }

            return null;
        }
    }
}
