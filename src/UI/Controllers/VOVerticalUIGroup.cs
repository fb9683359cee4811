/*
 * Lays out nested child controllers in a vertical stack and animates the group's own rectangle
 * toward its target size and position. RebuildLayout places each child below the previous one and
 * starts each child's update, then updates the group when children are visible. Show and hide
 * actions toggle childrenVisible, and hiding waits animDuration before deactivating the children
 * so the collapse can play first. UpdateLoop interpolates rect and contentRootRect toward the
 * targets, then stores those targets as the next start values.
 */
using System.Collections;
using UnityEngine;

namespace Voyager
{
    // The Vertical UI Group controller can be used to organize a set of UI elements in a vertical arrangement. 
    // The group may have a header, which acts as a group label or title, and a footer. 
    [RequireComponent(typeof(RectTransform))]
    public class VOVerticalUIGroup : VONestedUIController
    {
        // Rebuilds the layout of the group and its children.
        public override void RebuildLayout()
        {
            if (debugToConsole)
            {
                DebugActionObject(BaseName + ": Rebuild layout");
            }
            // Running offset down the stack: with spacing 5 and child heights 20 and 30, the
            // children sit at y 0, -25 and -60.
            float posIndex = 0;
            for (int i = 0; i < nestedChild.Count; ++i)
            {
                ChildData nestedChildData = nestedChild[i];
                nestedChildData.control.SetTargetUIPosition(new Vector2(0.0f, -posIndex));
                posIndex +=  childSpacing + nestedChildData.control.TargetUISize.y;
                if (debugToConsole)
                {
                    DebugActionObject("Child: " + nestedChildData.go.name + "\nTarget Pos = " + nestedChildData.control.TargetUIPosition.ToString() + " / Target Size = " 
                        + nestedChildData.control.TargetUISize.ToString());
                }
                nestedChildData.control.StartUpdate(false);
            }
            if (childrenVisible)
                UpdateUI((ActionBlock)null);
        }
        // Evaluate action for any actions specific to this UI element.
        protected override sealed bool VONestedUIControllerActivate(ActionBlock p_action)
        {
            // Show children
            if (p_action.ParmProfile.CheckParameter("showchildren"))
            {
                // Showing completes at once, while hiding runs as a coroutine because it has to
                // wait; returning true marks the action as handled.
                ShowChildren(p_action);
                return true;
            }
            // Hide children
            else if (p_action.ParmProfile.CheckParameter("hidechildren"))
            {
                StartCoroutine(HideChildren(p_action));
                return true;
            }

            if (debugToConsole)
            {
                DebugActionObject("INVALID: Action parameters");
            }

            // Reached only when neither show nor hide was requested.
            return false;
        }
        // Evaluate action for any actions specific to this UI element.
        protected override sealed bool VONestedUIControllerSetParameter(ActionBlock p_action)
        {
            if (debugToConsole)
            {
                DebugActionObject("INVALID: Action parameters");
            }
            // The group has no settable parameters, so every set request is rejected.
            return false;
        }
        // Shows the children
        void ShowChildren(ActionBlock p_action = null)
        {
            childrenVisible = true;
            bool doAnimate = p_action != null ? p_action.ParmProfile.CheckParameter("animate") : false;
            // Children are made visible before resizing so they can be seen during the expansion.
            SetChildrenVisibility(true);
            UpdateUISize(null, doAnimate);
        }

        // Hides the children
        IEnumerator HideChildren(ActionBlock p_action = null)
        {
            childrenVisible = false;
            bool doAnimate = p_action != null ? p_action.ParmProfile.CheckParameter("animate") : false;
            UpdateUI(doAnimate);

            yield return new WaitForSeconds(animDuration);
            // A show action during the wait sets childrenVisible back to true, so the children
            // stay visible in that case.
            if (!childrenVisible) SetChildrenVisibility(false);
        }

        /// <summary>
        /// Returns the total size occupied by the group in the UI space.
        /// </summary>
        public override Vector2 UISize()
        {
            float totalHeight = 0;
            if (header != null)
            {
                VONestedUIController headerControl = header.GetComponent<VONestedUIController>();
                RectTransform headerRect = header.GetComponent<RectTransform>();
                if (headerControl != null)
                {
                    // Header y is negative downward, so negating it and adding the height gives
                    // its bottom edge: at y -10 with height 30 it adds 40.
                    totalHeight += -headerControl.TargetUIPosition.y + headerControl.TargetUISize.y;
                }
                else if (headerRect.sizeDelta.y != 0)
                {
                    // Falls back to the RectTransform when the header has no controller, but only
                    // when it has a nonzero height.
                    totalHeight += -headerRect.anchoredPosition.y + Mathf.Abs(headerRect.rect.height);
                }
                totalHeight += GetTotalYOffset(headerRect);
            }
            if (footer != null)
            {
                totalHeight += footer.sizeDelta.y;
            }
            // padding.w is added to the height, while padding.y and padding.z shift the position
            // in UpdateLoop.
            totalHeight += padding.w;
            if (totalHeight < minHeight)
                totalHeight = minHeight;
            return new Vector2(TargetUISize.x, totalHeight);
        }

        public override sealed IEnumerator UpdateLoop(bool p_animate)
        {
            animating = true;
            // Start and target are both shifted by the padding so the interpolation stays
            // consistent.
            Vector2 actualStartPos = new Vector2(StartUIPosition.x + padding.z, StartUIPosition.y - padding.y);
            Vector2 actualTargetPos = new Vector2(TargetUIPosition.x + padding.z, TargetUIPosition.y - padding.y);
            if (debugToConsole)
            {
                DebugActionObject(BaseName + ": Start Update:\nSize = " + rect.sizeDelta.ToString() + " -> " + TargetUISize.ToString() + "\nPosition = " + rect.anchoredPosition.ToString() + " -> " + actualTargetPos.ToString()
                    + "\nAnim speed = " + animationSpeed);
            }
            // Starting at 1 when not animating skips the loop, so the group snaps to its targets.
            float time = p_animate ? 0 : 1;
            while (time < 1)
            {
                Vector2 currPos = Vector2.Lerp(actualStartPos, actualTargetPos, time);
                float currHeight = Mathf.Lerp(StartUISize.y, TargetUISize.y, time);
                rect.anchoredPosition = currPos;
                rect.sizeDelta = new Vector2(TargetUISize.x, currHeight);
                // Content root width is reduced by its own x offset so it fits inside the group's
                // width.
                contentRootRect.sizeDelta = new Vector2(TargetUISize.x - contentRootRect.anchoredPosition.x, currHeight);
                yield return null;
                // Advances by frame time scaled by animationSpeed: at speed 2 the animation takes
                // about half a second.
                time += Time.deltaTime * animationSpeed;
            }
            // Assigns the exact targets because the loop may end past 1 or be skipped.
            rect.anchoredPosition = actualTargetPos;
            rect.sizeDelta = TargetUISize;
            contentRootRect.sizeDelta = new Vector2(TargetUISize.x - contentRootRect.anchoredPosition.x, TargetUISize.y);
            // The unpadded targets become the next start values, so the next animation begins
            // where this one ended.
            SetStartUISize(TargetUISize);
            SetStartUIPosition(TargetUIPosition);

            if (debugToConsole)
            {
                DebugActionObject(BaseName + ": End Update:\nSize = " + rect.sizeDelta.ToString() + "\nPosition = " + rect.anchoredPosition.ToString());
            }
            animating = false;
        }
    }
}
