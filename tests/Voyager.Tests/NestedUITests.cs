using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Voyager.Tests
{
    // Nested UI: a VOScreen holding a VOVerticalUIGroup of groups, and a VOScrollUIGroup paging its children.
    public class NestedUITests : SceneTest
    {
        static string Mark(string node, string name, string value = "yes") =>
            Block("SetParameter", Server("VOActionNode", node, "variable[" + name + "]"), Server(parameter: value));

        static T Nested<T>(GameObject go, string json = null, string lists = null) where T : VONestedUIController
        {
            var control = Add<T>(go, json);
            if (lists != null) JsonUtility.FromJsonOverwrite(lists, go.AddComponent<VOActionNode>());
            return control;
        }

        const string ScreenPath = "Canvas/Screen", ListPath = "Canvas/Screen/View/Content/List";
        static string At(string type, string path, string parameter) => Server(type, path, parameter);
        static string Read(string path, string parameter) => Get(ObjectType.VONestedUIController, path, parameter);

        (ScrollRect scroll, RectTransform a, RectTransform b, RectTransform list) ScreenScene()
        {
            ScrollRect scroll = null;
            Host.BuildScene(() =>
            {
                var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
                var screen = Child(canvas, "Screen", typeof(RectTransform));
                scroll = screen.AddComponent<ScrollRect>();
                var view = Child(screen, "View", typeof(RectTransform));
                var content = Child(view, "Content", typeof(RectTransform));
                Nested<VOScreen>(screen, "{\"contentRoot\":" + Ref(content.transform) + ",\"scrollRect\":" + Ref(scroll) + ",\"scrollviewRoot\":" + Ref(view.transform) + "}",
                    Nodes(List("<FocusScreen>", Mark(ScreenPath, "focused"))));
                var list = Child(content, "List", typeof(RectTransform));
                Nested<VOVerticalUIGroup>(list, "{\"childSpacing\":10}", Nodes(List("<ShowChildren>", Mark(ListPath, "shown")), List("<DestroyedChild>", Mark(ListPath, "lost"))));
                foreach (var name in new[] { "A", "B" })
                {
                    var item = Child(list, name, typeof(RectTransform));
                    Nested<VOVerticalUIGroup>(item, "{\"minHeight\":50}");
                    item.AddComponent<VOInstance>();
                }
            });
            Host.Frame();
            Run(new[] { ScreenPath, ListPath, ListPath + "/A", ListPath + "/B" }.Select(p => Block("Activate", At("VONestedUIController", p, "starthierarchy"))).ToArray());
            var l = GameObject.Find(ListPath).GetComponent<RectTransform>();
            return (scroll, (RectTransform)l.GetChild(0), (RectTransform)l.GetChild(1), l);
        }

        [Fact]
        public void U12_GroupsStackTheirChildrenWithSpacingAndShowOrHideThem()
        {
            var (_, a, b, list) = ScreenScene();
            string group(string p) => At("VONestedUIController", ListPath, p);

            Run(Block("Activate", At("VONestedUIController", ListPath + "/A", "updateui")),
                Block("Activate", At("VONestedUIController", ListPath + "/B", "updateui")),
                Block("Activate", group("rebuildhierarchy")),
                Block("Activate", group("showchildren")));
            Host.Frame();
            Assert.Equal((50f, -60f, 110f), (a.sizeDelta.y, b.anchoredPosition.y, list.sizeDelta.y));
            Assert.Equal(new[] { "2", "True", "10" }, new[] { Read(ListPath, "childrencount"), Read(ListPath, "childrenvisible"), Read(ListPath, "childspacing") });
            Assert.True(a.GetComponent<Canvas>().enabled);

            Run(Block("SetParameter", group("childspacing"), Server(parameter: "20")),
                Block("SetParameter", group("padding"), Server(parameter: "0;0;0;5")),
                Block("Activate", group("rebuildhierarchy")));
            Host.Frame();
            Assert.Equal((-70f, 125f), (b.anchoredPosition.y, list.sizeDelta.y));

            Run(Block("SetParameter", group("minimumheight"), Server(parameter: "30")), Block("Activate", group("hidechildren")));
            Host.Frames(3);
            Assert.Equal((30f, false, "False"), (list.sizeDelta.y, a.GetComponent<Canvas>().enabled, Read(ListPath, "childrenvisible")));
        }

        [Fact]
        public void U12_ScreenShowsHidesScrollsFocusesAndLosesAChild()
        {
            var (scroll, a, b, list) = ScreenScene();
            string screen(string p) => At("VONestedUIController", ScreenPath, p);

            Run(Block("Activate", screen("showscreen")));
            Assert.True(list.GetComponent<Canvas>().enabled);
            Run(Block("Activate", screen("hidescreen")));
            Assert.False(list.GetComponent<Canvas>().enabled);

            Run(Block("SetParameter", screen("scrollposition"), Server(parameter: "0.25")));
            Assert.Equal(new Vector2(0, 0.25f), scroll.normalizedPosition);
            Assert.Same(GameObject.Find("Canvas/Screen/View/Content"), GetObject(ObjectType.VONestedUIController, ScreenPath, "contentroot"));

            Run(Block("Activate", At("VONestedUIController", ListPath + "/B", "focusui")));
            Host.Frames(30);
            Assert.Equal(("yes", "yes"), (Get(ObjectType.VOActionNode, ScreenPath, "variable[focused]"), Get(ObjectType.VOActionNode, ListPath, "variable[shown]")));
            Assert.NotEqual(0.25f, scroll.verticalNormalizedPosition);

            Run(Block("Activate", At("VONestedUIController", ListPath + "/B", "destroyhierarchy")));
            Host.Frames(2);
            Assert.False(b);
            Assert.Equal(("1", "yes"), (Read(ListPath, "childrencount"), Get(ObjectType.VOActionNode, ListPath, "variable[lost]")));
        }

        [Fact]
        public void U12_ScrollGroupPagesItsChildrenAndMovesItsCounters()
        {
            RectTransform pages = null;
            Host.BuildScene(() =>
            {
                var counter = new GameObject("Counter");
                Add<VOActionNode>(counter, Nodes(List("<CounterStateOn>", Mark("/", "on", "true")), List("<CounterStateOff>", Mark("/", "on", "false"))));
                Host.RegisterPrefab("UI/Counter", counter);
                var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
                var counters = Add<VOInstance>(Child(canvas, "Counters", typeof(RectTransform)));
                var scroller = Child(canvas, "Scroller", typeof(RectTransform));
                var content = Child(scroller, "Pages", typeof(RectTransform));
                content.AddComponent<VORectController>();
                pages = content.GetComponent<RectTransform>();
                Nested<VOScrollUIGroup>(scroller, "{\"contentRoot\":" + Ref(content.transform) + ",\"countersRoot\":" + Ref(counters)
                    + ",\"counterPrefab\":\"Counter\",\"counterPath\":\"UI\",\"childOffset\":10}");
                for (int i = 0; i < 3; i++) Nested<VOVerticalUIGroup>(Child(content, "P" + i, typeof(RectTransform)));
            });
            Host.Frame();
            string scroller(string p) => At("VONestedUIController", "Canvas/Scroller", p);
            string on(int page) => Get(ObjectType.VOActionNode, "Canvas/Counters/page_" + page, "variable[on]");
            Run(Block("Activate", scroller("starthierarchy")), Block("Activate", scroller("rebuildhierarchy")));
            float width = GameObject.Find("Canvas/Scroller").GetComponent<RectTransform>().sizeDelta.x;
            Assert.Equal(new[] { "true", "false", "false" }, new[] { on(0), on(1), on(2) });

            Run(Block("Activate", scroller("scrollleft")), Block("Activate", scroller("scrollleft")));
            Assert.Equal(-2 * (width + 10), pages.anchoredPosition.x, 3);
            Assert.Equal(new[] { "false", "false", "true" }, new[] { on(0), on(1), on(2) });

            Run(Block("Activate", scroller("scrollleft")), Block("Activate", scroller("scrollright")));
            Assert.Equal(-(width + 10), pages.anchoredPosition.x, 3);
            Assert.Equal(new[] { "false", "true", "false" }, new[] { on(0), on(1), on(2) });

            Run(Block("Activate", scroller("rebuildhierarchy")));
            Host.Frame();
            Assert.Equal(new[] { "false", "true", "false" }, new[] { on(0), on(1), on(2) });
        }
    }
}
