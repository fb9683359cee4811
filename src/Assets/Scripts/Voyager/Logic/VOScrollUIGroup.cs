/*
 * Horizontal pager. Active nested children are laid out side by side, one page width plus
 * childOffset apart, and a VORectController on the content root slides between them. currentPage
 * holds the page index shared by scrolling, jumps from ExpandHierarchyUp and the page-indicator
 * counters, which are rebuilt from a prefab under countersRoot on every RebuildLayout. The group's
 * height is the tallest child plus the footer, clamped to minHeight and then padded. SyncSizeDelta
 * only ever grows it and forwards the growth to the upper controller. UpdateLoop animates the rect
 * and content root toward the target values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Voyager
{
    #region Source

    //Scroll UI element that includes a scroll view element and a header element
    public class VOScrollUIGroup : VONestedUIController
    {
        public enum ScrollType
        {
            horizontal,
            vertical
        }

        /// <summary>
        /// Only horizontal takes part in layout, sizing and size syncing.
        /// </summary>
        public ScrollType type;

        [Tooltip("Horizontal Child Offset")]
        public float childOffset;

        [Tooltip("Counters parent gameobject")]
        public VOInstance countersRoot;
        [Tooltip("Counters Prefab")]
        public string counterPrefab;
        [Tooltip("Counters Prefab project Resources path")]
        public string counterPath;

        /// <summary>
        /// Zero-based index of the page in view. It is compared with the child count, including
        /// inactive children.
        /// </summary>
        private int currentPage;
        /// <summary>
        /// Counters are added in the order of the active children and index-matched to pages by
        /// UpdateCounters.
        /// </summary>
        private List<VOActionNode> counterList = new List<VOActionNode>();

        private VORectController scrollRectControl;

        #region Unity Event Methods
        protected sealed override void VONestedUIControllerAwake()
        {
            // Taken from the content root, not this object, because scrolling moves the content.
            // If it is missing, ScrollLeft and ScrollRight return false.
            scrollRectControl = contentRoot.GetComponent<VORectController>();
            currentPage = 0;
        }

        protected sealed override void VONestedUIControllerStart()
        {
            childrenVisible = true; //Show initial children
        }
        #endregion

        #region Class Methods
        protected sealed override bool VONestedUIControllerActivate(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("scrollleft"))
                return ScrollLeft(p_action);

            else if (p_action.ParmProfile.CheckParameter("scrollright"))
                return ScrollRight(p_action);

            else
            {
                DebugActionObject("INVALID: Action parameters");
                return false;
            }
        }

        protected sealed override bool VONestedUIControllerSetParameter(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("minimumheight"))
                return SetMinimumHeight(p_action);

            else if (p_action.ParmProfile.CheckParameter("childoffset"))
                return SetChildOffset(p_action);

            else
            {
                DebugActionObject("INVALID: Action parameters");
                return false;
            }
        }

        public override void InitializeLayout()
        {
            base.InitializeLayout();

            //Rebuild layout
            for (int i = 0; i < nestedChild.Count; i++)
            {
                VONestedUIController.ChildData childData = nestedChild[i];

                //Adapt child nested ui element to rect size
                if (childData.control != null)
                {
                    if (type == ScrollType.horizontal)
                    {
                        // Each controlled child gets the content root's width minus the spacing
                        // and a height of 0. RebuildLayout later sets the child's target size.
                        Vector2 childSize = new Vector2(contentRootRect.sizeDelta.x - childSpacing, 0.0f);
                        childData.rect.sizeDelta = childSize;
                    }

                    else
                    {
                        Debug.Log(BaseName + ": Initialize Layout for vertical scroll not implemented");
                    }
                }
            }
        }

        public override void RebuildLayout()
        {
            Vector2 objPosition = Vector2.zero;

            //Rebuild Children layout
            for (int i = 0; i < nestedChild.Count; i++)
            {
                VONestedUIController.ChildData childData = nestedChild[i];

                // Inactive children are skipped but still use their index i in the position
                // formula, so a gap is left where they would sit.
                if (childData.go.activeSelf)
                {
                    //Align children horizontally
                    if (type == ScrollType.horizontal)
                    {
                        // For example, a content width of 800 with childOffset 20 puts child 2 at
                        // x 1640.
                        objPosition = new Vector2(i * (contentRootRect.sizeDelta.x + childOffset), 0.0f); //Don't apply child offset to contentRoot, left as padding
                    }

                    //Align children vertically
                    else
                    {
                        Debug.Log(BaseName + ": RebuildChildrenLayout for vertical scroll not implemented");
                    }

                    if (childData.control != null)
                    {
                        childData.control.SetTargetUIPosition(objPosition);
                        //Child size = panel size (adjusted to keep or resize with siblings) - header height
                        Vector2 childSize = new Vector2(contentRootRect.sizeDelta.x - childSpacing - padding.x, childData.control.TargetUISize.y);
                        childData.control.SetTargetUISize(childSize);
                        childData.control.StartUpdate(false);
                    }
                }
            }

            //Rebuild counters
            CreateCounters();

            //Update aditional listed components
            UpdateUI(false);
        }

        //Hack to accomodate child UI panels to be contained from end to end
        public override Vector2 UISize()
        {
            float heightSum = 0.0f;

            // Takes the tallest child, using the target height for controllers and sizeDelta for
            // plain rects.
            if (type == ScrollType.horizontal)
            {
                for (int i = 0; i < nestedChild.Count; i++)
                {
                    //Determine max UI Size
                    if (nestedChild[i].control != null)
                    {
                        if (nestedChild[i].control.TargetUISize.y > heightSum)
                            heightSum = nestedChild[i].control.TargetUISize.y;
                    }

                    else if (nestedChild[i].rect.sizeDelta.y > heightSum)
                        heightSum = nestedChild[i].rect.sizeDelta.y;
                }
            }

            //Add footer if active
            heightSum += (footer != null) ? footer.sizeDelta.y : 0.0f;

            //Keep at least the minimum height
            if (heightSum < minHeight)
                heightSum = minHeight;

            // Padding is added after the minimum clamp. For example, children of 300 and 450 with
            // a footer of 60 give 510, which rises to a minHeight of 600 and then to 616 with
            // padding.w 16.
            heightSum += padding.w;

            //Size delta y should indicate the amount of pixel below the panel root 
            return new Vector2(TargetUISize.x, heightSum);
        }

        public override void SyncSizeDelta(Vector2 p_size, bool p_animate)
        {
            if (type == ScrollType.horizontal)
            {
                // p_size.y is read as a required height, not an increment. Only a larger value is
                // applied. For example, a target of 400 with 520 becomes 520, and the upper
                // controller receives (0, 120). The next sibling is not shifted here.
                if (p_size.y > TargetUISize.y)
                {
                    Vector2 newTargetSize = new Vector2(TargetUISize.x, p_size.y);
                    Vector2 sizeDelta = new Vector2(0.0f, p_size.y - TargetUISize.y);
                    SetTargetUISize(newTargetSize);
                    StartUpdate(p_animate);

                    if (upperUIControl != null && canvas != null && canvas.enabled)
                        upperUIControl.SyncSizeDelta(sizeDelta, p_animate);
                }
            }

            else
                Debug.Log("WARNING: Vertical Scroll group NOT IMPLEMENTED");
        }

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

        #region AUX Methods
        private bool SetMinimumHeight(ActionBlock p_action)
        {
            // On a failed parse the minimum becomes 0, so later UISize calls apply no floor.
            if (float.TryParse(p_action.GetParameter(), out minHeight))
                return true;

            minHeight = 0.0f;
            return false;
        }

        private bool SetChildOffset(ActionBlock p_action)
        {
            int childOffset;

            // Parsed as an integer, so a fractional offset is rejected and the old offset is kept.
            if (int.TryParse(p_action.GetParameter(), out childOffset))
            {
                this.childOffset = childOffset;
                return true;
            }

            return false;
        }
        #endregion

        #region Sub-Class Methods

        private bool ScrollLeft(ActionBlock p_action)
        {
            if (scrollRectControl == null)
                return false;

            // Stops at the last child index, counted over all children, active or not.
            if (currentPage == nestedChild.Count - 1)
                return false;

            bool animate = p_action.ParmProfile.CheckParameter("animate");

            float animDuration = 0.0f;
            string durationStr;
            // The duration is read only when given as a numeric parameter, otherwise 0.
            if (p_action.ParmProfile.CheckParameter("duration", IndexType.number, out durationStr))
                animDuration = DataUtilities.ToSingle(durationStr);

            // Moves the content left by one page, using this rect's width plus the offset, and
            // advances the page index.
            scrollRectControl.TranslateDelta(-rect.sizeDelta.x - childOffset, 0.0f, animate, animDuration);
            currentPage++;

            UpdateCounters();

            return true;
        }

        private bool ScrollRight(ActionBlock p_action)
        {
            if (scrollRectControl == null)
                return false;

            if (currentPage == 0)
                return false;

            bool animate = p_action.ParmProfile.CheckParameter("animate");

            float animDuration = 0.0f;
            string durationStr;
            if (p_action.ParmProfile.CheckParameter("duration", IndexType.number, out durationStr))
                animDuration = DataUtilities.ToSingle(durationStr);

            // Mirror of ScrollLeft: moves right by one page and goes back one page, stopping at
            // page 0.
            scrollRectControl.TranslateDelta(rect.sizeDelta.x + childOffset, 0.0f, animate, animDuration);
            currentPage--;

            UpdateCounters();

            return true;
        }

        /// <summary>
        /// Matches the child name without regard to case and translates by the page distance in one
        /// step. For example, going from page 3 to page 1 moves +2 × (width + offset). Returns true
        /// even when no child matches.
        /// </summary>
        private bool GoToChild(string p_name)
        {
            //Find child and update position delta
            for (int i = 0; i < nestedChild.Count; i++)
            {
                if (String.Equals(nestedChild[i].go.name, p_name, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (i == currentPage)
                        break;

                    if (i < currentPage)
                        scrollRectControl.TranslateDelta((rect.sizeDelta.x + childOffset) * (currentPage - i), 0.0f);
                    else
                        scrollRectControl.TranslateDelta(-(rect.sizeDelta.x + childOffset) * (i - currentPage), 0.0f);

                    currentPage = i;
                    UpdateCounters();

                    break;
                }
            }

            return true;
        }

        private void CreateCounters()
        {
            if (countersRoot == null)
                return;

            //Clear old counters
            for (int i = 0; i < counterList.Count; i++)
            {
                // Old counters are destroyed before new ones are made, so repeated rebuilds do not
                // pile up.
                countersRoot.DestroyGameObject(counterList[i].gameObject);
            }

            counterList.Clear();

            //Add children number
            for (int i = 0; i < nestedChild.Count; i++)
            {
                if (nestedChild[i].go.activeSelf)
                {
                    // One counter per active child, named "page_" followed by the child index.
                    GameObject counter = countersRoot.InstantiatePrefab(countersRoot.GetPrefabAsset(counterPrefab, counterPath), Vector2.zero, Quaternion.identity, null, "page_" + i, false);
                    VOActionNode counterObj = counter.GetComponent<VOActionNode>();
                    counterList.Add(counterObj);

                    UpdateCounterState(i);
                }
            }
        }

        private void UpdateCounters()
        {
            //Add children number
            for (int i = 0; i < counterList.Count; i++)
            {
                UpdateCounterState(i);
            }
        }

        private void UpdateCounterState(int p_counter)
        {
            SetCounterState(p_counter, (currentPage == p_counter));
        }

        private void SetCounterState(int p_counter, bool p_state)
        {
            // Indexes outside the counter list are ignored.
            if (counterList == null || !DataUtilities.ValidateIndex(counterList, p_counter))
                return;

            // The counter on the current page activates "<CounterStateOn>", and every other
            // counter activates "<CounterStateOff>".
            if (p_state)
                counterList[p_counter].ActivateBaseName("<CounterStateOn>");

            else
                counterList[p_counter].ActivateBaseName("<CounterStateOff>");
        }
        #endregion

        public sealed override IEnumerator UpdateLoop(bool p_animate)
        {
            DebugActionObject(BaseName + ": Start Update:\n"
                + "Size = " + StartUISize.ToString() + " -> " + TargetUISize.ToString() + "\n"
                + "Pos = " + StartUIPosition.ToString() + " -> " + TargetUIPosition.ToString());

            animating = true;

            //If no animation, animation interval is at the end of the process
            float t = p_animate ? 0.0f : 1.0f;
            // With p_animate false, t starts at 1 and the loop is skipped, so the final values are
            // applied at once.
            while (t < 1.0f)
            {
                //Change size delta
                Vector2 pos = Vector2.Lerp(StartUIPosition, TargetUIPosition, t);
                float height = Mathf.Lerp(StartUISize.y, TargetUISize.y, t);

                rect.anchoredPosition = pos;
                // Width snaps to the target while height and position are interpolated.
                rect.sizeDelta = new Vector2(TargetUISize.x, height);

                //Adjust child padding
                contentRootRect.sizeDelta = new Vector2(TargetUISize.x - contentRootRect.anchoredPosition.x, height);

                yield return null;
                t += (Time.deltaTime * animationSpeed);
            }

            animating = false;
            rect.anchoredPosition = TargetUIPosition;
            rect.sizeDelta = TargetUISize;
            contentRootRect.sizeDelta = new Vector2(TargetUISize.x - contentRootRect.anchoredPosition.x, TargetUISize.y);

            //Ensure everything is placed at the end
            yield return null;

            // Start values are updated only after the extra frame, so the next update interpolates
            // from where this one ended.
            SetStartUISize(TargetUISize);
            SetStartUIPosition(TargetUIPosition);
        }

        public override void ExpandHierarchyUp(string p_origin)
        {
            // p_origin names the child asking to be shown. The group pages to it, then passes its
            // own name up so ancestors can do the same.
            GoToChild(p_origin);
            base.ExpandHierarchyUp(this.gameObject.name);
        }

        #endregion
    }
    #endregion
}
