/*
 * Exercises scene building end to end: each test builds a scene through Host.BuildScene, runs
 * action blocks through Run, then reads results back through Get or walks the transform tree. The
 * VOInstance test adds, removes, destroys and detaches children under a board whose childrenRoot
 * is a separate Content object. The VOHierarchy tests share one scene from HierarchyScene. In it,
 * module sets from a Modules database are combined with a CardTemplate set, built under Board,
 * counted by an iteration action, and later destroyed, cloned, reordered or started.
 */
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Voyager.Network;
using Xunit;

namespace Voyager.Tests
{
    // Scene building: VOInstance instantiates and removes children, VOHierarchy builds modules from a database.
    public class SceneBuildingTests : SceneTest
    {
        // A prefab as the asset database holds one: a template with a VOActionNode whose <start> list marks it.
        static GameObject Template(string name, string extraLists = "")
        {
            // The template's <start> list writes "yes" into variable[started] on its own node, so
            // a later Get shows whether that list ran on an instance made from it.
            var template = new GameObject(name);
            Add<VODataBase>(template, "{\"set\":[]}");
            Add<VOActionNode>(template, Nodes(List("<start>", Block("SetParameter", Server("VOActionNode", "/", "variable[started]"), Server(parameter: "yes")))
                + extraLists));
            return template;
        }

        /// <summary>
        /// Targets the VOInstance on Table/Board, the object that owns the Content root.
        /// </summary>
        static string Board(string parameter) => Server("VOInstance", "Table/Board", parameter);

        GameObject BoardScene()
        {
            GameObject content = null;
            // Writes an empty cards.bundle file into streaming assets, where the bundle manager's
            // bundleFiles entry names it.
            File.WriteAllBytes(Path.Combine(Application.streamingAssetsPath, "cards.bundle"), new byte[0]);
            Host.BuildScene(() =>
            {
                var bundleManager = Add<VOAssetBundle>(new GameObject("Bundles"), "{\"bundleFiles\":[\"cards.bundle\"]}");
                Add<VOApplication>(new GameObject("App", typeof(EventSystem)), "{\"assetBundleManager\":" + Ref(bundleManager) + "}");
                var board = Child(new GameObject("Table"), "Board");
                content = Child(board, "Content");
                // childrenRoot points at Content, so instances land under Board/Content and not
                // directly under Board.
                Add<VOInstance>(board, "{\"childrenRoot\":" + Ref(content.transform) + "}");
                Host.RegisterPrefab("Templates/Card", Template("Card"));
            });
            return content;
        }

        [Fact]
        public void H1_InstanceCreatesAndRemovesChildren()
        {
            var content = BoardScene();
            // Single expects exactly one loaded bundle, the one from BoardScene, and throws if
            // there are none or several.
            AssetBundle.GetAllLoadedAssetBundles().Single().AddAsset("Specials/Joker", Template("Joker"));

            // These blocks make card1 from the registered prefab, card2 from the bundle asset and
            // an empty object named slot, then add a ToggleGroup to slot; each source parameter
            // gives the new child's name.
            Run(Block("AddElement", Board("prefabpath[Templates],prefabname[Card]"), Server(parameter: "card1")),
                Block("AddElement", Board("prefabpath[Specials],prefabname[Joker]"), Server(parameter: "card2")),
                Block("AddElement", Board("empty[slot]")),
                Block("AddElement", Board("component[togglegroup]"), Server("GameObject", "Table/Board/Content/slot")));
            // Advances one frame before the checks below.
            Host.Frame();

            // Children appear in the order their AddElement blocks ran.
            Assert.Equal(new[] { "card1", "card2", "slot" }, Enumerable.Range(0, content.transform.childCount).Select(i => content.transform.GetChild(i).name));
            Assert.Equal("yes", Get(ObjectType.VOActionNode, "Table/Board/Content/card1", "variable[started]"));
            Assert.Equal("yes", Get(ObjectType.VOActionNode, "Table/Board/Content/card2", "variable[started]"));
            Assert.NotNull(content.transform.GetChild(2).GetComponent<ToggleGroup>());
            // childcount counts all three children, while contain[card] counts only names holding
            // "card": card1 and card2 match, slot does not, giving 2.
            Assert.Equal(new[] { "3", "2" }, new[] { Get(ObjectType.VOInstance, "Table/Board", "childcount"), Get(ObjectType.VOInstance, "Table/Board", "childcount,contain[card]") });

            // Index 0 in childinorder is the first child, card1.
            Run(Block("RemoveElement", Board("childinorder"), Server(parameter: "0")));
            Host.Frame();
            Assert.Equal(new[] { "card2", "slot" }, Enumerable.Range(0, content.transform.childCount).Select(i => content.transform.GetChild(i).name));

            Run(Block("Activate", Board("destroychildren")));
            Host.Frame();
            Assert.Equal(0, content.transform.childCount);
            // Find returning null shows card2 was destroyed and not just moved out of Content.
            Assert.Null(GameObject.Find("card2"));

            // Checked at once, with no frame advanced, so unparent takes effect within the Run
            // call.
            Run(Block("Activate", Board("unparent")));
            Assert.Null(GameObject.Find("Board").transform.parent);

            Host.BuildScene(() => { var shelf = new GameObject("Shelf"); Child(shelf, "Slot"); Add<VOInstance>(shelf); });
            // parent[Slot] places card9 under Shelf/Slot; the removal then asks for index 5 while
            // the Shelf holds one child.
            Run(Block("AddElement", Server("VOInstance", "Shelf", "prefabpath[Templates],prefabname[Card],parent[Slot]"), Server(parameter: "card9")),
                Block("RemoveElement", Server("VOInstance", "Shelf", "childinorder"), Server(parameter: "5")));
            Assert.NotNull(GameObject.Find("Shelf/Slot/card9"));
            // The test expects the out-of-range removal to leave the single child in place.
            Assert.Equal("1", Get(ObjectType.VOInstance, "Shelf", "childcount"));
        }

