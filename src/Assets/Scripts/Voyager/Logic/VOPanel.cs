using System.Collections.Generic;
using UnityEngine;

namespace Voyager
{
    #region Source -------------------------------------------------------------------------------

    /// <summary>
    /// Lays children out top to bottom inside the content root: each child's Y is the running
    /// negative offset, so the panel grows downward.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class VOPanel : VONestedUIController
    {
        #region Class Methods

        public override void RebuildLayout()
        {
            Debug.Log(BaseName + ": Rebuild layout");

            // The offset only ever decreases. Example: with heights 100 and 50 and spacing 10, the
            // children sit at Y 0 and -110, and the offset ends at -170.
            float cumulativeOffsetY = 0.0f;

            //Rebuild Children layout
            for (int i = 0; i < nestedChild.Count; i++)
            {
                VONestedUIController.ChildData childData = nestedChild[i];

                if (childData.control != null)
                {
                    // Only Y is rewritten and the child's X is kept. StartUpdate(false) applies
                    // the new position without animating.
                    childData.control.SetTargetUIPosition(new Vector2(childData.control.TargetUIPosition.x, cumulativeOffsetY));
                    cumulativeOffsetY -= childData.control.TargetUISize.y + childSpacing;
                    childData.control.StartUpdate(false);
                }
             
                else
                {
                    // Plain RectTransform children also have X forced to 0.
                    childData.rect.anchoredPosition = new Vector2(0.0f, cumulativeOffsetY);
                    cumulativeOffsetY -= childData.rect.sizeDelta.y + childSpacing;
                }
            }
        }

        public override Vector2 UISize(GameObject p_limit = null)
        {
            //If null limit, take the UI size until the last child element
            if (p_limit == null)
            {
                if (nestedChild.Count > 0)
                {
                    p_limit = nestedChild[nestedChild.Count - 1].go;
                }

                else
                {
                    return Vector2.zero;
                }
            }

            float heightSum;
            VONestedUIController childControl = p_limit.GetComponent<VONestedUIController>();

            //Child VO Nested Control Element
            if (childControl != null)
            {
                // The height is the distance from the panel top to the child's bottom edge.
                // Example: a child at Y -110 with height 50 gives 160.
                heightSum = -childControl.TargetUIPosition.y + childControl.TargetUISize.y; 
            }

            //Child RectTransform element
            else
            {
                RectTransform childRect = p_limit.GetComponent<RectTransform>();
                heightSum = -childRect.anchoredPosition.y + childRect.sizeDelta.y; //Start size integrating child's height

                //Check if there are parents between the Panel Root and the Panel content gameobject
                Transform parent = p_limit.transform.parent;
                if (parent != null)
                {
                    // Adds each intermediate parent's offset and height up to contentRoot. If
                    // contentRoot is not an ancestor, the loop walks to the scene root.
                    while (parent != null && parent.gameObject != contentRoot.gameObject)
                    {
                        RectTransform parentRect = parent.GetComponent<RectTransform>();
                        if (parentRect != null)
                        {
                            heightSum += -parentRect.anchoredPosition.y + parentRect.sizeDelta.y;
                        }

                        parent = parent.parent;
                    }
                }
            }

            //Add footer if active
            heightSum += (footer != null) ? footer.sizeDelta.y : 0.0f;

            //Size delta y should indicate the amount of pixel below the panel root 
            return new Vector2(TargetUISize.x, heightSum);
        }

        public override void SyncSizeDelta(Vector2 p_size, bool p_animate)
        {
            //Sync this and upper panel
            SetTargetUISize(new Vector2(TargetUISize.x + p_size.x, TargetUISize.y + p_size.y));
            StartUpdate(p_animate);

            //If there is a sibling after the panel, sync the position delta
            if (nextSiblingControl != null)
            {
                // Growth here pushes following siblings down by the same amount, so Y is negated.
                Vector2 posChange = new Vector2(0f, -p_size.y);
                nextSiblingControl.SyncPositionDelta(posChange, p_animate);
            }

            // The size change goes to the upper control only while this canvas is enabled.
            if (upperUIControl != null && canvas != null && canvas.enabled)
                upperUIControl.SyncSizeDelta(p_size, p_animate);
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

        public sealed override System.Collections.IEnumerator UpdateLoop(bool p_animate)
        {
            animating = true;

            //If no animation, animation interval is at the end of the process
            float t = p_animate ? 0.0f : 1.0f;
            // The condition is <= so a non-animated update still runs the body once, at t = 1.
            while (t <= 1.0f)
            {
                //Change size delta
                float height = Mathf.Lerp(StartUISize.y, TargetUISize.y, t);
                contentRootRect.sizeDelta = new Vector2(contentRootRect.rect.width, height);

                yield return null;
                t += (Time.deltaTime * animationSpeed);
            }

            // t can overshoot 1, so the exact target is applied again. StartUISize is then moved
            // forward so the next animation starts from the current size.
            animating = false;
            contentRootRect.sizeDelta = new Vector2(contentRootRect.rect.width, TargetUISize.y); //Ensure everything is placed at the end
            SetStartUISize(TargetUISize);   
        }

        #endregion
    }

    #endregion -----------------------------------------------------------------------------------
}
