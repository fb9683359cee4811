/*
 * Scroll helper attached to a ScrollRect's RectTransform. It handles no actions itself, because
 * both action overrides return false. FocusScrollPosition scrolls so that a given content offset
 * sits at the top of the view. Awake caches the RectTransform and ScrollRect that the other
 * members read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Voyager
{
    #region Source -------------------------------------------------------------------------------

    [RequireComponent(typeof(RectTransform))]
    public class VOScrollViewController : MOActionObject
    {
        #region Properties
        public RectTransform contentRoot;

        private RectTransform scrollView;
        private UnityEngine.UI.ScrollRect scrollRect;

        //Height between root and scroll content top border
        public float ScrollPadding
        {
            get
            {
                // Sums the view's vertical offset, its bottom inset and the content root's offset,
                // with the offsets taken as absolute values.
                return Mathf.Abs(scrollView.anchoredPosition.y) + scrollView.offsetMin.y + Mathf.Abs(contentRoot.anchoredPosition.y);
            }
        }
        #endregion

        #region Unity Event Methods

        protected sealed override void MOActionObjectAwake()
        {
            scrollView = GetComponent<RectTransform>();
            scrollRect = GetComponent<ScrollRect>();
        }

        #endregion

        #region Class Methods

        protected sealed override bool MOActionObjectActivate(ActionBlock p_action)
        {
            return false;
        }

        protected sealed override bool MOActionObjectSetParameter(ActionBlock p_action)
        {
            return false;
        }

        public void FocusItem(string p_item)
        {
            // Searches the whole scene by name, and only active objects can be found.
            GameObject item = GameObject.Find(p_item);

            if (item != null && item.activeInHierarchy)
                StartCoroutine(FocusItem(item));

            else
                Debug.Log("Item (" + p_item + ") doesn't exist or is inactive");
        }

        private IEnumerator FocusItem(GameObject p_item)
        {
            yield break;
        }

        public IEnumerator FocusScrollPosition(float p_pos, bool p_animate)
        {
            yield return new WaitForEndOfFrame();

            // Uses the view's own height as the viewport. For example, content 1500, view 900 and
            // padding 0 give 600, so p_pos 150 targets 1 - 150/600 = 0.75, where 1 is the top.
            float contentHeight = contentRoot.sizeDelta.y - scrollView.rect.height + ScrollPadding;
            float startPos = scrollRect.verticalNormalizedPosition;
            float targetPos = 1.0f - Mathf.Abs(p_pos) / contentHeight;

            if (p_animate)
            {
                // An animated move lasts about a quarter second before the exact target is set.
                for (float t = 0; t < 1; t += (Time.deltaTime * 4.0f))
                {
                    scrollRect.verticalNormalizedPosition = Mathf.SmoothStep(startPos, targetPos, t);
                    yield return null;
                }
                scrollRect.verticalNormalizedPosition = targetPos;
            }
              
            else
                scrollRect.verticalNormalizedPosition = targetPos;
        }

        #endregion
    }

    #endregion -----------------------------------------------------------------------------------
}