        /// <summary>
        /// Each row splits into appID, usrID, chaID, invID, infID, infVal; for example
        /// "a;u;m;stgmod;id;card1" gives infID "id" and infVal "card1". Extra rows go into the
        /// components table.
        /// </summary>
        static string Module(string id, string parent, params string[] extra) => Set(id, Table("hierarchy", "a;u;m;stgmod;id;" + id, "a;u;m;stgmod;template;CardTemplate",
            "a;u;m;stgmod;parent;" + parent), Table("components", extra));

        /// <summary>
        /// The &lt;starthierarchy&gt; list records where the file came from in variable[from], and
        /// &lt;destroyhierarchy&gt; sets variable[destroyed] to "yes".
        /// </summary>
        static string StartHierarchyFile(string from) => Nodes(List("<starthierarchy>", Block("SetParameter", Server("VOActionNode", "/", "variable[from]"), Server(parameter: from))),
            List("<destroyhierarchy>", Block("SetParameter", Server("VOActionNode", "/", "variable[destroyed]"), Server(parameter: "yes"))));

        VOHierarchy HierarchyScene(params string[] modules)
        {
            VOHierarchy hierarchy = null;
            Host.BuildScene(() =>
            {
                Add<VOApplication>(new GameObject("App", typeof(EventSystem)));
                Add<VOInstance>(new GameObject("Board"));
                Add<VOMath>(new GameObject("Counter"));
                // CardTemplate supplies the prefab path and a style row with color red, which
                // built modules are expected to carry.
                Add<VODataBase>(new GameObject("Templates"), "{\"set\":[" + Set("CardTemplate", Table("prefab", "a;u;c;prefab;path;Templates/Card"), Table("style", "a;u;c;look;color;red")) + "]}");
                Add<VODataBase>(new GameObject("Modules"), "{\"set\":[" + string.Join(",", modules) + "]}");
                var go = new GameObject("Hierarchy");
                var www = Add<VOWWWText>(go);
                // iterationAction adds 1 to Counter's built variable, so the final count shows how
                // many modules were built.
                hierarchy = Add<VOHierarchy>(go, "{\"wwwText\":" + Ref(www) + ",\"defaultTemplates\":" + Server("VODataBase", "Templates")
                    + ",\"iterationAction\":" + Block("Activate", Server("VOMath", "Counter", "addto[built]"), Server(parameter: "1")) + "}");
                Host.RegisterPrefab("Templates/Card", Template("Card"));
            });
            // Runs after BuildScene so the hierarchy reads its module data from the Modules
            // database already in the scene.
            Run(Block("SetParameter", Server("VOHierarchy", "Hierarchy", "hierarchydata"), Server("VODataBase", "Modules")));
            return hierarchy;
        }

