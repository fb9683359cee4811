/*
 * Lays out nested, collapsible UI items stacked top to bottom, each inside a parent item of the
 * same type. Each item keeps a target position and size apart from its live RectTransform. When an
 * item grows by a delta, SyncSizeDelta adds the delta to its target size and shifts every later
 * sibling down along the nextSiblingControl chain. It then passes the same delta to the enclosing
 * controller, so ancestors grow and their own later siblings move as well. Moving the rect toward
 * the targets is left to a subclass's UpdateLoop. Awake caches components and collects children. A
 * "starthierarchy" action must then find the parent controller and the parent rect before layout
 * runs. "rebuildhierarchy" recollects children, reapplies visibility, rebuilds the layout and then
 * hands off to the parent. Bullet numbers such as "1" or "1.2" start from the root item.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Voyager
{
    /// <summary>
    /// Subclasses supply the measuring and animation through UISize, RebuildLayout, UpdateLoop and
    /// the VONestedUIController* hooks, while the sealed MOActionObject overrides below handle the
    /// shared actions first.
    /// </summary>
    [RequireComponent(typeof(VOCanvas))]
    [RequireComponent(typeof(GraphicRaycaster))]
    [RequireComponent(typeof(VORectController))]
    public abstract class VONestedUIController : MOActionObject
    {
        // Spawn behaviours
        public float animationSpeed;
        /// <summary>
        /// Derived in Awake as 1 / animationSpeed, so the default speed of 100 gives 0.01.
        /// </summary>
        protected float animDuration;
        [Tooltip("Optional VOText Component displaying a number sequence corresponding to the position of this item in the nested hierarchy")]
        public VOText bullet;
        /// <summary>
        /// StartUpdate starts no new UpdateLoop while this is true; nothing in this base class sets
        /// it.
        /// </summary>
        [HideInInspector]
        public bool animating;
        [Tooltip("Transform in this hierarchy representing the content area")]
        public Transform contentRoot;
        public GameObject header;
        public RectTransform footer;
        [SerializeField]
        protected float childSpacing;
        [SerializeField]
        protected float minHeight;
        [SerializeField]
        protected Vector4 padding; // top, left, right, bottom
        public Vector4 Padding { get { return padding; } }
        /// <summary>
        /// Nearest ancestor controller found by StartHierarchy; it stays null for the root item and
        /// receives the size deltas passed upward.
        /// </summary>
        protected VONestedUIController upperUIControl;
        [HideInInspector]
        public VONestedUIController nextSiblingControl;
        [HideInInspector]
        public RectTransform rect;
        protected RectTransform parentRect;
        protected RectTransform contentRootRect;
        [HideInInspector]
        public Canvas canvas;
        [HideInInspector]
        public VOActionNode actionNode;

        /// <summary>
        /// Starts false in Awake and is reapplied to the freshly collected children on every
        /// RebuildHierarchy.
        /// </summary>
        protected bool childrenVisible;
        protected VORectController rectControl;

        [HideInInspector]
        Vector2 startUISize;
        public Vector2 StartUISize { get { return startUISize; } }
        [HideInInspector]
        Vector2 targetUISize;
        public Vector2 TargetUISize { get { return targetUISize; } }
        [HideInInspector]
        Vector2 startUIPosition;
        public Vector2 StartUIPosition { get { return startUIPosition; } }
        [HideInInspector]
        Vector2 targetUIPosition;
        public Vector2 TargetUIPosition { get { return targetUIPosition; } }
        public float BottomOffset
        {
            // The bottom edge in parent space is negative below the top because the pivot is at
            // the top-left, so a target y of -20 and a height of 50 give -70.
            get { return targetUIPosition.y - targetUISize.y; }
        }
        /// <summary>
        /// Rebuilt by UpdateChildrenData and holds only active children whose controller is
        /// Enabled, in child order.
        /// </summary>
        protected List<ChildData> nestedChild = new List<ChildData>();
        public class ChildData
        {
            public VONestedUIController control;
            public RectTransform rect;
            public GameObject go;
            public VOBaseInteractable interactable;
            public VOCanvas canvas;
            /// <summary>
            /// Caches the child's components once; any of them except go may be null.
            /// </summary>
            public ChildData(GameObject p_go)
            {
                control = p_go.GetComponent<VONestedUIController>();
                rect = p_go.GetComponent<RectTransform>();
                go = p_go;
                interactable = p_go.GetComponent<VOBaseInteractable>();
                canvas = p_go.GetComponent<VOCanvas>();
            }
            public float bottomOffset
            {
                get
                {
                    // The controller's target values are preferred so the result reflects layout
                    // that is not yet animated.
                    if (control != null) return control.BottomOffset;
                    return rect.anchoredPosition.y - rect.sizeDelta.y;
                }
            }
        }
        /// <summary>
        /// Static, so it is shared by every instance: FocusUI zeroes it and ExpandHierarchyUp sums
        /// into it during one focus pass.
        /// </summary>
        public static float TotalYOffset = 0.0F;
        protected sealed override void MOActionObjectAwake()
        {
            rect = GetComponent<RectTransform>();
            canvas = GetComponent<Canvas>();
            rectControl = GetComponent<VORectController>();
            // With no content area assigned, the item's own transform is scanned for children.
            if (contentRoot == null) contentRoot = transform;
            contentRootRect = contentRoot.GetComponent<RectTransform>();
            // Zero is replaced before the next line divides by it.
            if (animationSpeed == 0) animationSpeed = 100.0F;
            animDuration = 1 / animationSpeed;
            childrenVisible = false;
            actionNode = GetComponent<VOActionNode>();
            // The subclass hook runs before UpdateChildrenData, so nestedChild is still empty
            // inside it.
            VONestedUIControllerAwake();
            UpdateChildrenData();
        }
        protected sealed override void MOActionObjectStart()
        {
            // A top-left pivot and anchors make anchoredPosition measure from the parent's
            // top-left corner, with y going negative downward; the layout sums in this class rely
            // on that.
            rect.pivot = new Vector2(0.0F, 1.0F);
            rect.localScale = Vector3.one;
            rect.localPosition = Vector3.zero;
            rect.anchorMin = new Vector2(0.0F, 1.0F);
            rect.anchorMax = new Vector2(0.0F, 1.0F);
            VONestedUIControllerStart();
        }
        protected sealed override bool MOActionObjectActivate(ActionBlock p_action)
        {
            // The first matching parameter wins; anything unmatched goes to the subclass hook.
            if (p_action.ParmProfile.CheckParameter("starthierarchy")) return StartHierarchy();
            if (p_action.ParmProfile.CheckParameter("rebuildhierarchy")) return RebuildHierarchy();
            if (p_action.ParmProfile.CheckParameter("destroyhierarchy"))
            {
                // Started by name so it can be stopped by name. Its body runs up to its only yield
                // inside this call.
                StartCoroutine("DestroyHierarchy");
                return true;
            }
            if (p_action.ParmProfile.CheckParameter("updateui")) return UpdateUI(p_action);
            if (p_action.ParmProfile.CheckParameter("focusui")) return FocusUI();
            if (VONestedUIControllerActivate(p_action)) return true;

            if (debugToConsole) DebugActionObject("INVALID: Action Target parameters");
            return false;
        }
        protected sealed override bool MOActionObjectSetParameter(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("childspacing")) return SetChildSpacing(p_action);
            if (p_action.ParmProfile.CheckParameter("minimumheight")) return SetMinimumHeight(p_action);
            if (p_action.ParmProfile.CheckParameter("padding")) return SetPadding(p_action);
            // Unknown parameters return false without the debug log that Activate writes.
            if (VONestedUIControllerSetParameter(p_action)) return true;
            return false;
        }
        public void SetStartUIPosition(Vector2 p_position)
        {
            if (debugToConsole) Debug.Log(BaseName + ": Set Start UI Pos\nDe: " + startUIPosition.ToString() + "\nPara: " + p_position.ToString());
            startUIPosition = p_position;
        }
        public void SetTargetUIPosition(Vector2 p_position)
        {
            if (debugToConsole) Debug.Log(BaseName + ": Set Target UI Pos\nDe: " + targetUIPosition.ToString() + "\nPara: " + p_position.ToString());
            targetUIPosition = p_position;
        }
        public void OffsetTargetUIPosition(Vector2 p_offset)
        {
            if (debugToConsole) Debug.Log(BaseName + ": Offset Target UI Pos\nantes: " + p_offset.ToString() + " / " + targetUIPosition.ToString());
            targetUIPosition = new Vector2(targetUIPosition.x + p_offset.x, (targetUIPosition.y + p_offset.y));
        }
        public void SetStartUISize(Vector2 p_size)
        {
            if (debugToConsole) Debug.Log(BaseName + ": Set Start UI Size\nde: " + startUISize.ToString() + "\npara: " + p_size.ToString());
            startUISize = p_size;
        }
        public void SetTargetUISize(Vector2 p_size)
        {
            if (debugToConsole) Debug.Log(BaseName + ": Set Target UI Size\nde: " + targetUISize.ToString() + "\npara: " + p_size.ToString());
            targetUISize = p_size;
        }
        public void OffsetTargetUISize(Vector2 p_offset)
        {
            targetUISize = new Vector2(targetUISize.x + p_offset.x, targetUISize.y + p_offset.y);
        }
        bool SetMinimumHeight(ActionBlock p_action)
        {
            // A failed parse leaves minHeight at 0, which turns off the minimum-height floor in
            // UISize.
            if (float.TryParse(p_action.GetParameter(), out minHeight)) return true;
            minHeight = 0;
            return false;
        }
        bool SetPadding(ActionBlock p_action)
        {
            // The string format is whatever DataUtilities.StringToVector4 accepts, and the result
            // is not checked.
            padding = DataUtilities.StringToVector4(p_action.GetParameter());
            return true;
        }
        public void ActivateCallBack(string p_callback)
        {
            // Callbacks such as "<DestroyedChild>" are routed through this item's action node by
            // base name, and nothing happens if there is no node.
            if (actionNode != null) actionNode.ActivateBaseName(p_callback);
        }
        bool StartHierarchy()
        {
            // parentRect is always the immediate parent, which supplies the width. The controller
            // search starts at that same parent and climbs, so plain transforms in between, such
            // as a content root, are skipped. With no parent, no layout is done and false is
            // returned.
            Transform t = transform.parent;
            if (t != null)
            {
                parentRect = t.GetComponent<RectTransform>();

                while (t != null)
                {
                    upperUIControl = t.GetComponent<VONestedUIController>();
                    // If no ancestor has a controller, the loop ends with upperUIControl null,
                    // marking this as the root item.
                    if (upperUIControl != null) break;
                    else t = t.parent;
                }
                InitializeLayout();
                return true;
            }
            return false;
        }
        public virtual void InitializeLayout()
        {
            if (debugToConsole) Debug.Log(BaseName + ": Base Init Layout start");
            // Example: padding (10, 5, 8, 12) and a parent 300 wide give a start position of (8,
            // -5) and a start size of (282, 0).
            SetStartUIPosition(new Vector2(padding.z, -padding.y));
            SetTargetUIPosition(StartUIPosition);
            rect.anchoredPosition = StartUIPosition;
            // Height starts at zero and only grows through later size deltas; without a parent
            // rect the size stays zero.
            SetStartUISize((parentRect != null) ? new Vector2(parentRect.rect.width - padding.x - padding.z, 0.0F) : Vector2.zero);
            SetTargetUISize(startUISize);
            rect.sizeDelta = startUISize;
            // The content root loses its own horizontal offset from the width so its right edge
            // lines up with this item.
            contentRootRect.sizeDelta = new Vector2(startUISize.x - contentRootRect.anchoredPosition.x, 0.0F);
            if (debugToConsole) Debug.Log(BaseName + ": Base Init Layout end\nRect size = " + rect.sizeDelta.ToString() + "\n" + "Content Root size = " + contentRootRect.sizeDelta.ToString());
        }
        bool RebuildHierarchy()
        {
            UpdateChildrenData();
            // The stored visibility is reapplied because the newly collected children may not
            // carry it yet.
            SetChildrenVisibility(childrenVisible);
            RebuildLayout();
            // Activate on parent instead of self
            if (upperUIControl != null)
            {
                VOActionNode upperActionNode = upperUIControl.GetComponent<VOActionNode>();
                // Rebuilding continues through the parent's "<RebuildHierarchy>" action-node entry
                // instead of a direct call.
                if (upperActionNode != null) upperActionNode.ActivateBaseName("<RebuildHierarchy>");
            }
            else // Root NestedUIController, need to manually update bullets hierarchy
            {
                // Only the root starts numbering, with an empty prefix, so top-level children
                // become "1", "2" and so on.
                UpdateBulletHierarchy("");
            }
            return true;
        }
        IEnumerator DestroyHierarchy()
        {
            VOInstance instance = GetComponent<VOInstance>();
            if (instance != null)
            {
                // Unparenting first means the parent's RebuildHierarchy, which rescans
                // contentRoot, no longer counts this object. Only then is it destroyed and the
                // parent notified.
                instance.Unparent(gameObject);
                if (upperUIControl != null) upperUIControl.RebuildHierarchy();
                instance.DestroyGameObject(gameObject);
                if (upperUIControl != null) upperUIControl.ActivateCallBack("<DestroyedChild>");
            }
            yield return null;
        }
        public virtual void RebuildLayout() { }
        public void UpdateChildrenData()
        {
            // The footer is moved to the end of its own parent's child order before the scan, so
            // under contentRoot it comes after every other child.
            if (footer != null) footer.transform.SetAsLastSibling();
            nestedChild.Clear();
            if (contentRoot == null) return;
            VONestedUIController childController = null;
            VONestedUIController prevControl = null;
            for (int index = 0; index < contentRoot.childCount; index++)
            {
                Transform child = contentRoot.GetChild(index);
                if (child.gameObject.activeSelf)
                {
                    childController = child.GetComponent<VONestedUIController>();
                    if (childController != null)
                    {
                        // Inactive objects, children without a controller and controllers not in
                        // the Enabled state are left out of both the list and the sibling chain.
                        if (childController.componentState == ObjectState.Enabled)
                        {
                            // Clears any old link so the last collected sibling ends with null.
                            childController.nextSiblingControl = null;
                            if (prevControl != null) prevControl.nextSiblingControl = childController;
                            prevControl = childController;
                            nestedChild.Add(new ChildData(child.gameObject));
                        }
                    }
                }
            }
        }
        bool SetChildSpacing(ActionBlock p_action)
        {
            // Parsed as an int although the field is a float, so "4.5" fails and leaves the
            // spacing unchanged.
            if (int.TryParse(p_action.GetParameter(), out int r_space)) { childSpacing = r_space; return true; }
            return false;
        }
        /// <summary>
        /// Sums, for each active ancestor between p_rect and contentRoot (excluding both), the
        /// distance down to its top plus its height. One wrapper at y -10 with height 40 adds 50.
        /// If contentRoot is not an ancestor, the walk goes to the top of the hierarchy.
        /// </summary>
        protected float GetTotalYOffset(RectTransform p_rect)
        {
            // Uses the rect position to find any padding value from layout controller
            if (p_rect == null) return 0.0F;
            float Offset = 0.0F;
            Transform t = p_rect.transform.parent;
            while ((t != null) && (t.gameObject != contentRoot.gameObject))
            {
                if (t.gameObject.activeInHierarchy)
                {
                    RectTransform tempRect = t.GetComponent<RectTransform>();
                    if (tempRect != null)
                    {
                        // anchoredPosition.y is negative below the top, so negating it gives the
                        // downward distance.
                        Offset += -tempRect.anchoredPosition.y + tempRect.sizeDelta.y;
                        if (debugToConsole) DebugActionObject(BaseName + " - Y Offset:\nparent (" + t.name + ") - pos (" + tempRect.anchoredPosition.y + ") + height (" + tempRect.sizeDelta.y + ") = " + Offset);
                    }
                }
                t = t.parent;
            }
            return Offset;
        }
        protected bool UpdateUI(bool p_animate = false)
        {
            // Resolves to the parameterless UISize overload, which returns zero unless a subclass
            // overrides it; the limit-taking overload is reached through UpdateUISize(GameObject,
            // bool).
            return UpdateUISize(UISize(), p_animate);
        }
        protected bool UpdateUI(ActionBlock p_action)
        {
            bool animate = (p_action != null) ? p_action.ParmProfile.CheckParameter("animate") : false;
            // The action's game object, if any, becomes the lower limit that UISize measures down
            // to.
            GameObject limit = (p_action != null) ? p_action.GetGameObject() : null;
            return UpdateUISize(limit, animate);
        }
        protected bool UpdateUISize(GameObject p_delimiter, bool p_animate)
        {
            Vector2 size = UISize(p_delimiter);
            return UpdateUISize(size, p_animate);
        }
        protected bool UpdateUISize(Vector2 p_size, bool p_animate = false)
        {
            // The delta is taken against the target size, not the live rect, so calls during an
            // animation do not count growth twice: a target height of 120 and a measured 180 send
            // +60 into SyncSizeDelta.
            Vector2 deltaSize = new Vector2(p_size.x - targetUISize.x, p_size.y - targetUISize.y);
            SyncSizeDelta(deltaSize, p_animate);
            return true;
        }

        public virtual Vector2 UISize()
        {
            return Vector2.zero;
        }
        /// <summary>
        /// Height is built from the limit's offset inside wrappers, the limit's own extent, the
        /// footer and the bottom padding, and is then clamped to minHeight. Example: last child
        /// controller at target y -200 with height 50, no wrappers, footer 30, padding.w 10 gives 0
        /// + 0 + 250 + 30 + 10 = 290. With a footer and more than one child, the spacing is added
        /// first.
        /// </summary>
        public virtual Vector2 UISize(GameObject p_limit = null)
        { // Created for the footer. Use the limit to control the vertical size
            float height = 0;
            float subHeight;
            if (p_limit == null)
            {
                if (nestedChild.Count > 0)
                {
                    // Without an explicit limit, the last collected child is the one measured down
                    // to.
                    p_limit = nestedChild[nestedChild.Count - 1].go;
                    if (footer != null && nestedChild.Count > 1) // Footer not the only element
                    {
                        subHeight = height + childSpacing;
                        if (debugToConsole) DebugActionObject("height (" + height + ") + spacing (" + childSpacing + ") = " + subHeight);
                        height = subHeight;
                    }
                }
                else return new Vector2(targetUISize.x, minHeight);
            }
            RectTransform p_rect = p_limit.GetComponent<RectTransform>();
            float offset = GetTotalYOffset(p_rect);
            subHeight = height + offset;
            if (debugToConsole) DebugActionObject("height (" + height + ") + delimiter offset (" + offset + ") = " + subHeight);
            height = subHeight;
            VONestedUIController limitController = p_limit.GetComponent<VONestedUIController>();
            if (limitController != null)
            {
                // A controller limit is measured by its target values, so space for a child that
                // is still growing is already counted.
                offset = -limitController.targetUIPosition.y + limitController.targetUISize.y;
                subHeight = height + offset;
                if (debugToConsole) DebugActionObject("height (" + height + ") + delimiter height (" + offset + ") = " + subHeight);
                height = subHeight;
            }
            else if (p_rect != null) {
                // A plain rect with zero sizeDelta height adds nothing here, not even its position
                // offset.
                if (p_rect.sizeDelta.y != 0)
                {
                    offset = -p_rect.anchoredPosition.y + Mathf.Abs(p_rect.rect.height);
                    subHeight = height + offset;
                    if (debugToConsole) DebugActionObject("height (" + height + ") + delimiter height (" + offset + ") = " + subHeight);
                    height = subHeight;
                }
            }
            if (footer != null)
            {
                offset = footer.sizeDelta.y;
                subHeight = height + offset;
                if (debugToConsole) DebugActionObject("height (" + height + ") + footer (" + offset + ") = " + subHeight);
                height = subHeight;
            }
            offset = padding.w;
            subHeight = height + offset;
            if (debugToConsole) DebugActionObject("height (" + height + ") + bottom padding (" + offset + ") = " + subHeight);
            height = subHeight;

            if (height < minHeight)
            {
                height = minHeight;
                if (debugToConsole) DebugActionObject("height (" + height + ") OVERRIDDEN by Minimum Height (" + minHeight + ") = " + minHeight);
            }
            // Only the height is measured; the width is always the current target width.
            return new Vector2(targetUISize.x, height);
        }
        public virtual Vector2 UISizeDelta(GameObject p_delimiter = null)
        { // Non guided version, could cause desinchronized animation
            return Vector2.zero;
        }
        public void SetChildrenVisibility(bool p_state)
        {
            // Children with a VOCanvas are switched through it, otherwise through their
            // interactable, and children with neither are left untouched.
            ObjectState newState = (p_state) ? ObjectState.Enabled : ObjectState.Disabled;
            for (int index = 0; index < nestedChild.Count; index++)
            {
                if (nestedChild[index].go != header) // Prevents SetAsFirstSibling from also pushing the header down
                {
                    if (nestedChild[index].canvas != null) nestedChild[index].canvas.UpdateComponentState(newState);
                    else if (nestedChild[index].interactable != null) nestedChild[index].interactable.UpdateComponentState(newState);
                }
            }
        }
        public void StartUpdate(bool p_animate)
        {
            // No new loop is started while one has animating set.
            if (!animating) StartCoroutine(UpdateLoop(p_animate));
        }
        /// <summary>
        /// Example: a child grows by 60. Its target height gains 60 and its next sibling moves by
        /// (0, -60), which passes down the rest of the chain. The parent's target height also gains
        /// 60, which moves the parent's own later siblings. Passing upward happens only when this
        /// item's canvas exists and is enabled, so a hidden item does not resize its ancestors.
        /// </summary>
        public virtual void SyncSizeDelta(Vector2 p_size, bool p_animate)
        {
            if (debugToConsole) DebugActionObject(BaseName + ": SyncSizeDelta = " + p_size);
            OffsetTargetUISize(p_size);
            StartUpdate(p_animate);
            if (nextSiblingControl != null) // Spread to siblings
            {
                Vector2 offset = new Vector2(0.0F, -p_size.y);
                if (debugToConsole) DebugActionObject(BaseName + ": Sibling sync position (" + nextSiblingControl.gameObject.name + ") = " + offset);
                nextSiblingControl.SyncPositionDelta(offset, p_animate);
            }
            if (upperUIControl != null && canvas != null && canvas.enabled)
            { // Spread upwards
                if (debugToConsole) DebugActionObject(BaseName + ": UpperControl sync size delta -> " + upperUIControl.gameObject.name + " = " + p_size);
                upperUIControl.SyncSizeDelta(p_size, p_animate);
            }
            else if (canvas == null && debugToConsole) DebugActionObject("WARNING: There is no Canvas Component. Upper UI controlller size sync skipped.");
        }
        /// <summary>
        /// Moves this item and every later sibling by the same offset; sizes and ancestors are left
        /// unchanged.
        /// </summary>
        public virtual void SyncPositionDelta(Vector2 p_offset, bool p_animate)
        {
            if (debugToConsole) DebugActionObject(BaseName + ": Sync Position Delta = " + p_offset);
            OffsetTargetUIPosition(p_offset);
            StartUpdate(p_animate);
            if (nextSiblingControl != null) // Spread to siblings
            {
                nextSiblingControl.SyncPositionDelta(p_offset, p_animate);
            }
        }
        /// <summary>
        /// The base loop ends at once; subclasses are what move the rect toward the target values.
        /// </summary>
        public virtual IEnumerator UpdateLoop(bool p_animate)
        {
            yield break;
        }
        /// <summary>
        /// Returns true only when this item shows a bullet, so the parent advances its count only
        /// for numbered children. The children are renumbered only while this object is active.
        /// </summary>
        public virtual bool UpdateBulletHierarchy(string p_bullet = "")
        {
            if (gameObject.activeSelf) { StartCoroutine(UpdateChildrenBullets(p_bullet)); }
            if (bullet != null)
            {
                bullet.SetTextValue.Invoke(p_bullet);
                return true;
            }
            return false;
        }
        protected IEnumerator UpdateChildrenBullets(string p_bullet)
        {
            int count = 1;
            for (int index = 0; index < nestedChild.Count; index++)
            {
                if (nestedChild[index].go != null)
                {
                    if (nestedChild[index].go.activeSelf)
                    {
                        string bullet = string.Empty;
                        if (nestedChild[index].control != null)
                        {
                            if (nestedChild[index].control.bullet != null)
                            {
                                // Example: with prefix "2", the third numbered child gets "2.3";
                                // with an empty prefix it gets "3".
                                bullet = (p_bullet == string.Empty) ? count.ToString() : p_bullet + "." + count.ToString();
                            }
                            else bullet = p_bullet; // If there is no bullet VOText, just delegate the same value
                            // The count advances only for children that report a bullet, so
                            // unnumbered items leave no gaps.
                            if (nestedChild[index].control.UpdateBulletHierarchy(bullet)) count++;
                        }
                    }
                }
                // Yields after each child, so numbering a long list takes one frame per child.
                yield return null;
            }
        }
        /// <summary>
        /// Finds the nearest VOScreen ancestor, sums this item's and its ancestors' vertical
        /// positions while opening each parent, then asks the screen to scroll to that total. It
        /// returns true even when no screen is found.
        /// </summary>
        public bool FocusUI()
        {
            Transform t = transform.parent;
            VOScreen screen = null;
            while (t != null)
            {
                screen = t.GetComponent<VOScreen>();
                if (screen != null) { break; }
                t = t.parent;
            }
            if (screen != null)
            {
                VOActionNode screenActionNode = screen.gameObject.GetComponent<VOActionNode>();
                TotalYOffset = 0.0F;
                ExpandHierarchyUp(gameObject.name);
                if (screenActionNode != null) screenActionNode.ActivateBaseName("<FocusScreen>");
                StartCoroutine(screen.FocusScrollPosition(TotalYOffset));
            }
            return true;
        }
        public virtual void ExpandHierarchyUp(string p_origin)
        {
            // Example: y -40 here and -120 in the parent give a total of -160 after two levels.
            TotalYOffset += rect.anchoredPosition.y;
            if (upperUIControl != null)
            {
                VOActionNode upperActionNode = upperUIControl.gameObject.GetComponent<VOActionNode>();
                // The parent is told to show its children before the climb continues, so every
                // level up to the root opens.
                if (upperActionNode != null) upperActionNode.ActivateBaseName("<ShowChildren>");
                upperUIControl.ExpandHierarchyUp(gameObject.name);
            }
        }
        protected sealed override string MOActionObjectGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            if (p_profile != null)
            {
                // When a header is set, one is subtracted, treating it as one of the collected
                // children.
                if (p_profile.CheckParameter("childrencount")) return (((header != null) ? nestedChild.Count - 1 : nestedChild.Count).ToString());
                if (p_profile.CheckParameter("childrenvisible")) return childrenVisible.ToString();
                if (p_profile.CheckParameter("childspacing")) return childSpacing.ToString();
                if (p_profile.CheckParameter("upperuicontroller")) return upperUIControl != null ? upperUIControl.gameObject.name.ToString() : null;
            }
            return null;
        }
        protected sealed override GameObject MOActionObjectGetGameObject(ParameterProfile p_profile = null, string p_password = null)
        {
            // Only the "contentroot" query returns an object; any other query gets null.
            if (p_profile != null && p_profile.CheckParameter("contentroot")) return contentRoot.gameObject;
            return null;
        }

        /// <summary>
        /// Subclass hooks: the base versions do nothing or return false and null, logging only when
        /// debugToConsole is set.
        /// </summary>
        protected virtual void VONestedUIControllerAwake() { }
        protected virtual void VONestedUIControllerOnEnable() { }
        protected virtual void VONestedUIControllerStart() { }
        protected virtual bool VONestedUIControllerRelayAction(ActionBlock p_action)
        {
            if (debugToConsole) DebugActionObject("VONestedUIControllerRelayAction: Not implemented");
            return false;
        }
        protected virtual bool VONestedUIControllerActivate(ActionBlock p_action)
        {
            if (debugToConsole) DebugActionObject("VONestedUIControllerActivate: Not implemented");
            return false;
        }
        protected virtual bool VONestedUIControllerDeactivate(ActionBlock p_action)
        {
            if (debugToConsole) DebugActionObject("VONestedUIControllerDeactivate: Not implemented");
            return false;
        }
        protected virtual bool VONestedUIControllerSetParameter(ActionBlock p_action)
        {
            if (debugToConsole) DebugActionObject("VONestedUIControllerSetParameter: Not implemented");
            return false;
        }
        protected virtual bool VONestedUIControllerAddElement(ActionBlock p_action)
        {
            if (debugToConsole) DebugActionObject("VONestedUIControllerAddElement: Not implemented");
            return false;
        }
        protected virtual bool VONestedUIControllerRemoveElement(ActionBlock p_action)
        {
            if (debugToConsole) DebugActionObject("VONestedUIControllerRemoveElement: Not implemented");
            return false;
        }
        protected virtual void VONestedUIControllerRebuild()
        {
            if (debugToConsole) DebugActionObject("VONestedUIControllerRebuild: Not implemented");
        }
        protected virtual string VONestedUIControllerGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            if (debugToConsole) DebugActionObject("VONestedUIControllerGetParameter not implemented");
            return null;
        }
    }


}
