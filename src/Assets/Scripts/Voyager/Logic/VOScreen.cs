/*
 * Root screen of the nested UI tree: it fills its parent, stacks nested child controllers from the
 * top down and keeps its content root's height equal to the stacked size. InitializeLayout sizes
 * the rect and content root from the parent minus any scroll-view insets, then moves to the start
 * grid cell through the required VORectController. RebuildLayout and UISize agree on the layout.
 * Children are placed at growing negative y offsets, and the height is measured from the last
 * child's bottom edge. Size changes arrive through SyncSizeDelta and are applied at once by
 * UpdateLoop, then handed to the next sibling as a position shift. Actions toggle child
 * visibility, enable the ScrollRect, set the scroll position or set child spacing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Voyager
{
    #region Source -------------------------------------------------------------------------------

    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(VORectController))]
    public class VOScreen : VONestedUIController
    {
        #region Properties

        [Tooltip("Start Grid coordinate (x;y)")]
        public string startGrid = "0;0";

        /// <summary>
        /// Needed by SetScrollRect, SetScrollPosition and FocusScrollPosition, which read it
        /// without a null check.
        /// </summary>
        public UnityEngine.UI.ScrollRect scrollRect;
        public RectTransform scrollviewRoot;

        /// <summary>
        /// Found in VONestedUIControllerStart on the nearest ancestor; FocusScrollPosition uses its
        /// reference height as the visible viewport height.
        /// </summary>
        private CanvasScaler canvasScaler;
        /// <summary>
        /// Always present because of the RequireComponent attribute; used only to jump to startGrid
        /// at the end of InitializeLayout.
        /// </summary>
        private VORectController rectController;

        //Total height of scroll content
        public float ContentHeight
        {
            // Set by UpdateLoop from TargetUISize.y, so it trails a pending SyncSizeDelta by at
            // most one update.
            get
            {
                return contentRootRect.sizeDelta.y;
            }
        }

        //Height between root and scroll content top border
        public float ScrollPadding
        {
            get
            {
                // Adds the scroll view's distance from the top, its bottom inset and this screen's
                // own vertical offset, with the offsets taken as absolute values. For example, a
                // view 80 below the top with a bottom inset of 0 on a screen at y 0 gives 80.
                return Mathf.Abs(scrollviewRoot.anchoredPosition.y) + scrollviewRoot.offsetMin.y + Mathf.Abs(rect.anchoredPosition.y);
            }
        }

        #endregion 

        #region Unity Event Methods

        protected sealed override void VONestedUIControllerAwake()
        {
            rectController = GetComponent<VORectController>();
        }

        protected sealed override void VONestedUIControllerStart()
        {
            //Find VO scale
            Transform parent = transform.parent;
            // Walks up from the parent and stops at the first ancestor with a CanvasScaler. If
            // none exists, canvasScaler ends up null and FocusScrollPosition cannot be used.
            while(parent != null)
            {
                canvasScaler = parent.GetComponent<CanvasScaler>();

                if (canvasScaler != null)
                    break;

                parent = parent.parent;
            }
        }

        #endregion

        #region Class Methods

        public override void InitializeLayout()
        {
            if (debugToConsole)
                Debug.Log(BaseName + ": Screen Init Layout start");

            //Initialize position
            SetStartUIPosition(Vector2.zero);
            SetTargetUIPosition(StartUIPosition);
            rect.anchoredPosition = Vector3.zero; //Center position

            //Let screens be equal to parent
            float width = parentRect != null ? parentRect.rect.width : rect.rect.width;
            float height = parentRect != null ? parentRect.rect.height : rect.rect.height;
            rect.sizeDelta = new Vector2(width, height);

            //If theres a scroll view w/ paddings, use the parent as indication for paddings
            if (scrollviewRoot != null)
            {
                // offsetMax.x is negative for a right inset, so both insets shrink the width. For
                // example, parent 1080, offsetMin.x 20, offsetMax.x -20 and padding.x 10 give
                // 1030. Height loses its bottom and top insets the same way but takes no padding.
                width = width - scrollviewRoot.offsetMin.x + scrollviewRoot.offsetMax.x - padding.x;
                height = height - scrollviewRoot.offsetMin.y + scrollviewRoot.offsetMax.y;
            }

            //Initialize size
            SetStartUISize(new Vector2(width, height));
            SetTargetUISize(StartUISize);
            // Start and target must match before any sync, because SyncSizeDelta adds deltas to
            // TargetUISize.
            contentRootRect.sizeDelta = StartUISize;

            if(debugToConsole)
                DebugActionObject(BaseName + ": Screen Init layout end\n"
                    + "Rect Ssart position = " + rect.anchoredPosition.ToString() + "\n"
                    + "Rect start size = " + rect.rect.size.ToString() + "\n"    
                    + "Content Root (" + contentRoot.name + ") start position = " + contentRootRect.anchoredPosition.ToString() + "\n"
                    + "Content Root start size = " + contentRootRect.sizeDelta.ToString());

            // Runs last so the grid translation works on the final size.
            rectController.TranslateToGrid(startGrid, "");
        }

        public override void RebuildLayout()
        {
            if(debugToConsole)
                Debug.Log(BaseName + ": Rebuild Layout");

            // Each child's top is placed at the running offset, which then moves down by the
            // child's height, the spacing and its padding. For example, heights 100 and 50 with
            // spacing 10 and zero padding put the children at y 0 and y -110.
            float cumulativeOffsetY = 0.0f;

            //Rebuild Children layout
            for (int i = 0; i < nestedChild.Count; i++)
            {
                VONestedUIController.ChildData childData = nestedChild[i];
                // Children without a VONestedUIController are not repositioned here.
                if (childData.control != null)
                {
                    childData.control.SetTargetUIPosition(new Vector2(childData.control.TargetUIPosition.x, cumulativeOffsetY));

                    if(debugToConsole)
                        DebugActionObject(childData.go.name + "\nTarget Pos = " + childData.control.TargetUIPosition.ToString() + " / Target Size = " + childData.control.TargetUISize.ToString());

                    cumulativeOffsetY -= childData.control.TargetUISize.y + childSpacing + childData.control.Padding.y;
                    // Applied without animation so that UISize, which reads the children's target
                    // values, sees the new layout at once.
                    childData.control.StartUpdate(false);                  
                }
            }

            //Update aditional listed components
            UpdateUI(false);
        }

        protected sealed override bool VONestedUIControllerActivate(ActionBlock p_action)
        {
            // Show is checked before hide, so an action carrying both parameters shows the screen.
            if (p_action.ParmProfile.CheckParameter("showscreen"))
                return ShowScreen(p_action);

            else if (p_action.ParmProfile.CheckParameter("hidescreen"))
                return HideScreen(p_action);

            else
            {
                if (debugToConsole)
                    DebugActionObject("INVALID: Action parameters");

                return false;
            }
        }

        protected sealed override bool VONestedUIControllerSetParameter(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("scrollrect"))
                return SetScrollRect(p_action);

            else if (p_action.ParmProfile.CheckParameter("scrollposition"))
                return SetScrollPosition(p_action.GetParameter());

            else if (p_action.ParmProfile.CheckParameter("childspacing"))
                return SetChildSpacing(p_action.GetParameter());

            else
            {
                if (debugToConsole)
                    DebugActionObject("INVALID: Action parameters");

                return false;
            }
        }

        private bool SetScrollRect(ActionBlock p_action)
        {
            ObjectState state;

            // Needs both an assigned ScrollRect and a "componentstate" parameter that parses as
            // ObjectState. Any state other than Enabled disables scrolling.
            if(scrollRect != null && p_action.ParmProfile.CheckParameter("componentstate"))
            {
                if(DataUtilities.EnumParameter(p_action.GetParameter(), out state))
                {
                    scrollRect.enabled = state == ObjectState.Enabled;
                    return true;
                }
            }

            return false;
        }

        private bool SetChildSpacing(string p_spacing)
        {
            // A value that does not parse leaves childSpacing unchanged. The new spacing takes
            // effect at the next RebuildLayout.
            if (!float.TryParse(p_spacing, out float l_spacing)) return false;
            childSpacing = l_spacing;
            return true;
        }

        private bool ShowScreen(ActionBlock p_action)
        {
            childrenVisible = true; //Update for sibling screens
            SetChildrenVisibility(childrenVisible);
            return true;
        }

        private bool HideScreen(ActionBlock p_action)
        {
            childrenVisible = false; //Update for sibling screens
            SetChildrenVisibility(childrenVisible);
            return true;
        }

        /// <summary>
        /// Returns zero with no children. Otherwise the height is the spacing before a footer (only
        /// with two or more children), plus GetTotalYOffset of the last child's RectTransform, plus
        /// that child's bottom edge. For example, a controller at target y -300 with height 120
        /// adds 420. A plain rect counts only if its height is positive.
        /// </summary>
        public override Vector2 UISize()
        {
            GameObject childLimitGo;
            float heightSum = 0.0f;

            if (nestedChild.Count > 0)
            {
                childLimitGo = nestedChild[nestedChild.Count - 1].go;

                //Add padding between scroll elements and footer
                if (footer != null && nestedChild.Count > 1)
                    heightSum += childSpacing;
            }

            else
                return Vector2.zero;

            RectTransform childRectTransform = childLimitGo.GetComponent<RectTransform>();
            heightSum += GetTotalYOffset(childRectTransform);

            VONestedUIController childControl = childLimitGo.GetComponent<VONestedUIController>();

            //Use last child to determine height, taking into account parents in between
            if (childControl != null)
            {
                heightSum += -childControl.TargetUIPosition.y + childControl.TargetUISize.y;
            }
            else if (childRectTransform != null && childRectTransform.sizeDelta.y > 0.0f)
            {
                heightSum += -childRectTransform.anchoredPosition.y + childRectTransform.sizeDelta.y;
            }

            //Size delta y should indicate the amount of pixel below the panel root 
            return new Vector2(TargetUISize.x, heightSum);
        }

        /// <summary>
        /// Unlike position syncing, the size change goes no further up than this screen. Only the
        /// following sibling is shifted, by the negative height change.
        /// </summary>
        public override void SyncSizeDelta(Vector2 p_size, bool p_animate)
        {
            #region DEBUG
            if(debugToConsole)
                Debug.Log(BaseName + ": Sync Content Root Rect Size Delta = " + p_size.ToString() + " -> " + new Vector2(TargetUISize.x + p_size.x, TargetUISize.y + p_size.y).ToString());
            #endregion

            //Sync this and upper panel
            SetTargetUISize(new Vector2(TargetUISize.x + p_size.x, TargetUISize.y + p_size.y));
            StartUpdate(p_animate);

            //If there is a sibling after the panel, sync the position delta
            if (nextSiblingControl != null)
            {
                Vector2 posChange = new Vector2(0f, -p_size.y);
                nextSiblingControl.SyncPositionDelta(posChange, p_animate);
            }
        }

        /// <summary>
        /// Shifts this screen's target position and passes the same offset down the sibling chain,
        /// so every later sibling moves by the same amount.
        /// </summary>
        public override void SyncPositionDelta(Vector2 p_offset, bool p_animate)
        {
            //Change position of panel
            OffsetTargetUIPosition(p_offset);
            StartUpdate(p_animate);

            //Sync next sibling
            if (nextSiblingControl != null)
            {
                nextSiblingControl.SyncPositionDelta(p_offset, p_animate);
            }
        }

        /// <summary>
        /// p_animate is ignored. The content root snaps to the target height, and the start size is
        /// updated so later lerps begin from it.
        /// </summary>
        public sealed override System.Collections.IEnumerator UpdateLoop(bool p_animate)
        {
            contentRootRect.sizeDelta = new Vector2(contentRootRect.rect.width, TargetUISize.y);
            SetStartUISize(TargetUISize);

            yield return null;
        }

        /// <summary>
        /// Waits for the end of the frame so that layout sizes are current before they are
        /// measured.
        /// </summary>
        public System.Collections.IEnumerator FocusScrollPosition(float p_pos)
        {
            yield return new WaitForEndOfFrame();

            // Scrollable range is the content height minus the reference viewport height plus the
            // padding. The coroutine stops if the content fits. For example, 2000 - 1080 + 80 =
            // 1000, and p_pos -250 gives a target of 1 - 250/1000 = 0.75, where 1 is the top.
            float contentHeight = ContentHeight - canvasScaler.referenceResolution.y + ScrollPadding;
            if (contentHeight <= 0.0f) yield break;
            float startPos = scrollRect.verticalNormalizedPosition;
            float targetPos = 1.0f - Mathf.Abs(p_pos) / contentHeight;

            // t grows by four times the frame time, so the smoothed move lasts about a quarter
            // second before the exact target is set.
            for (float t = 0; t < 1; t += (Time.deltaTime * 4.0f))
            {
                scrollRect.verticalNormalizedPosition = Mathf.SmoothStep(startPos, targetPos, t);
                yield return null;
            }

            scrollRect.verticalNormalizedPosition = targetPos;
        }

        private bool SetScrollPosition(string p_normPos)
        {
            if (scrollRect == null)
                return false;

            float pos;
            // Input that does not parse leaves the scroll position unchanged. x is always reset to
            // 0, and y follows ScrollRect's rule that 1 is the top and 0 the bottom.
            if(float.TryParse(p_normPos, out pos))
            {
                Vector2 newNormPos = new Vector2(0.0f, pos);
                scrollRect.normalizedPosition = newNormPos;
                return true;
            }

            return false;
        }

        #endregion
    }

    #endregion -----------------------------------------------------------------------------------
}