        [Fact]
        public void H2_BuildHierarchyBuildsEachModuleWithItsDataAndComponents()
        {
            using var web = new WebServer();
            // Served over HTTP so card2's component comes through compurl, while card1's comes
            // from the persistent data folder.
            web.Files["/comps/remote.van"] = Encoding.UTF8.GetBytes(StartHierarchyFile("web"));
            Directory.CreateDirectory(persistentPath);
            File.WriteAllText(Path.Combine(persistentPath, "local.van"), StartHierarchyFile("file"));
            HierarchyScene(Module("card1", "Board", "a;u;m;comp;compname;local.van"),
                Module("card2", "Board", "a;u;m;comp;compname;remote.van", "a;u;m;comp;compurl;" + web.Url + "/comps"));

            Run(Block("Activate", Server("VOHierarchy", "Hierarchy", "buildhierarchy")));
            // The build spans frames, so the test waits until a buildhierarchy/success event has
            // been recorded.
            Assert.True(Host.FramesUntil(() => Sent("buildhierarchy", "success")));

            Assert.Equal(new[] { "file", "web" }, new[] { Get(ObjectType.VOActionNode, "Board/card1", "variable[from]"), Get(ObjectType.VOActionNode, "Board/card2", "variable[from]") });
            Assert.Equal("card2", Get(ObjectType.VODataBase, "Board/card2", "set[0],table[hierarchy],infval[;;;;id]"));
            // The style table came from CardTemplate, not from the module set, so its presence
            // shows the template was merged in.
            Assert.Equal("red", Get(ObjectType.VODataBase, "Board/card2", "set[0],table[style],infval[;;;;color]"));
            // Two modules give two iterations, so built reaches 2.
            Assert.Equal("2", Get(ObjectType.VOMath, "Counter", "variable[built]"));

            Run(Block("Activate", Server("VOHierarchy", "Hierarchy", "destroyhierarchy"), Server("VODataBase", "Modules")));
            // The destroy step ran card1's <destroyhierarchy> list.
            Assert.Equal("yes", Get(ObjectType.VOActionNode, "Board/card1", "variable[destroyed]"));
        }

        [Fact]
        public void H2_DestroyHierarchyOfAnObjectDestroysEveryModuleUnderIt()
        {
            Directory.CreateDirectory(persistentPath);
            // The list destroys the object its own node sits on.
            File.WriteAllText(Path.Combine(persistentPath, "kill.van"), Nodes(List("<destroyhierarchy>", Block("Activate", Server("VOActionNode", "/", "destroy"), Server("GameObject", "/")))));
            HierarchyScene(Module("card1", "Board", "a;u;m;comp;compname;kill.van"), Module("card2", "Board", "a;u;m;comp;compname;kill.van"),
                Module("card3", "Board", "a;u;m;comp;compname;kill.van"));
            Run(Block("Activate", Server("VOHierarchy", "Hierarchy", "buildhierarchy")));
            Assert.True(Host.FramesUntil(() => Sent("buildhierarchy", "success")));
            Assert.Equal(3, GameObject.Find("Board").transform.childCount);
            // Label is a child of Board that no module built.
            Child(GameObject.Find("Board"), "Label");

            Run(Block("Activate", Server("VOHierarchy", "Hierarchy", "destroyhierarchy"), Server("GameObject", "Board")));

            // Board goes from four children to one: the three modules are destroyed and Label
            // remains.
            Assert.Equal(1, GameObject.Find("Board").transform.childCount);
        }

        [Fact]
        public void H2_CloneHierarchyBuildsRenamedCopies()
        {
            var hierarchy = HierarchyScene(Module("card1", "Board"));
            Run(Block("Activate", Server("VOHierarchy", "Hierarchy", "buildhierarchy")));
            Assert.True(Host.FramesUntil(() => Sent("buildhierarchy", "success")));
            // Clearing events makes the next wait depend on the clone's own success event and not
            // the earlier build's.
            events.Clear();

            Run(Block("Activate", Server("VOHierarchy", "Hierarchy", "clonehierarchy")));
            Assert.True(Host.FramesUntil(() => Sent("buildhierarchy", "success")));

            var names = Enumerable.Range(0, GameObject.Find("Board").transform.childCount).Select(i => GameObject.Find("Board").transform.GetChild(i).name).ToList();
            Assert.Equal(2, names.Count);
            Assert.Equal("card1", names[0]);
            Assert.Matches("^clone_[0-9]{4}$", names[1]);
            // The clone's generated name is also written as the base name of the first set in
            // hierarchyDB.
            Assert.Equal(names[1], hierarchy.hierarchyDB.Set[0].BaseName);
        }

        [Fact]
        public void H2_ReorderPutsParentsBeforeChildren()
        {
            // Modules lists child before the parent it names.
            var hierarchy = HierarchyScene(Module("child", "parent"), Module("parent", "Board"));

            Run(Block("Activate", Server("VOHierarchy", "Hierarchy", "reorderhierarchy"), Server("VODataBase", "Modules")));

            // After reordering, parent comes before child in the set order.
            Assert.Equal("parent;child", Get(ObjectType.VODataBase, "Modules", "tostring,set,basename"));
        }

        [Fact]
        public void H2_StartHierarchyRunsTheSourceObjectsList()
        {
            // No modules are needed; the scene only has to provide the Hierarchy object.
            HierarchyScene();
            Host.BuildScene(() => Add<VOActionNode>(new GameObject("Module"), StartHierarchyFile("direct")));

            // The GameObject source points starthierarchy at Module, whose own <starthierarchy>
            // list then sets variable[from] to "direct".
            Run(Block("Activate", Server("VOHierarchy", "Hierarchy", "starthierarchy"), Server("GameObject", "Module")));

            Assert.Equal("direct", Get(ObjectType.VOActionNode, "Module", "variable[from]"));
        }
    }
}
