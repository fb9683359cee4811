/*
 * Runs scene-level tests of the action language. Each test builds a scene inside Host.BuildScene
 * and runs action blocks through Run. It then checks text fields, object state, node variables or
 * the log. The helpers here assemble the JSON for writing and reading a node variable, and create
 * an action node that carries given lists. Scene objects are captured in locals inside the
 * BuildScene callback so that the assertions can inspect them after the actions run. Some tests
 * advance engine time with Host.Frames or Host.Frame before asserting, because waits and
 * destruction only show up after later frames.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Voyager.Tests
{
    // The action language: lists, rules, conditions, servers, variables, files, object functions, passwords, debug.
    public class CoreTests : SceneTest
    {
        /// <summary>
        /// Builds a SetParameter block that targets variable[name] on the VOActionNode at path
        /// node, with a bare parameter carrying value as its source. Running it stores value under
        /// that name, as the reads through Var confirm.
        /// </summary>
        static string SetVar(string node, string name, string value) =>
            Block("SetParameter", Server("VOActionNode", node, "variable[" + name + "]"), Server(parameter: value));

        /// <summary>
        /// Reads a node variable back as a string. The tests expect "keynotfound" for a variable
        /// that was never set, or was removed, or whose writing list never ran.
        /// </summary>
        static string Var(string node, string name) => Get(ObjectType.VOActionNode, node, "variable[" + name + "]");

        /// <summary>
        /// Creates a GameObject named name inside the scene callback and attaches a VOActionNode
        /// holding the given list JSON strings. The node is returned through the closure so that
        /// callers can assert on ComponentState or Node.
        /// </summary>
        static VOActionNode NodeObject(string name, params string[] lists)
        {
            VOActionNode node = null;
            Host.BuildScene(() => node = Add<VOActionNode>(new GameObject(name), Nodes(lists)));
            return node;
        }

        [Fact]
        public void C2_ActivateRunsTheListGivenByIndexOrName()
        {
            // The lists are named <first> and <second>, so node[1] reaches the second list by
            // index and node[first] reaches the first by name. The lookup name leaves out the
            // angle brackets that appear in the base name.
            NodeObject("Lists", List("<first>", SetVar("Lists", "ran", "first")), List("<second>", SetVar("Lists", "ran", "second")));

            Run(Block("Activate", Server("VOActionNode", "Lists", "node[1]")));
            Assert.Equal("second", Var("Lists", "ran"));

            Run(Block("Activate", Server("VOActionNode", "Lists", "node[first]")));
            Assert.Equal("first", Var("Lists", "ran"));
        }

        [Fact]
        public void C2_MultiframeListWaitsForSecondsOfEngineTime()
        {
            // This multiframe list sets step to 1, waits 0.5 seconds of engine time, and then sets
            // step to 3.
            NodeObject("Lists", "{\"baseName\":\"timed\",\"nodeType\":\"multiframe\",\"action\":[" + SetVar("Lists", "step", "1") + ","
                + Block("WaitForSeconds", Server(), Server(parameter: "0.5")) + "," + SetVar("Lists", "step", "3") + "]}");

            Run(Block("Activate", Server("VOActionNode", "Lists", "node[0]")));
            // Four frames of 0.1 s add up to 0.4 s, which is still short of the 0.5 s wait, so
            // only the first step has run.
            Host.Frames(4, 0.1f);
            Assert.Equal("1", Var("Lists", "step"));

            // Three more frames raise the total to 0.7 s, past the wait, so the list finishes and
            // step becomes 3.
            Host.Frames(3, 0.1f);
            Assert.Equal("3", Var("Lists", "step"));
        }

        /// <summary>
        /// Builds one rule. With receiveEvents true it reacts to the event action "ping" with any
        /// parameter, through {ignore}. It tests a single condition with the given relation and
        /// writes "success" or "fail" into variable result on node Out. The bool is lowercased
        /// because C# renders it as True/False, which JSON does not accept.
        /// </summary>
        static string Rule(bool receiveEvents, string relation, string left, string right) =>
            "{\"receiveEvents\":" + receiveEvents.ToString().ToLower() + ",\"eventAction\":\"ping\",\"eventParameter\":\"{ignore}\","
            + "\"condition\":[{\"leftValue\":" + left + ",\"relation\":\"" + relation + "\",\"rightValue\":" + right + "}],"
            + "\"successAction\":[" + SetVar("Out", "result", "success") + "],\"failAction\":[" + SetVar("Out", "result", "fail") + "]}";

        /// <summary>
        /// Every rule test relies on three objects: an event sender named Events, an action node
        /// named Out that receives the result variable, and a rule node named Rules holding the one
        /// given rule.
        /// </summary>
        void RuleScene(string rule)
        {
            Host.BuildScene(() =>
            {
                Add<VOEventSender>(new GameObject("Events"));
                Add<VOActionNode>(new GameObject("Out"), Nodes());
                Add<VORuleNode>(new GameObject("Rules"), "{\"rule\":[" + rule + "]}");
            });
        }

        [Fact]
        public void C3_RuleReceivesItsEventAndRoutesOnItsCondition()
        {
            // The condition compares Out's variable armed with the literal "yes".
            RuleScene(Rule(true, "Equal", Server("VOActionNode", "Out", "variable[armed]"), Server(parameter: "yes")));

            Run(Block("Activate", Server("VOEventSender", "Events", "pong"), Server(parameter: "x")));
            // The event pong does not match the rule's ping, so no list runs and result stays
            // unset.
            Assert.Equal("keynotfound", Var("Out", "result"));

            Run(Block("Activate", Server("VOEventSender", "Events", "ping"), Server(parameter: "x")));
            // The event ping matches, but armed is still unset, so Equal fails and the fail list
            // writes "fail".
            Assert.Equal("fail", Var("Out", "result"));

            // Setting armed to yes in the same run, before the event, makes the condition succeed.
            Run(SetVar("Out", "armed", "yes"), Block("Activate", Server("VOEventSender", "Events", "ping"), Server(parameter: "x")));
            Assert.Equal("success", Var("Out", "result"));
        }

        /// <summary>
        /// Traced cases: Equal treats 5 and 5.0 as equal, so numeric text is compared as numbers,
        /// while abc and ABD differ. Greater fails when the left side is not a number.
        /// IsContainedIn is Contains with its sides swapped.
        /// </summary>
        [Theory]
        [InlineData("Equal", "5", "5.0", "success")]
        [InlineData("Equal", "abc", "ABD", "fail")]
        [InlineData("Different", "a", "b", "success")]
        [InlineData("Different", "2", "2", "fail")]
        [InlineData("Greater", "10", "9", "success")]
        [InlineData("Greater", "x", "1", "fail")]
        [InlineData("Less", "1", "2", "success")]
        [InlineData("Contains", "Voyager", "yag", "success")]
        [InlineData("IsContainedIn", "yag", "Voyager", "success")]
        [InlineData("IsContainedIn", "Voyager", "yag", "fail")]
        public void C4_ActivateRuleEvaluatesItsCondition(string relation, string left, string right, string expected)
        {
            // receiveEvents is false here, and the rule is fired directly by index through rule[0]
            // rather than by an event.
            RuleScene(Rule(false, relation, Server(parameter: left), Server(parameter: right)));

            Run(Block("Activate", Server("VORuleNode", "Rules", "rule[0]")));

            Assert.Equal(expected, Var("Out", "result"));
        }

        [Theory]
        [InlineData("3", "True")]
        [InlineData("2", "False")]
        public void C4_ValidateLockTestsTheNodesVariables(string b, string expected)
        {
            // The rule only has to exist; validatelock tests the rule node's own variables, not
            // this condition.
            RuleScene(Rule(false, "Equal", Server(), Server()));

            // Sets a=1 and b on the rule node, then checks a=1;b>2. With b=3 both clauses hold and
            // the result is True. With b=2 the second clause fails and the result is False.
            Run(Block("SetParameter", Server("VORuleNode", "Rules", "variable[a]"), Server(parameter: "1")),
                Block("SetParameter", Server("VORuleNode", "Rules", "variable[b]"), Server(parameter: b)),
                Block("Activate", Server("VORuleNode", "Rules", "validatelock"), Server(parameter: "a=1;b>2")));

            // validatelock writes its outcome to the rule node's variable validatelockresult as
            // "True" or "False".
            Assert.Equal(expected, Get(ObjectType.VORuleNode, "Rules", "variable[validatelockresult]"));
        }

        [Fact]
        public void C5_ServersAreFoundByAbsoluteRelativeSiblingAndTaggedPaths()
        {
            Text kid = null, sibling = null, absolute = null, tagged = null;
            Host.BuildScene(() =>
            {
                var scene = new GameObject("Scene");
                var holder = Child(scene, "Holder");
                kid = TextObject("Kid", holder);
                sibling = TextObject("Sib", scene);
                absolute = TextObject("Abs", scene);
                tagged = TextObject("Tagged", scene);
                // Each write addresses a text through a different path form, resolved from the
                // node on Scene/Holder. /Kid reaches the holder's own child and //Sib a sibling of
                // the holder under Scene. Scene/Abs is a full path from the root. {where} expands
                // the variable set just before it to Scene/Tagged.
                Add<VOActionNode>(holder, Nodes(List("paths",
                    Block("SetParameter", Server("VOText", "/Kid", "source,parameter"), Server(parameter: "kid")),
                    Block("SetParameter", Server("VOText", "//Sib", "source,parameter"), Server(parameter: "sibling")),
                    Block("SetParameter", Server("VOText", "Scene/Abs", "source,parameter"), Server(parameter: "absolute")),
                    SetVar("Scene/Holder", "where", "Scene/Tagged"),
                    Block("SetParameter", Server("VOText", "{where}", "source,parameter"), Server(parameter: "tagged")))));
            });

            Run(Block("Activate", Server("VOActionNode", "Scene/Holder", "node[0]")));

            Assert.Equal(new[] { "kid", "sibling", "absolute", "tagged" }, new[] { kid.text, sibling.text, absolute.text, tagged.text });

            // Rewrites the target path of the stored third action (action[2], the Scene/Abs write)
            // to Scene/Sib and reruns the list. Sib then receives "absolute", so the edit persists
            // in the stored list.
            Run(Block("SetParameter", Server("VOActionNode", "Scene/Holder", "node[0],action[2],target,path"), Server(parameter: "Scene/Sib")),
                Block("Activate", Server("VOActionNode", "Scene/Holder", "node[0]")));
            Assert.Equal("absolute", sibling.text);
        }

        [Fact]
        public void C5_GameObjectServersSwitchTheirObject()
        {
            GameObject lamp = null, a = null, b = null;
            Host.BuildScene(() => { lamp = new GameObject("Lamp"); a = new GameObject("A"); b = new GameObject("B"); });
            // This server reaches the lamp through serverReference instead of a path.
            string lampServer = "{\"type\":\"GameObject\",\"serverReference\":" + Ref(lamp) + "}";

            // Deactivate and Activate on a GameObject server switch its activeSelf directly.
            Run(Block("Deactivate", lampServer));
            Assert.False(lamp.activeSelf);
            Run(Block("Activate", lampServer));
            Assert.True(lamp.activeSelf);

            // Toggle flips both the target A and the source B; both start active, so both end
            // inactive.
            Run(Block("Toggle", Server("GameObject", "A"), Server("GameObject", "B")));
            Assert.False(a.activeSelf);
            Assert.False(b.activeSelf);
        }

        [Fact]
        public void C5_RelayActionHandsTheStoredBlockToTheTarget()
        {
            Text title = null;
            Host.BuildScene(() =>
            {
                title = TextObject("Title");
                Add<VOActionNode>(new GameObject("Store"), Nodes(List("stored", SetVar("Store", "unused", "x"),
                    Block("SetParameter", Server("VOText", "Title", "source,parameter"), Server(parameter: "relayed")))));
            });

            // The source picks the stored block at action[1], skipping the unrelated SetVar at
            // index 0. RelayAction hands that block to the Title text, which then shows "relayed".
            Run(Block("RelayAction", Server("VOText", "Title"), Server("VOActionNode", "Store", "node[0],action[1]")));

            Assert.Equal("relayed", title.text);
        }

        [Fact]
        public void C5_DebugActionWritesTheBlockToTheLog()
        {
            // Nowhere does not exist in the scene; the test only checks that the block is written
            // to the log together with its path.
            Run(Block("DebugAction", Server("VOText", "Nowhere", "color"), Server(parameter: "red")));

            Assert.Contains(Host.Log, line => line.Contains("Action Block") && line.Contains("Nowhere"));
        }

        [Fact]
        public void C6_VariablesAreSetShapedReadAndRemoved()
        {
            NodeObject("Vars");

            // prefix and sufix wrap the stored value, so x becomes <x>. leftchars[3] keeps the
            // first three characters, so abcdef becomes abc. AddElement on variablelist reads
            // a;1;b;2 as name/value pairs, giving a=1 and b=2.
            Run(SetVar("Vars", "score", "12"),
                Block("SetParameter", Server("VOActionNode", "Vars", "variable[tag],prefix[<],sufix[>]"), Server(parameter: "x")),
                Block("SetParameter", Server("VOActionNode", "Vars", "variable[short],leftchars[3]"), Server(parameter: "abcdef")),
                Block("AddElement", Server("VOActionNode", "Vars", "variablelist"), Server(parameter: "a;1;b;2")));
            Assert.Equal(new[] { "12", "<x>", "abc", "1", "2" },
                new[] { Var("Vars", "score"), Var("Vars", "tag"), Var("Vars", "short"), Var("Vars", "a"), Var("Vars", "b") });

            // After removal the variable reads as "keynotfound" again.
            Run(Block("RemoveElement", Server("VOActionNode", "Vars", "variable[score]")));
            Assert.Equal("keynotfound", Var("Vars", "score"));
        }

        [Fact]
        public void C6_TagsInParametersResolveFromTheNodesVariables()
        {
            Text greeting = null, self = null, empty = null;
            Host.BuildScene(() =>
            {
                greeting = TextObject("Greeting");
                self = TextObject("Self");
                empty = TextObject("Empty");
                Add<VOActionNode>(new GameObject("Speaker"), Nodes(List("<start>",
                    SetVar("Speaker", "name", "Ann"),
                    SetVar("Speaker", "nothing", ""),
                    Block("SetParameter", Server("VOText", "Greeting", "source,parameter"), Server(parameter: "Hello {name}")),
                    Block("SetParameter", Server("VOText", "Self", "source,parameter"), Server(parameter: "I am {self}")),
                    Block("SetParameter", Server("VOText", "Empty", "source,parameter"), Server(parameter: "{nothing} nothing")))));
            });

            // No Activate is issued; after two frames the list named <start> has already run.
            Host.Frames(2);

            // {name} expands to Ann and {self} to the node's GameObject name. A variable that
            // holds the empty string expands to the word "null".
            Assert.Equal(new[] { "Hello Ann", "I am Speaker", "null nothing" }, new[] { greeting.text, self.text, empty.text });
        }

        [Fact]
        public void C6_NewLinesInAParameterSurvive()
        {
            Text text = null;
            Host.BuildScene(() => text = TextObject("Lines"));

            // The C# literal holds a backslash followed by n; the text receives a real newline, so
            // the escape is turned into a line break.
            Run(Block("SetParameter", Server("VOText", "Lines", "source,parameter"), Server(parameter: "one\\ntwo")));

            Assert.Equal("one\ntwo", text.text);
        }

        [Fact]
        public void C7_ComponentStateGoesToAFileAndBack()
        {
            var node = NodeObject("Node", List("keep"));
            Run(Block("Activate", Server("VOActionNode", "Node", "writefile"), Server(parameter: "node.json")));
            // writefile stores the component state under persistentPath and reports success for
            // the writefile action.
            Assert.True(File.Exists(Path.Combine(persistentPath, "node.json")));
            Assert.True(Sent("writefile", "success"));
            Assert.Equal("True", Get(ObjectType.VOActionNode, "Node", "fileexists[node.json]"));

            // Disabling the node and then reading the file restores Enabled, which was the state
            // when the file was written.
            Run(Block("SetParameter", Server("VOActionNode", "Node", "componentstate"), Server(parameter: "Disabled")));
            Assert.Equal(ObjectState.Disabled, node.ComponentState);

            Run(Block("Activate", Server("VOActionNode", "Node", "readfile"), Server(parameter: "node.json")));
            Assert.Equal(ObjectState.Enabled, node.ComponentState);
            Assert.True(Sent("readfile", "success"));

            // After deletefile, fileexists reports False and the same read reports fail.
            Run(Block("Activate", Server("VOActionNode", "Node", "deletefile"), Server(parameter: "node.json")));
            Assert.Equal("False", Get(ObjectType.VOActionNode, "Node", "fileexists[node.json]"));
            Run(Block("Activate", Server("VOActionNode", "Node", "readfile"), Server(parameter: "node.json")));
            Assert.True(Sent("readfile", "fail"));
        }

        [Fact]
        public void C7_ToJsonAndFromJsonRoundTrip()
        {
            NodeObject("A", List("alpha"));
            var b = NodeObject("B", List("beta"), List("gamma"));
            Run(Block("SetParameter", Server("VOActionNode", "A", "componentstate"), Server(parameter: "Disabled")));

            // A's JSON from tojson is fed to fromjson on B. B then takes A's Disabled state and
            // A's single list alpha, which replaces both of B's own lists.
            Run(Block("SetParameter", Server("VOActionNode", "B", "fromjson"), Server("VOActionNode", "A", "tojson")));

            Assert.Equal(ObjectState.Disabled, b.ComponentState);
            Assert.Equal("alpha", Assert.Single(b.Node).BaseName);
        }

        [Fact]
        public void C8_ParentsAndNamesAreSet()
        {
            GameObject mover = null, first = null, kid = null, second = null;
            Host.BuildScene(() =>
            {
                Add<VOApplication>(new GameObject("App", typeof(EventSystem)));
                mover = Add<VOActionNode>(new GameObject("Mover"), Nodes()).gameObject;
                first = new GameObject("First");
                second = new GameObject("Second");
                kid = new GameObject("Kid");
            });

            // setparent[false] moves the target node under the source GameObject. Its path becomes
            // First/Mover, so the next block must use that path.
            Run(Block("Activate", Server("VOActionNode", "Mover", "setparent[false]"), Server("GameObject", "First")));
            Assert.Same(first.transform, mover.transform.parent);
            // Here the new parent is given as a plain name parameter instead of a GameObject
            // server.
            Run(Block("Activate", Server("VOActionNode", "First/Mover", "setparent[true]"), Server(parameter: "Second")));
            Assert.Same(second.transform, mover.transform.parent);

            // settargetparent moves the target, Kid, under the source, First.
            Run(Block("Activate", Server("GameObject", "Kid", "settargetparent"), Server("GameObject", "First")));
            Assert.Same(first.transform, kid.transform.parent);
            // setsourceparent works the other way round, moving the source First/Kid under the
            // target Second.
            Run(Block("Activate", Server("GameObject", "Second", "setsourceparent"), Server("GameObject", "First/Kid")));
            Assert.Same(second.transform, kid.transform.parent);

            Run(Block("SetParameter", Server("VOActionNode", "Second/Mover", "name"), Server(parameter: "Moved")));
            Assert.Equal("Moved", mover.name);
            // settargetname renames the target object to the parameter text.
            Run(Block("Activate", Server("GameObject", "Second/Kid", "settargetname"), Server(parameter: "Renamed")));
            Assert.Equal("Renamed", kid.name);
        }

        [Fact]
        public void C8_DestroyRemovesTheSourceObjectAtTheEndOfTheFrame()
        {
            GameObject victim = null;
            Host.BuildScene(() => { Add<VOActionNode>(new GameObject("Killer"), Nodes()); victim = new GameObject("Victim"); });

            // Destroy does not take effect at once: the Unity object still tests true right after
            // the action, and only after one more frame does it test false.
            Run(Block("Activate", Server("VOActionNode", "Killer", "destroy"), Server("GameObject", "Victim")));
            Assert.True(victim);

            Host.Frame();
            Assert.False(victim);
        }

        [Fact]
        public void C8_BroadcastReachesTheChildrensLists()
        {
            Host.BuildScene(() =>
            {
                var parent = Add<VOActionNode>(new GameObject("Parent"), Nodes()).gameObject;
                Add<VOActionNode>(Child(parent, "Child"), Nodes(List("<x>", SetVar("Parent/Child", "heard", "yes"))));
            });

            // The broadcast carries ActivateBaseName[<x>] down the hierarchy and runs the child's
            // list named <x>, which writes heard on the child.
            Run(Block("Activate", Server("VOActionNode", "Parent", "broadcast"), Server(parameter: "ActivateBaseName[<x>]")));

            Assert.Equal("yes", Var("Parent/Child", "heard"));
        }

        [Fact]
        public void C8_SiblingTagLayerAndChildrenAreSetAndRead()
        {
            GameObject parent = null, b = null;
            Host.BuildScene(() =>
            {
                parent = Add<VOActionNode>(new GameObject("Parent"), Nodes()).gameObject;
                Child(parent, "A");
                b = Add<VOActionNode>(Child(parent, "B"), Nodes()).gameObject;
                Child(b, "Deep");
            });

            // Moves B to the first sibling slot, tags it Player and sets its layer by name to UI.
            // The last block names a layer that does not exist, and the asserts show that B keeps
            // UI, Unity's built-in layer 5.
            Run(Block("SetParameter", Server("VOActionNode", "Parent/B", "siblingposition"), Server(parameter: "first")),
                Block("SetParameter", Server("VOActionNode", "Parent/B", "tag"), Server(parameter: "Player")),
                Block("SetParameter", Server("VOActionNode", "Parent/B", "layer"), Server(parameter: "UI")),
                Block("SetParameter", Server("VOActionNode", "Parent/B", "layer"), Server(parameter: "NoSuchLayer")));

            Assert.Equal(0, b.transform.GetSiblingIndex());
            Assert.Equal("Player", b.tag);
            Assert.Equal(5, b.layer);
            // B now sits first, so child[0] names it; the last child of Parent is A, and of B it
            // is Deep.
            Assert.Equal("B", Get(ObjectType.VOActionNode, "Parent", "child[0]"));
            Assert.Equal("A", GetObject(ObjectType.VOActionNode, "Parent", "lastchild").name);
            Assert.Equal("Deep", GetObject(ObjectType.VOActionNode, "Parent/B", "lastchild").name);
        }

        [Fact]
        public void C8_DisabledNodeRunsNoList()
        {
            NodeObject("Lists", List("one", SetVar("Lists", "ran", "yes")));

            // The list is activated only after the node has been disabled, so it never runs and
            // ran stays unset.
            Run(Block("SetParameter", Server("VOActionNode", "Lists", "componentstate"), Server(parameter: "Disabled")),
                Block("Activate", Server("VOActionNode", "Lists", "node[0]")));

            Assert.Equal("keynotfound", Var("Lists", "ran"));
        }

        [Theory]
        [InlineData("secret", "accepted")]
        [InlineData("wrong", "")]
        [InlineData("", "")]
        public void C9_PasswordGuardsTheComponent(string password, string expected)
        {
            Text text = null;
            Host.BuildScene(() => text = TextObject("Safe", voText: "{\"password\":\"secret\"}"));

            // The fourth Server argument carries the password. Only "secret" lets the write reach
            // the text; a wrong or empty password leaves the text empty.
            Run(Block("SetParameter", Server("VOText", "Safe", "source,parameter", password), Server(parameter: "accepted")));

            Assert.Equal(expected, text.text);
        }

        [Theory]
        [InlineData(true, "one\ntwo\n")]
        [InlineData(false, "two")]
        public void C10_DebugMessagesReachTheLogAndTheDebugText(bool additive, string shown)
        {
            Text debugText = null;
            Host.BuildScene(() =>
            {
                debugText = new GameObject("Debug", typeof(RectTransform)).AddComponent<Text>();
                Add<VOApplication>(new GameObject("App", typeof(EventSystem)),
                    "{\"debugText\":" + Ref(debugText) + ",\"additiveDebugLog\":" + additive.ToString().ToLower() + "}");
            });

            // DebugMessage is called statically. With additiveDebugLog true each message is
            // appended with a trailing newline; with false only the latest one is shown. Both
            // messages reach the log in either case.
            VOApplication.DebugMessage("one");
            VOApplication.DebugMessage("two");

            Assert.Equal(shown, debugText.text);
            Assert.Equal(new[] { "one", "two" }, Host.Log.TakeLast(2));
        }
    }
}
