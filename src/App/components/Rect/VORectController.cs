/*
 * Drives a UI RectTransform from action blocks. BaseLoopSetParameter first reads the shared
 * duration, loop and animate flags, then hands off to the first matching setter for offset, size,
 * position, rotation or scale. BaseLoopActivate handles grid translation. Each setter either
 * writes the RectTransform at once or stores a target and raises an animating flag, so the
 * per-frame Loop eases toward that target with SmoothDamp. BaseLoopGetParameter reports size and
 * position back as text. The virtual VORectController* hooks let subclasses extend awake, start,
 * relay and parameter reading.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Voyager
{
    /// <summary>
    /// Unity adds a RectTransform when this component is added, so the GetComponent call in
    /// BaseLoopAwake finds one.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class VORectController : VOBaseLoop
    {
        /// <summary>
        /// targetPos is where Loop eases anchoredPosition to, and vector2Velocity is the SmoothDamp
        /// velocity it carries between frames for that position.
        /// </summary>
        private Vector2 targetPos, vector2Velocity;
        /// <summary>
        /// vector3Velocity is the single SmoothDamp velocity passed by both the rotation and the
        /// scale branches of Loop.
        /// </summary>
        private Vector3 targetRot, targetScl, vector3Velocity;
        // Boolean to control animating position
        private bool animatingPos = false;
        // Boolean to control animating rotation
        private bool animatingRot = false;
        // Boolean to control animating scale
        private bool animatingScl = false;
        // Boolean to control repeat action
        private bool loopAnimation = false;
        // Boolean to animate action
        private bool animate = false;

        // The RectTransform to be controlled
        [HideInInspector]
        public RectTransform rect;
        // holds the current grid placement of the rect
        protected Vector2 currentGridVec;
        // speed at which the transform animates
        [HideInInspector]
        public float duration;

        /// <summary>
        /// Resolved in BaseLoopStart and null when there is no parent or the parent has no
        /// RectTransform; SetWidth and SetSize then use the screen size instead.
        /// </summary>
        RectTransform parentRect;

        /// <summary>
        /// Sealed BaseLoopAwake to be implemented by child class
        /// </summary>
        protected sealed override void BaseLoopAwake()
        {
            // get the component being animated
            rect = GetComponent<RectTransform>();
            // call rect specific method
            VORectControllerAwake();
        }

        /// <summary>
        /// Sealed BaseLoopStart to be implemented by child class
        /// </summary>
        protected sealed override void BaseLoopStart()
        {
            // The subclass start hook runs before parentRect is looked up, so parentRect is still
            // unset inside that hook.
            VORectControllerStart();

            // Unity objects convert to bool, so this test is false for a root object with no
            // parent.
            Transform parentTransform = transform.parent;
            if (parentTransform)
            {
                parentRect = parentTransform.GetComponent<RectTransform>();
            }
        }

        #region Actions
        /// <summary>
        /// Sealed BaseLoopRelayAction to be implemented by child class
        /// </summary>
        /// <param name="p_action"></param>
        /// <returns></returns>
        protected sealed override bool BaseLoopRelayAction(ActionBlock p_action)
        {
            // call element specific relay method
            return VORectControllerRelayAction(p_action);
        }

        /// <summary>
        /// Sealed BaseLoopActivate to
        /// be implemented by child class
        /// </summary>
        /// <param name="p_action"></param>
        /// <returns></returns>
        protected sealed override bool BaseLoopActivate(ActionBlock p_action)
        {
            // See if action has parameter
            // that activates element
            if (p_action.ParmProfile.CheckParameter("translatetogrid"))
            {
                // Only the translatetogrid parameter activates this controller; any other
                // activation returns false.
                return TranslateToGrid(p_action);
            }

            return false;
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
            // to modify seek duration value
            // of transition this RectController object
            if (p_action.ParmProfile.CheckParameter("duration", IndexType.number, out string l_paramValue))
            {
                // Read on every SetParameter call, so a call without a numeric duration resets it
                // to 1 rather than keeping an earlier value.
                duration = DataUtilities.ToSingle(l_paramValue);
            }
            else
            {
                duration = 1;
            }

            // loop and animate are also reset on each call, even when the call ends up in an
            // offset or size setter that does not use them.
            loopAnimation = p_action.ParmProfile.CheckParameter("loop");
            animate = p_action.ParmProfile.CheckParameter("animate");

            // The checks below run in a fixed order and the first match wins, so an action
            // carrying both width and height only sets the width.
            if (p_action.ParmProfile.CheckParameter("offsetmax"))
            {
                return SetOffsetMax(p_action);
            }

            if (p_action.ParmProfile.CheckParameter("offsetmin"))
            {
                return SetOffsetMin(p_action);
            }
            // Set width with current height if needed
            if (p_action.ParmProfile.CheckParameter("width"))
            {
                return SetWidth(p_action);
            }
            // Set height if available
            if (p_action.ParmProfile.CheckParameter("height"))
            {
                return SetHeight(p_action);
            }
            // Set height and/or width if available
            if (p_action.ParmProfile.CheckParameter("size"))
            {
                return SetSize(p_action);
            }

            // Set once if changing absolute or if you only want to do once
            if (p_action.ParmProfile.CheckParameter("position"))
            {
                // If we want to continuously get position values for changes
                if (loopAnimation)
                {
                    // Loop this function so it picks up values in the parameters
                    StartCoroutine(LoopSetPosition(p_action));
                    // Returns true at once without knowing whether the parameter parses; the
                    // coroutine re-reads it every frame.
                    return true;
                }

                // Without loop, the position is applied once, either immediately or as an
                // animation target depending on animate.
                return SetPosition(p_action);
            }

            // Set once if changing absolute or if you only want to do once
            if (p_action.ParmProfile.CheckParameter("eulerangles"))
            {
                // Rotation is written immediately; the animate flag is not consulted here.
                return SetEulerAngles(p_action);
            }

            if (p_action.ParmProfile.CheckParameter("scale"))
            {
                // SetScale is a coroutine so that loop mode can keep refreshing the target scale;
                // true is returned before any parsing happens.
                StartCoroutine(SetScale(p_action));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs one SetPosition per frame until the component is disabled, picking up parameter
        /// values that change between frames. In delta mode each frame adds the value to the
        /// current position again, and a false return from SetPosition is ignored.
        /// </summary>
        private IEnumerator LoopSetPosition(ActionBlock p_action)
        {
            while (enabled)
            {
                // Apply position
                SetPosition(p_action);

                yield return true;
            }
        }

        /// <summary>
        /// Sets position based on given Action string (simple string set from "position" state or used as part of
        /// Translate to Position
        /// </summary>
        /// <param name="p_action"></param>
        /// <returns></returns>
        public bool SetPosition(ActionBlock p_action)
        {
            // The action's parameter must parse as a Vector2; otherwise nothing changes and false
            // is returned.
            if (!DataUtilities.StringToVector2(p_action.GetParameter(), out Vector2 l_pos))
            {
                return false;
            }

            bool delta = false;

            if (p_action.ParmProfile.CheckParameter("position", out string paramOption))
            {
                // Only the option "delta" (any letter case) makes the value relative; any other
                // option, or none, means an absolute position.
                delta = string.Equals(paramOption, "delta", System.StringComparison.OrdinalIgnoreCase);
            }

            if (delta)
            {
                float sensitivity = p_action.ParmProfile.CheckParameter("sensitivity", IndexType.number, out string sensitivityValue) ?
                    DataUtilities.ToSingle(sensitivityValue) : 1f;

                // Example: anchoredPosition (10,20), value (2,-4) and sensitivity 5 give targetPos
                // (10+10, 20-20) = (20,0).
                targetPos = new Vector2(rect.anchoredPosition.x + (l_pos.x * sensitivity), rect.anchoredPosition.y + (l_pos.y * sensitivity));
            }
            else
            {
                targetPos = l_pos;
            }

            // Update the position
            if (animate)
            {
                // Loop eases toward targetPos at the duration read in BaseLoopSetParameter; it
                // clears animatingPos and calls SetScriptState(false) once within 0.02 units.
                animatingPos = true;
                SetScriptState(true);
            }
            else
            {
                rect.anchoredPosition = targetPos;
            }

            return true;
        }

        public bool SetEulerAngles(ActionBlock p_action)
        {
            if (DataUtilities.StringToVector3(p_action.GetParameter(), out var l_euler))
            {
                rect.localEulerAngles = l_euler;
                return true;
            }
            return false;
        }

        /// <summary>
        /// In loop mode animatingScl stays set and targetScl is refreshed each frame while enabled.
        /// Because loopAnimation is true, Loop never snaps or stops the scale. Otherwise a single
        /// parse either sets localScale directly or starts an eased scale.
        /// </summary>
        private IEnumerator SetScale(ActionBlock p_action)
        {
            if (loopAnimation)
            {
                animatingScl = true;
                while (enabled)
                {

                    if (DataUtilities.StringToVector3(p_action.GetParameter(), out Vector3 l_scale))
                    {
                        targetScl = l_scale;
                    }

                    yield return true;
                }
            }
            else
            {
                if (DataUtilities.StringToVector3(p_action.GetParameter(), out Vector3 l_scale))
                {
                    if (!animate)
                    {
                        rect.localScale = l_scale;
                    }
                    else
                    {
                        targetScl = l_scale;
                        animatingScl = true;
                        SetScriptState(true);
                    }
                }
            }
        }

        /// <summary>
        /// With an option of x or y, only that component of offsetMax changes and the other keeps
        /// its current value. Without an option the parameter must parse as a Vector2. An exception
        /// from parsing is logged and returns false.
        /// </summary>
        public bool SetOffsetMax(ActionBlock p_action)
        {
            float x = 0, y = 0;

            string parameterValue = p_action.GetParameter();

            if (p_action.ParmProfile.CheckParameter("offsetmax", out var paramOption))
            {
                try
                {
                    if (paramOption.ToLower() == "x")
                    {
                        x = DataUtilities.ToSingle(parameterValue);
                        y = rect.offsetMax.y;
                    }
                    if (paramOption.ToLower() == "y")
                    {
                        y = DataUtilities.ToSingle(parameterValue);
                        x = rect.offsetMax.x;
                    }
                }
                catch
                {
                    VOApplication.DebugMessage("Parameters should be numeric (" + parameterValue + ")");
                    return false;
                }
            }
            else
            {
                if (DataUtilities.StringToVector2(parameterValue, out Vector2 l_offsetMax))
                {
                    x = l_offsetMax.x;
                    y = l_offsetMax.y;
                }
                else
                {
                    return false;
                }
            }


            rect.offsetMax = new Vector2(x, y);

            return true;
        }

        /// <summary>
        /// Mirrors SetOffsetMax for the lower-left corner: an x or y option changes one component,
        /// otherwise the whole Vector2 is parsed.
        /// </summary>
        public bool SetOffsetMin(ActionBlock p_action)
        {
            float x = 0, y = 0;

            string parameterValue = p_action.GetParameter();

            if (p_action.ParmProfile.CheckParameter("offsetmin", out var paramOption))
            {
                try
                {
                    if (paramOption.ToLower() == "x")
                    {
                        x = DataUtilities.ToSingle(parameterValue);
                        y = rect.offsetMin.y;
                    }
                    if (paramOption.ToLower() == "y")
                    {
                        y = DataUtilities.ToSingle(parameterValue);
                        x = rect.offsetMin.x;
                    }
                }
                catch
                {
                    VOApplication.DebugMessage("Parameters should be numeric (" + parameterValue + ")");
                    return false;
                }
            }
            else
            {
                if (DataUtilities.StringToVector2(parameterValue, out Vector2 l_offsetMax))
                {
                    x = l_offsetMax.x;
                    y = l_offsetMax.y;
                }
                else
                {
                    return false;
                }
            }

            rect.offsetMin = new Vector2(x, y);

            return true;
        }

        /// <summary>
        /// "full" (any letter case) copies the parent width, or the screen width when there is no
        /// parentRect. With widthpercent the number is a fraction of that width, so 0.5 with a
        /// parent 800 wide gives 400. Only sizeDelta.x changes; sizeDelta matches the visible width
        /// only when the horizontal anchors coincide.
        /// </summary>
        public bool SetWidth(ActionBlock p_action)
        {
            string parameterValue = p_action.GetParameter();

            // default to fullwidth of screen res
            float parentWidth = parentRect == null ? Screen.width : parentRect.rect.width;

            if (string.Equals(parameterValue, "full", System.StringComparison.OrdinalIgnoreCase))
            {
                rect.sizeDelta = new Vector2(parentWidth, rect.sizeDelta.y);
                return true;
            }

            try
            {
                float width = DataUtilities.ToSingle(parameterValue);

                if (p_action.ParmProfile.CheckParameter("widthpercent"))
                {
                    // apply percantage of parents width
                    rect.sizeDelta = new Vector2(width * parentWidth, rect.sizeDelta.y);
                }
                else
                {
                    rect.sizeDelta = new Vector2(width, rect.sizeDelta.y);
                }

                return true;
            }
            catch
            {
                VOApplication.DebugMessage("Action Parameters should be numeric");
            }

            return false;
        }

        /// <summary>
        /// With heightpercent the value is a fraction of this rect's own current height, not the
        /// parent's: 0.5 with a height of 200 gives 100. Only sizeDelta.y changes.
        /// </summary>
        public bool SetHeight(ActionBlock p_action)
        {
            try
            {
                float height = DataUtilities.ToSingle(p_action.GetParameter());

                if (p_action.ParmProfile.CheckParameter("heightpercent"))
                {
                    // apply a percentage of the objects rect
                    rect.sizeDelta = new Vector2(rect.sizeDelta.x, height * rect.rect.height);
                }
                else
                {
                    rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);
                }

                return true;
            }
            catch
            {
                VOApplication.DebugMessage("Action Parameters should be numeric");
            }

            return false;
        }

        /// <summary>
        /// "full" uses the parent rect size, or the screen size when there is no parentRect;
        /// otherwise the parameter must parse as a Vector2. Both components of sizeDelta are
        /// overwritten.
        /// </summary>
        public bool SetSize(ActionBlock p_action)
        {
            string parameterValue = p_action.GetParameter();

            // default to fullwidth and fullHeight
            Vector2 size = parentRect == null ?
                new Vector2(Screen.width, Screen.height) : parentRect.rect.size;

            if (string.Equals(parameterValue, "full", System.StringComparison.OrdinalIgnoreCase))
            {
                SetSize(size);
            }
            else if (DataUtilities.StringToVector2(parameterValue, out Vector2 paramSize))
            {
                SetSize(paramSize);
            }
            else
            {
                return false;
            }

            return true;
        }

        private bool SetSize(Vector2 p_size)
        {
            rect.sizeDelta = p_size;

            return true;
        }

        /// <summary>
        /// Overwrites duration and animate like BaseLoopSetParameter but leaves loopAnimation as it
        /// was. The griddelta flag moves by grid steps from currentGridVec instead of to an
        /// absolute cell.
        /// </summary>
        public bool TranslateToGrid(ActionBlock p_action)
        {
            // Check if action has parameter
            // to modify seek duration value
            // of transition this RectController object
            if (p_action.ParmProfile.CheckParameter("duration", IndexType.number, out string l_paramValue))
            {
                duration = DataUtilities.ToSingle(l_paramValue);
            }
            else
            {
                // Default
                duration = 1;
            }

            animate = p_action.ParmProfile.CheckParameter("animate");

            // Check if action has parameter
            // to modify value to offset grid
            p_action.ParmProfile.CheckParameter("offset", IndexType.text, out string l_offset);

            // Check if this object will be moved some amount based on current position
            bool labelDelta = p_action.ParmProfile.CheckParameter("griddelta");

            return TranslateToGrid(p_action.GetParameter(), l_offset, labelDelta, animate);
        }

        // Public method to translate based on provided grid string
        public bool TranslateToGrid(string p_gridStr, string p_offset = "", bool p_gridDelta = false, bool p_animate = false)
        {
            if (DataUtilities.StringToVector2(p_gridStr, out Vector2 l_vecValue))
            {
                TranslateToGrid(l_vecValue, p_offset, p_gridDelta, p_animate);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Grid units are multiples of this rect's own size. Example: a rect 100x50 at grid (2,1)
        /// is placed at (200,50), and a later griddelta of (1,0) makes currentGridVec (3,1) and the
        /// position (300,50).
        /// </summary>
        private void TranslateToGrid(Vector2 p_gridVec, string p_offset = "", bool p_gridDelta = false, bool p_animate = false)
        {
            // check if label is to be moved some amount instead of the exact worldspace position
            if (p_gridDelta)
            {
                currentGridVec = new Vector2(currentGridVec.x + p_gridVec.x, currentGridVec.y + p_gridVec.y);
            }
            else
            {
                currentGridVec = p_gridVec;
            }

            float x = currentGridVec.x * rect.rect.width;
            float y = currentGridVec.y * rect.rect.height;

            Vector2 position = new Vector2(x, y);

            TranslateToPosition(position, p_offset, p_animate);
        }

        // Public method to translate based on a Vector2 position
        private void TranslateToPosition(Vector2 p_pos, string p_offset = "", bool p_animate = false)
        {
            // The debug line prints the position before the offset is added.
            if (debugToConsole)
            {
                VOApplication.DebugMessage("Translate (" + BaseName + ") to:" + "\nPosition: " + p_pos + "\nOffset: " + p_offset + "\nAnimate: " + p_animate);
            }

            // Use alias method
            TranslateToPosition(p_pos.x, p_pos.y, p_offset, p_animate);
        }

        /// <summary>
        /// Public method to translate using x,y float values
        /// </summary>
        /// <param name="p_xPos"></param>
        /// <param name="p_yPos"></param>
        /// <param name="p_offset"></param>
        private void TranslateToPosition(float p_xPos, float p_yPos, string p_offset = "", bool p_animate = false)
        {
            // If offset is defined apply value to
            // the position
            if (DataUtilities.StringToVector2(p_offset, out Vector2 l_offset))
            {
                p_xPos += l_offset.x;
                p_yPos += l_offset.y;
            }

            targetPos = new Vector2(p_xPos, p_yPos);

            if (!p_animate)
            {
                rect.anchoredPosition = targetPos;
            }
            else
            {
                animatingPos = true;
                SetScriptState(true);
            }

        }
        #endregion Actions

        /// <summary>
        /// Also overwrites duration, which defaults to 0 here. When a position animation is already
        /// running, the delta is added to the pending target rather than the current position.
        /// Example: at (0,0) heading for (100,0), a delta of (10,0) makes the target (110,0), so
        /// rapid deltas accumulate.
        /// </summary>
        public void TranslateDelta(float p_deltaX, float p_deltaY, bool p_animate = false, float p_duration = 0)
        {
            duration = p_duration;

            // No object in control then animate it from its current position
            if (!animatingPos)
            {
                targetPos = new Vector2(rect.anchoredPosition.x + p_deltaX,
                                                        rect.anchoredPosition.y + p_deltaY);
            }
            // Just add to the current targetPos
            else
            {
                targetPos = new Vector2(targetPos.x + p_deltaX, targetPos.y + p_deltaY);
            }

            if (!p_animate)
            {
                rect.anchoredPosition = targetPos;
            }
            else
            {
                animatingPos = true;
                SetScriptState(true);
            }
        }

        /// <summary>
        /// Sealed Update to be implemented by child class
        /// </summary>
        /// <param name="p_editor"></param>
        protected sealed override void Loop(bool p_editor)
        {
            // Check animate flag
            if (animatingPos)
            {
                // duration is the SmoothDamp smoothing time, so a larger value means a slower
                // approach.
                Vector2 newPos = Vector2.SmoothDamp(rect.anchoredPosition, targetPos, ref vector2Velocity, duration);
                // The snap-and-stop check only applies when animate is set and loop is not;
                // otherwise the channel keeps following targetPos every frame.
                if (animate && !loopAnimation && Vector2.Distance(targetPos, rect.anchoredPosition) < 0.02f)
                {
                    rect.anchoredPosition = targetPos;
                    SetScriptState(false);
                    animatingPos = false;
                }
                else
                {
                    rect.anchoredPosition = newPos;
                }
            }

            // Check animate flag
            if (animatingRot)
            {
                // Rotation is damped component-wise on localEulerAngles.
                Vector3 newRot = Vector3.SmoothDamp(rect.localEulerAngles, targetRot, ref vector3Velocity, duration);

                if (animate && !loopAnimation && Vector3.Distance(targetRot, rect.localEulerAngles) < 0.02f)
                {
                    rect.localEulerAngles = targetRot;
                    SetScriptState(false);
                    animatingRot = false;
                }
                else
                {
                    rect.localEulerAngles = newRot;
                }
            }

            // Check animate flag
            if (animatingScl)
            {
                // Uses the same vector3Velocity as the rotation branch above.
                Vector3 newScl = Vector3.SmoothDamp(rect.localScale, targetScl, ref vector3Velocity, duration);

                if (animate && !loopAnimation && Vector3.Distance(targetScl, rect.localScale) < 0.02f)
                {
                    rect.localScale = targetScl;
                    SetScriptState(false);
                    animatingScl = false;
                }
                else
                {
                    rect.localScale = newScl;
                }
            }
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
            // A null profile returns null without consulting the subclass hook.
            if (p_profile != null)
            {
                // call element specific get parameter
                string l_str = VORectControllerGetParameter(p_profile, p_password);

                // check if value is empty
                if (string.Equals(l_str, "keynotfound", System.StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(l_str))
                {
                    if (p_profile.CheckParameter("size"))
                    {
                        // Size and full positions are written as the two numbers joined by ";".
                        return rect.rect.width.ToString() + ";" + rect.rect.height.ToString();
                    }
                    else if (p_profile.CheckParameter("width"))
                    {
                        return rect.rect.width.ToString();
                    }
                    else if (p_profile.CheckParameter("height"))
                    {
                        return rect.rect.height.ToString();
                    }
                    else if (p_profile.CheckParameter("position", IndexType.noindex))
                    {
                        // A position request with no index returns both coordinates, while an
                        // indexed one returns only x or only y.
                        return rect.anchoredPosition.x.ToString() + ";" + rect.anchoredPosition.y.ToString();
                    }
                    else if (p_profile.CheckParameter("position", out string paramOption))
                    {
                        // A position option other than x or y falls through to return the subclass
                        // string.
                        if (paramOption.ToLower() == "x")
                        {
                            return rect.anchoredPosition.x.ToString();
                        }
                        if (paramOption.ToLower() == "y")
                        {
                            return rect.anchoredPosition.y.ToString();
                        }
                    }
                    else if (p_profile.CheckParameter("offsetmin", out paramOption)
                    && string.Equals(paramOption, "x", System.StringComparison.OrdinalIgnoreCase))
                    {
                        // Only the x component of offsetMin can be read back here.
                        return rect.offsetMin.x.ToString();
                    }
                }

                return l_str;
            }

            return null;
        }

        /// <summary>
        /// Empty hooks for subclasses: awake runs from BaseLoopAwake after rect is set, and start
        /// runs from BaseLoopStart before parentRect is found.
        /// </summary>
        protected virtual void VORectControllerAwake() { }
        protected virtual void VORectControllerOnEnable() { }
        protected virtual void VORectControllerStart() { }
        /// <summary>
        /// Child specific abstract functions
        /// </summary>
        protected virtual bool VORectControllerRelayAction(ActionBlock p_action)
        {
            DebugActionObject("VORectControllerRelayAction: Not implemented");
            return false;
        }

        protected virtual bool VORectControllerActivate(ActionBlock p_action)
        {
            DebugActionObject("BaseInteractableActivate: Not implemented");
            return false;
        }

        protected virtual bool VORectControllerDeactivate(ActionBlock p_action)
        {
            DebugActionObject("BaseInteractableDeactivate: Not implemented");
            return false;
        }

        protected virtual bool VORectControllerSetParameter(ActionBlock p_action)
        {
            DebugActionObject("BaseInteractableSetParameter: Not implemented");
            return false;
        }

        protected virtual bool VORectControllerAddElement(ActionBlock p_action)
        {
            DebugActionObject("BaseInteractableAddElement: Not implemented");
            return false;
        }

        protected virtual bool VORectControllerRemoveElement(ActionBlock p_action)
        {
            DebugActionObject("BaseInteractableRemoveElement: Not implemented");
            return false;
        }


        /// <summary>
        /// Returning null here makes BaseLoopGetParameter fall back to its built-in size and
        /// position answers.
        /// </summary>
        protected virtual string VORectControllerGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            DebugActionObject("BaseInteractableGetParameter not implemented");
            return null;
        }
    }
}
