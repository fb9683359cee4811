/*
 * Drives the nested UI controllers through built scenes: a screen whose scroll content holds a
 * vertical group of two item groups, a standalone panel, a bare scroll view, and a paged scroll
 * group that spawns counter prefabs. Each test builds its hierarchy inside Host.BuildScene and
 * lets a frame pass. It then sends Activate and SetParameter blocks addressed by scene path and
 * checks RectTransform sizes and positions, child Canvas enabled flags, and values read back by
 * parameter name. Controllers are started with "starthierarchy" parent first, before any layout
 * call, and lists written with Mark leave variables that show which lists ran.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Voyager.Tests
{
    // Nested UI: a VOScreen holding a VOVerticalUIGroup of groups, and a VOScrollUIGroup paging its children.
    public class NestedUITests : SceneTest
    {
        /// <summary>
        /// Builds a SetParameter block that writes value into variable[name] of the action node at
        /// path node; used as a list body so a test can read that variable back to learn the list
        /// ran.
        /// </summary>
        static string Mark(string node, string name, string value = "yes") =>
            Block("SetParameter", Server("VOActionNode", node, "variable[" + name + "]"), Server(parameter: value));

        /// <summary>
        /// Adds controller T from json and, only when lists is given, also adds a VOActionNode on
        /// the same object filled from that JSON, so the controller's named lists such as
        /// "&lt;ShowChildren&gt;" sit beside it.
        /// </summary>
        static T Nested<T>(GameObject go, string json = null, string lists = null) where T : VONestedUIController
        {
            var control = Add<T>(go, json);
            if (lists != null) JsonUtility.FromJsonOverwrite(lists, go.AddComponent<VOActionNode>());
            return control;
        }

        /// <summary>
        /// These paths must match the object names built in ScreenScene, since blocks and
        /// GameObject.Find address objects by them.
        /// </summary>
        const string ScreenPath = "Canvas/Screen", ListPath = "Canvas/Screen/View/Content/List";
        static string At(string type, string path, string parameter) => Server(type, path, parameter);
        static string Read(string path, string parameter) => Get(ObjectType.VONestedUIController, path, parameter);

        (ScrollRect scroll, RectTransform a, RectTransform b, RectTransform list) ScreenScene()
        {
            // Assigned inside the build callback and returned afterwards, so it is declared
            // outside the lambda.
            ScrollRect scroll = null;
            Host.BuildScene(() =>
            {
                var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
                var screen = Child(canvas, "Screen", typeof(RectTransform));
                scroll = screen.AddComponent<ScrollRect>();
                var view = Child(screen, "View", typeof(RectTransform));
                var content = Child(view, "Content", typeof(RectTransform));
                // The screen gets its content root, scroll rect and scroll view root by reference;
                // its "<FocusScreen>" list marks "focused" on the screen, which the focus test
                // reads.
                Nested<VOScreen>(screen, "{\"contentRoot\":" + Ref(content.transform) + ",\"scrollRect\":" + Ref(scroll) + ",\"scrollviewRoot\":" + Ref(view.transform) + "}",
                    Nodes(List("<FocusScreen>", Mark(ScreenPath, "focused"))));
                var list = Child(content, "List", typeof(RectTransform));
                // childSpacing 10 is the gap the first layout check relies on; the two lists mark
                // "shown" and "lost" on the list object.
                Nested<VOVerticalUIGroup>(list, "{\"childSpacing\":10}", Nodes(List("<ShowChildren>", Mark(ListPath, "shown")), List("<DestroyedChild>", Mark(ListPath, "lost"))));
                foreach (var name in new[] { "A", "B" })
                {
                    var item = Child(list, name, typeof(RectTransform));
                    // minHeight 50 is each empty item's height, the base of every layout number
                    // below.
                    Nested<VOVerticalUIGroup>(item, "{\"minHeight\":50}");
                    item.AddComponent<VOInstance>();
                }
            });
            Host.Frame();
            // Start order is parent first: screen, list, then A and B.
            Run(new[] { ScreenPath, ListPath, ListPath + "/A", ListPath + "/B" }.Select(p => Block("Activate", At("VONestedUIController", p, "starthierarchy"))).ToArray());
            var l = GameObject.Find(ListPath).GetComponent<RectTransform>();
            // A and B are children 0 and 1 in creation order.
            return (scroll, (RectTransform)l.GetChild(0), (RectTransform)l.GetChild(1), l);
        }

        [Fact]
        public void U12_GroupsStackTheirChildrenWithSpacingAndShowOrHideThem()
        {
            var (_, a, b, list) = ScreenScene();
            string group(string p) => At("VONestedUIController", ListPath, p);

            // Items update before the list rebuilds, so their heights are set when it stacks them.
            // With height 50 and spacing 10, A sits at 0, B at -(50+10) = -60, and the list is
            // 50+10+50 = 110 high.
            Run(Block("Activate", At("VONestedUIController", ListPath + "/A", "updateui")),
                Block("Activate", At("VONestedUIController", ListPath + "/B", "updateui")),
                Block("Activate", group("rebuildhierarchy")),
                Block("Activate", group("showchildren")));
            Host.Frame();
            Assert.Equal((50f, -60f, 110f), (a.sizeDelta.y, b.anchoredPosition.y, list.sizeDelta.y));
            // Count, visibility and spacing read back as strings.
            Assert.Equal(new[] { "2", "True", "10" }, new[] { Read(ListPath, "childrencount"), Read(ListPath, "childrenvisible"), Read(ListPath, "childspacing") });
            Assert.True(a.GetComponent<Canvas>().enabled);

            // Spacing 20 moves B to -(50+20) = -70; the fourth padding value adds 5 to the list
            // height, 50+20+50+5 = 125, without moving B.
            Run(Block("SetParameter", group("childspacing"), Server(parameter: "20")),
                Block("SetParameter", group("padding"), Server(parameter: "0;0;0;5")),
                Block("Activate", group("rebuildhierarchy")));
            Host.Frame();
            Assert.Equal((-70f, 125f), (b.anchoredPosition.y, list.sizeDelta.y));

            // With its children hidden the list falls to the 30 minimum; hiding completes over
            // frames, so three frames pass before the checks.
            Run(Block("SetParameter", group("minimumheight"), Server(parameter: "30")), Block("Activate", group("hidechildren")));
            Host.Frames(3);
            Assert.Equal((30f, false, "False"), (list.sizeDelta.y, a.GetComponent<Canvas>().enabled, Read(ListPath, "childrenvisible")));

            // A second hide while already hidden must not stop the show that follows.
            Run(Block("Activate", group("hidechildren")), Block("Activate", group("showchildren")));
            Host.Frames(3);
            Assert.True(a.GetComponent<Canvas>().enabled);
        }

        [Fact]
        public void U12_PanelStacksItsChildrenTheSameOnEveryRebuild()
        {
            RectTransform b = null;
            Host.BuildScene(() =>
            {
                var panel = Child(new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)), "Panel", typeof(RectTransform));
                // A VOPanel with spacing 10 and two 50-high groups, but no action node lists.
                Nested<VOPanel>(panel, "{\"childSpacing\":10}");
                foreach (var name in new[] { "A", "B" }) Nested<VOVerticalUIGroup>(Child(panel, name, typeof(RectTransform)), "{\"minHeight\":50}");
                b = (RectTransform)panel.transform.GetChild(1);
            });
            Host.Frame();
            string at(string path, string p) => Block("Activate", At("VONestedUIController", "Canvas/Panel" + path, p));

            // Rebuilding twice must still leave B at -(50+10) = -60, so a repeated rebuild does
            // not add its offset again.
            Run(at("", "starthierarchy"), at("/A", "starthierarchy"), at("/B", "starthierarchy"), at("/A", "updateui"), at("/B", "updateui"),
                at("", "rebuildhierarchy"), at("", "rebuildhierarchy"));
            Host.Frame();
            Assert.Equal(-60f, b.anchoredPosition.y);
        }

        [Fact]
        public void U12_ScrollViewFocusesAPositionOfItsContent()
        {
            ScrollRect scroll = null;
            VOScrollViewController view = null;
            Host.BuildScene(() =>
            {
                var viewObject = Child(new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)), "View", typeof(RectTransform));
                var viewRect = viewObject.GetComponent<RectTransform>();
                (viewRect.anchorMin, viewRect.anchorMax, viewRect.sizeDelta) = (Vector2.zero, Vector2.one, Vector2.zero);
                scroll = viewObject.AddComponent<ScrollRect>();
                var content = Child(viewObject, "Content", typeof(RectTransform)).GetComponent<RectTransform>();
                // The view stretches over its parent with zero size delta, and the content is 2000
                // high, which gives the view room to scroll.
                content.sizeDelta = new Vector2(400, 2000);
                view = Add<VOScrollViewController>(viewObject, "{\"contentRoot\":" + Ref(content) + "}");
            });
            Host.Frame();

            // The coroutine runs for one frame before the normalized position is expected to reach
            // 0.5.
            view.StartCoroutine(view.FocusScrollPosition(460, false));
            Host.Frame();
            Assert.Equal(0.5f, scroll.verticalNormalizedPosition);
        }

        [Fact]
        public void U12_ScreenShowsHidesScrollsFocusesAndLosesAChild()
        {
            var (scroll, a, b, list) = ScreenScene();
            string screen(string p) => At("VONestedUIController", ScreenPath, p);

            // Show and hide take effect within Run, so no frame passes before each Canvas check.
            Run(Block("Activate", screen("showscreen")));
            Assert.True(list.GetComponent<Canvas>().enabled);
            Run(Block("Activate", screen("hidescreen")));
            Assert.False(list.GetComponent<Canvas>().enabled);

            // Only the vertical component is set: normalizedPosition becomes (0, 0.25).
            Run(Block("SetParameter", screen("scrollposition"), Server(parameter: "0.25")));
            Assert.Equal(new Vector2(0, 0.25f), scroll.normalizedPosition);
            Assert.Same(GameObject.Find("Canvas/Screen/View/Content"), GetObject(ObjectType.VONestedUIController, ScreenPath, "contentroot"));
            // The list's upper controller is the screen; the screen, at the top, reads null.
            Assert.Equal(("Screen", null), (Read(ListPath, "upperuicontroller"), Read(ScreenPath, "upperuicontroller")));

            // Focusing B should run the screen's "<FocusScreen>" and the list's "<ShowChildren>"
            // lists and move the scroll off 0.25; thirty frames leave time for that.
            Run(Block("Activate", At("VONestedUIController", ListPath + "/B", "focusui")));
            Host.Frames(30);
            Assert.Equal(("yes", "yes"), (Get(ObjectType.VOActionNode, ScreenPath, "variable[focused]"), Get(ObjectType.VOActionNode, ListPath, "variable[shown]")));
            Assert.NotEqual(0.25f, scroll.verticalNormalizedPosition);

            Run(Block("Activate", At("VONestedUIController", ListPath + "/B", "destroyhierarchy")));
            Host.Frames(2);
            // Unity's bool conversion is false for a destroyed object, so this passes once B is
            // gone.
            Assert.False(b);
            // The list then counts one child, and its "<DestroyedChild>" list has marked "lost".
            Assert.Equal(("1", "yes"), (Read(ListPath, "childrencount"), Get(ObjectType.VOActionNode, ListPath, "variable[lost]")));
        }

        [Fact]
        public void U12_ScrollGroupPagesItsChildrenAndMovesItsCounters()
        {
            RectTransform pages = null, screen = null;
            Host.BuildScene(() =>
            {
                var counter = new GameObject("Counter");
                // The counter prefab's lists set its own variable[on] to "true" or "false"; it is
                // registered under "UI/Counter", which matches counterPath "UI" plus counterPrefab
                // "Counter".
                Add<VOActionNode>(counter, Nodes(List("<CounterStateOn>", Mark("/", "on", "true")), List("<CounterStateOff>", Mark("/", "on", "false"))));
                Host.RegisterPrefab("UI/Counter", counter);
                var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
                var counters = Add<VOInstance>(Child(canvas, "Counters", typeof(RectTransform)));
                var screenObject = Child(canvas, "Screen", typeof(RectTransform));
                screen = screenObject.GetComponent<RectTransform>();
                Nested<VOScreen>(screenObject, "{\"scrollRect\":" + Ref(screenObject.AddComponent<ScrollRect>()) + ",\"scrollviewRoot\":" + Ref(screen) + "}");
                var scroller = Child(screenObject, "Scroller", typeof(RectTransform));
                var content = Child(scroller, "Pages", typeof(RectTransform));
                content.AddComponent<VORectController>();
                pages = content.GetComponent<RectTransform>();
                // childOffset 10 is the gap between pages, so page k sits at x = -k*(width+10).
                Nested<VOScrollUIGroup>(scroller, "{\"contentRoot\":" + Ref(content.transform) + ",\"countersRoot\":" + Ref(counters)
                    + ",\"counterPrefab\":\"Counter\",\"counterPath\":\"UI\",\"childOffset\":10}");
                for (int i = 0; i < 3; i++) Nested<VOVerticalUIGroup>(Child(content, "P" + i, typeof(RectTransform)), "{\"minHeight\":50}");
            });
            Host.Frame();
            const string ScrollerPath = "Canvas/Screen/Scroller";
            string scroller(string p) => At("VONestedUIController", ScrollerPath, p);
            string page(int i, string p) => At("VONestedUIController", ScrollerPath + "/Pages/P" + i, p);
            // Counter instances are read by the names page_0, page_1 and page_2 under Counters.
            string on(int page) => Get(ObjectType.VOActionNode, "Canvas/Counters/page_" + page, "variable[on]");
            // Page 2 is never started here, yet a counter exists for it; after the rebuild only
            // page 0's counter is on.
            Run(Block("Activate", At("VONestedUIController", "Canvas/Screen", "starthierarchy")), Block("Activate", scroller("starthierarchy")),
                Block("Activate", scroller("rebuildhierarchy")), Block("Activate", page(0, "starthierarchy")), Block("Activate", page(1, "starthierarchy")));
            // Width is read after the rebuild and serves as the page stride in the position
            // checks.
            float width = GameObject.Find(ScrollerPath).GetComponent<RectTransform>().sizeDelta.x;
            Assert.Equal(new[] { "true", "false", "false" }, new[] { on(0), on(1), on(2) });

            Host.Frame();
            float screenHeight = screen.sizeDelta.y;
            // Updating page 0 is expected to grow the screen by the page's 50 minimum height
            // within two frames.
            Run(Block("Activate", page(0, "updateui")));
            Host.Frames(2);
            Assert.Equal(screenHeight + 50, screen.sizeDelta.y);

            // Two steps left land on page 2, at x = -2*(width+10), and only its counter is on.
            Run(Block("Activate", scroller("scrollleft")), Block("Activate", scroller("scrollleft")));
            Assert.Equal(-2 * (width + 10), pages.anchoredPosition.x, 3);
            Assert.Equal(new[] { "false", "false", "true" }, new[] { on(0), on(1), on(2) });

            // At the last page a further step left stays put, so one step right lands on page 1 at
            // -(width+10).
            Run(Block("Activate", scroller("scrollleft")), Block("Activate", scroller("scrollright")));
            Assert.Equal(-(width + 10), pages.anchoredPosition.x, 3);
            Assert.Equal(new[] { "false", "true", "false" }, new[] { on(0), on(1), on(2) });

            // Focusing page 1 after stepping to page 2 brings the scroller back to page 1.
            Run(Block("Activate", scroller("scrollleft")), Block("Activate", page(1, "focusui")));
            Assert.Equal(-(width + 10), pages.anchoredPosition.x, 3);
            Assert.Equal(new[] { "false", "true", "false" }, new[] { on(0), on(1), on(2) });

            // A rebuild keeps the current page and its counter on.
            Run(Block("Activate", scroller("rebuildhierarchy")));
            Host.Frame();
            Assert.Equal(new[] { "false", "true", "false" }, new[] { on(0), on(1), on(2) });
        }
    }
}
