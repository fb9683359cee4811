/*
 * Tests the runtime components by building small scenes and driving them with action blocks. The
 * components covered are application settings, scene loading, quitting and the FIFO queue, event
 * rules, math, and transforms with animated moves, grids and rule gates. Camera, light, animator
 * and the input mapper are covered too. Blocks sent through Run act at once unless animated;
 * animated ones are advanced with Host.Frames in fixed time steps, and the tests check their
 * midway and final states. AppScene, Mover and InputScene each build a shared scene and return the
 * piece the test inspects.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Voyager.Tests
{
    // Runtime components: application, events, math, transforms, camera, light, animator, input, the loop.
    public class RuntimeTests : SceneTest
    {
        /// <summary>
        /// Addresses the VOApplication on the object named App; ReadApp reads one of its parameters
        /// back as a string.
        /// </summary>
        static string App(string parameter) => Server("VOApplication", "App", parameter);
        static string ReadApp(string parameter) => Get(ObjectType.VOApplication, "App", parameter);

        /// <summary>
        /// Puts VOApplication on an object with an EventSystem and wires a Text for debug output,
        /// returning that Text so a test can read logged messages.
        /// </summary>
        static Text AppScene()
        {
            Text debugText = null;
            Host.BuildScene(() =>
            {
                debugText = new GameObject("Debug", typeof(RectTransform)).AddComponent<Text>();
                Add<VOApplication>(new GameObject("App", typeof(EventSystem)), "{\"debugText\":" + Ref(debugText) + "}");
            });
            return debugText;
        }

        [Fact]
        public void R1_ApplicationActionsReachTheEngine()
        {
            AppScene();

            // Sent in one batch; of the scene loads, only the numeric index "3" is expected in
            // LoadedScenes.
            Run(Block("Activate", App("timescale"), Server(parameter: "0.5")),
                Block("Activate", App("openurl"), Server(parameter: "https://example.org/")),
                Block("Activate", App("loadscenename"), Server(parameter: "Level2")),
                Block("Activate", App("loadsceneindex"), Server(parameter: "3")),
                Block("Activate", App("loadsceneindex"), Server(parameter: "three")),
                Block("Activate", App("unloadscene"), Server(parameter: "Level2")),
                Block("Activate", App("neversleep")),
                Block("Activate", App("takescreenshot"), Server(parameter: "shot.png")));

            Assert.Equal(0.5f, Time.timeScale);
            // A second VOApplication with mainTimeScale 2 leaves the 0.5 set by the action in
            // place.
            Host.BuildScene(() => Add<VOApplication>(new GameObject("Second"), "{\"mainTimeScale\":2}"));
            Assert.Equal(0.5f, Time.timeScale);
            Assert.Equal(new[] { "https://example.org/" }, Host.OpenedUrls);
            Assert.Equal(new[] { "3" }, Host.LoadedScenes);
            Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
            Assert.True(File.Exists(Path.Combine(persistentPath, "shot.png")));

            // HasQuit turns true only after the quit action.
            Assert.False(Host.HasQuit);
            Run(Block("Activate", App("quit")));
            Assert.True(Host.HasQuit);
        }

        [Fact]
        public void R1_ApplicationParametersAreSetAndRead()
        {
            var debugText = AppScene();
            Host.BuildScene(() => Add<VOActionNode>(new GameObject("Files"), Nodes()));

            // The userid set first is substituted for {userid} in the prefix, so the variable
            // reads "u42_save".
            Run(Block("SetParameter", App("userid"), Server(parameter: "u42")),
                Block("SetParameter", Server("VOActionNode", "Files", "variable[save],prefix[{userid}]"), Server(parameter: "_save")),
                Block("SetParameter", App("windowresolution"), Server(parameter: "800;600")),
                Block("SetParameter", App("screenorientation"), Server(parameter: "portrait")),
                Block("SetParameter", App("fontsize"), Server(parameter: "xl")),
                Block("SetParameter", App("messagelog"), Server(parameter: "hello")),
                Block("SetParameter", App("currentinputmapper"), Server(parameter: "5")));

            Assert.Equal("u42_save", Get(ObjectType.VOActionNode, "Files", "variable[save]"));
            Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
            Assert.Equal("hello", debugText.text);
            Assert.Equal(5, VOApplication.CurrentInputMapper);
            // The resolution "800;600" reads back as width, height and "800 x 600"; platform reads
            // "desktop", and both the persistent data path and the application path equal
            // persistentPath.
            Assert.Equal(new[] { "u42", "800", "600", "800 x 600", "xl", "desktop", persistentPath, persistentPath },
                new[] { ReadApp("userid"), ReadApp("width"), ReadApp("height"), ReadApp("resolution"), ReadApp("fontsize"),
                    ReadApp("platform"), ReadApp("persistentdatapath"), ReadApp("applicationpath") });
            Assert.Equal(Application.dataPath, ReadApp("datapath"));
        }

        [Fact]
        public void R1_FifoQueueCallsEachObjectInTurn()
        {
            AppScene();
            GameObject a = null, b = null;
            Host.BuildScene(() => { a = new GameObject("A"); b = new GameObject("B"); });
            // The queue reports each object by its instance ID as the fifoqueuenext parameter.
            string next(GameObject go) => go.GetInstanceID().ToString();
            int calls(GameObject go) => events.Count(e => e.eventAction == "fifoqueuenext" && e.eventParameter == next(go));

            // A is called as soon as it is added, and B waits behind it.
            Run(Block("AddElement", App("fifoqueue"), Server("GameObject", "A")),
                Block("AddElement", App("fifoqueue"), Server("GameObject", "B")));
            Assert.Equal((1, 0), (calls(a), calls(b)));

            // Removing B, which is not yet at the head, calls no one.
            Run(Block("RemoveElement", App("fifoqueue"), Server("GameObject", "B")));
            Assert.Equal((1, 0), (calls(a), calls(b)));

            // Removing A passes the turn to B, which is then called once.
            Run(Block("RemoveElement", App("fifoqueue"), Server("GameObject", "A")));
            Assert.Equal((1, 1), (calls(a), calls(b)));
        }

        [Fact]
        public void R2_EventSenderSendsItsEventToTheRulesThatFilterOnIt()
        {
            VOActionNode sender = null;
            Host.BuildScene(() =>
            {
                Add<VOEventSender>(new GameObject("Events"));
                Add<VOActionNode>(new GameObject("Out"), Nodes());
                // The rule listens to events and succeeds only for action "go" with parameter
                // "now"; it has no other condition.
                Add<VORuleNode>(new GameObject("Rules"), "{\"rule\":[{\"receiveEvents\":true,\"eventAction\":\"go\",\"eventParameter\":\"now\",\"condition\":[],"
                    + "\"successAction\":[" + Block("SetParameter", Server("VOActionNode", "Out", "variable[heard]"), Server(parameter: "yes")) + "],\"failAction\":[]}]}");
            });

            Run(Block("Activate", Server("VOEventSender", "Events", "go"), Server(parameter: "later")));
            // "keynotfound" is what reading a never-set variable returns.
            Assert.Equal("keynotfound", Get(ObjectType.VOActionNode, "Out", "variable[heard]"));

            // Run returns the VOActionNode that ran the block, and its object's instance ID is the
            // event's eventObs.
            sender = Run(Block("Activate", Server("VOEventSender", "Events", "go"), Server(parameter: "now")));
            var sent = events.Last();
            Assert.Equal(("go", "now", sender.gameObject.GetInstanceID().ToString()), (sent.eventAction, sent.eventParameter, sent.eventObs));
            Assert.Equal("yes", Get(ObjectType.VOActionNode, "Out", "variable[heard]"));
        }

        [Fact]
        public void R3_MathAddsAndComputes()
        {
            Host.BuildScene(() => Add<VOMath>(new GameObject("Math")));
            string math(string p) => Get(ObjectType.VOMath, "Math", p);

            // Two adds of 5 give a total of 10.
            Run(Block("Activate", Server("VOMath", "Math", "addto[total]"), Server(parameter: "5")),
                Block("Activate", Server("VOMath", "Math", "addto[total]"), Server(parameter: "5")));

            // percent gives 1/4 = 0.25, interpolation maps 5 on 0..10 to 50 on 0..100, and the
            // magnitude of (3,4,0) is 5.
            Assert.Equal(new[] { "10", "0.25", "50", "5" }, new[] { math("variable[total]"), math("percent,numerator[1],denominator[4]"),
                math("interpolation[5],from[0;10],to[0;100]"), math("magnitude[3;4;0]") });
            // The session token is five decimal digits.
            Assert.Matches("^[0-9]{5}$", math("sessiontoken"));
        }

        /// <summary>
        /// Builds Parent at x 10 with a child Mover carrying a VOTransformController, plus a
        /// VORuleNode from rules when given; the parent's offset keeps world and local values
        /// apart.
        /// </summary>
        static VOTransformController Mover(string rules = null)
        {
            VOTransformController mover = null;
            Host.BuildScene(() =>
            {
                var parent = new GameObject("Parent");
                parent.transform.position = new Vector3(10, 0, 0);
                mover = Add<VOTransformController>(Child(parent, "Mover"));
                if (rules != null) Add<VORuleNode>(mover.gameObject, rules);
            });
            return mover;
        }

        static string Move(string parameter) => Server("VOTransformController", "Parent/Mover", parameter);
        static string ReadMove(string parameter) => Get(ObjectType.VOTransformController, "Parent/Mover", parameter);

        [Fact]
        public void R4_TransformIsPlacedRotatedScaledAndRead()
        {
            var mover = Mover();

            Run(Block("SetParameter", Move("position"), Server(parameter: "1;2;3")),
                Block("SetParameter", Move("rotation"), Server(parameter: "0;90;0")),
                Block("SetParameter", Move("scale"), Server(parameter: "2")));
            // World (1,2,3) under a parent at x 10 is local (-9,2,3), and scale "2" sets all three
            // axes.
            Assert.Equal(new Vector3(1, 2, 3), mover.transform.position);
            Assert.Equal(new Vector3(-9, 2, 3), mover.transform.localPosition);
            Assert.Equal(new[] { "1;2;3", "0;90;0", "Parent" }, new[] { ReadMove("position"), ReadMove("rotation"), ReadMove("parent") });
            Assert.Equal(new Vector3(2, 2, 2), mover.transform.localScale);

            // Local (1,0,0) is world (11,0,0). The translate then moves along world z although the
            // mover is turned 90 degrees, giving (11,0,5), and rotating y by -90 brings the
            // rotation back to 0;0;0.
            Run(Block("SetParameter", Move("position,local"), Server(parameter: "1;0;0")),
                Block("Activate", Move("translate"), Server(parameter: "0;0;5")),
                Block("Activate", Move("rotate[y]"), Server(parameter: "-90")));
            Assert.Equal(new Vector3(11, 0, 5), mover.transform.position);
            Assert.Equal("0;0;0", ReadMove("rotation"));

            // A non-number and a two-value vector are both rejected, leaving the position
            // unchanged, and three values are not accepted as a quaternion.
            Run(Block("SetParameter", Move("position"), Server(parameter: "1;x;3")), Block("SetParameter", Move("position"), Server(parameter: "1;2")));
            Assert.Equal(new Vector3(11, 0, 5), mover.transform.position);
            Assert.False(DataUtilities.StringToQuaternion("0;0;1", out _));
        }

        [Fact]
        public void R4_AnimatedMovesEaseThereOverTheFramesWhileTheLoopRuns()
        {
            var mover = Mover();

            // The move to x 20 takes 0.2 s. Three 0.05 s frames cover 0.15 s, so x should be past
            // its start at 10 but short of 20, with the loop still active.
            Run(Block("SetParameter", Move("position,animate,duration[0.2]"), Server(parameter: "20;0;0")));
            Host.Frames(3, 0.05f);
            float midway = mover.transform.position.x;
            Assert.InRange(midway, 10.5f, 19.9f);
            Assert.Equal("True", ReadMove("scriptactive"));

            // After the move ends the position is exact and scriptactive turns off.
            Host.Frames(120, 0.05f);
            Assert.Equal(new Vector3(20, 0, 0), mover.transform.position);
            Assert.Equal("False", ReadMove("scriptactive"));

            // An animated turn to -90 degrees on y reads back as 270, the angle Unity reports in
            // 0..360.
            Run(Block("SetParameter", Move("rotation,animate,duration[0.2]"), Server(parameter: "0;-90;0")));
            Host.Frames(120, 0.05f);
            Assert.Equal(("False", 270f), (ReadMove("scriptactive"), (float)System.Math.Round(mover.transform.eulerAngles.y, 2)));

            // Two overlapping animated scalings with preservechildren must still leave the child
            // under the mover.
            var child = Child(mover.gameObject, "Child");
            Run(Block("SetParameter", Move("scale,animate,preservechildren,duration[0.2]"), Server(parameter: "2")),
                Block("SetParameter", Move("scale,animate,preservechildren,duration[0.2]"), Server(parameter: "2")));
            Host.Frames(120, 0.05f);
            Assert.Same(mover.transform, child.transform.parent);
        }

        [Fact]
        public void R4_GridPlacesAndSizesFromTheCameraView()
        {
            var mover = Mover();
            // A default camera at the origin, looking along z with a field of view of 60.
            Host.BuildScene(() => Add<VOTransformController>(new GameObject("Cam", typeof(Camera))));

            Run(Block("SetParameter", Move("gridsorigin"), Server(parameter: "lowerleft")),
                Block("SetParameter", Move("gridsby"), Server(parameter: "height")),
                Block("SetParameter", Move("gridsdistance"), Server(parameter: "10")),
                Block("SetParameter", Move("gridsnumber"), Server(parameter: "2")),
                Block("SetParameter", Move("rendercamera"), Server(parameter: "Cam")));
            // View height at distance 10 is 2*10*tan(30°) ≈ 11.547, the width is that times
            // 1920/1080, and two cells by height make cell = height/2 ≈ 5.774.
            float height = 2f * 10f * Mathf.Tan(30f * Mathf.Deg2Rad), width = height * 1920f / 1080f, cell = height / 2f;
            Assert.Equal(cell, float.Parse(ReadMove("gridsize").Split(';')[0]), 3);

            Run(Block("Activate", Move("translatetogridcenter"), Server(parameter: "1;1;0")),
                Block("Activate", Move("scaletogrid"), Server(parameter: "1")));
            // From the lower left, cell (1,1) centres at 1.5 cells in x and y, and its depth is
            // the grid distance plus half a cell.
            var expected = new Vector3(-width / 2f + cell * 1.5f, -height / 2f + cell * 1.5f, 10f + cell / 2f);
            Assert.True(Vector3.Distance(expected, mover.transform.position) < 1e-3f, mover.transform.position.ToString());
            // scaletogrid 1 scales the mover to one cell.
            Assert.Equal(cell, mover.transform.localScale.x, 3);

            Run(Block("SetParameter", Move("gridsby"), Server(parameter: "highest")));
            // With "highest" the cell is sized from the wider side: width/2.
            Assert.Equal(width / 2f, float.Parse(ReadMove("gridsize").Split(';')[0]), 3);
            // An object with no parent reads parent as an empty string.
            Assert.Equal("", Get(ObjectType.VOTransformController, "Cam", "parent"));
        }

        [Fact]
        public void R4_RuleGatesTheMove()
        {
            // Rule 0 passes only when variable[open] on the mover equals "yes".
            var mover = Mover("{\"rule\":[{\"condition\":[{\"leftValue\":" + Server("VOTransformController", "Parent/Mover", "variable[open]")
                + ",\"relation\":\"Equal\",\"rightValue\":" + Server(parameter: "yes") + "}],\"successAction\":[],\"failAction\":[]}]}");

            // rule[0] gates the move: with open unset, the mover stays at the parent's (10,0,0).
            Run(Block("SetParameter", Move("position,rule[0]"), Server(parameter: "5;5;5")));
            Assert.Equal(new Vector3(10, 0, 0), mover.transform.position);

            Run(Block("SetParameter", Move("variable[open]"), Server(parameter: "yes")),
                Block("SetParameter", Move("position,rule[0]"), Server(parameter: "5;5;5")));
            Assert.Equal(new Vector3(5, 5, 5), mover.transform.position);
        }

        [Fact]
        public void R5_CameraIsConfigured()
        {
            Camera camera = null;
            Host.BuildScene(() => camera = Add<VOCamera>(new GameObject("Cam")).GetComponent<Camera>());
            string cam(string p) => Server("VOCamera", "Cam", p);

            // The colour "255;0;0;1" gives red, so RGB are on 0..255 while the last value, 1,
            // stays full alpha; layer names map to mask bits, UI being layer 5.
            Run(Block("SetParameter", cam("projection"), Server(parameter: "orthographic")),
                Block("SetParameter", cam("clearflags"), Server(parameter: "SolidColor")),
                Block("SetParameter", cam("backgroundcolor"), Server(parameter: "255;0;0;1")),
                Block("SetParameter", cam("fieldofview"), Server(parameter: "45")),
                Block("SetParameter", cam("cullingmask"), Server(parameter: "UI")),
                Block("SetParameter", cam("componentstate"), Server(parameter: "Disabled")));

            Assert.True(camera.orthographic);
            Assert.Equal(CameraClearFlags.SolidColor, camera.clearFlags);
            Assert.Equal(Color.red, camera.backgroundColor);
            Assert.Equal(45f, camera.fieldOfView);
            Assert.Equal(1 << 5, camera.cullingMask);
            Assert.Equal("UI", Get(ObjectType.VOCamera, "Cam", "layer"));
            Assert.False(camera.enabled);

            // A hex colour works too, and componentstate turns the camera back on.
            Run(Block("SetParameter", cam("backgroundcolor"), Server(parameter: "#00FF00")),
                Block("SetParameter", cam("componentstate"), Server(parameter: "Enabled")));
            Assert.Equal(Color.green, camera.backgroundColor);
            Assert.True(camera.enabled);
        }

        [Fact]
        public void R6_LightIsSwitchedColouredAndMasked()
        {
            Light light = null;
            Host.BuildScene(() => light = Add<VOLight>(new GameObject("Lamp")).GetComponent<Light>());

            Run(Block("SetParameter", Server("VOLight", "Lamp", "componentstate"), Server(parameter: "Disabled")),
                Block("SetParameter", Server("VOLight", "Lamp", "color"), Server(parameter: "#0000FF")),
                Block("SetParameter", Server("VOLight", "Lamp", "cullingmask"), Server(parameter: "Water")));

            Assert.False(light.enabled);
            Assert.Equal(Color.blue, light.color);
            // Water is built-in layer 4, hence bit 1 << 4.
            Assert.Equal(1 << 4, light.cullingMask);
        }

        [Fact]
        public void R7_AnimatorIsDriven()
        {
            Animator animator = null;
            UnityEngine.Playables.PlayableDirector director = null;
            Host.BuildScene(() => animator = Add<VOAnimator>(new GameObject("Anim", typeof(UnityEngine.Playables.PlayableDirector))).GetComponent<Animator>());
            // Fetched after the build so the director on the same object can be checked alongside
            // the animator.
            director = animator.GetComponent<UnityEngine.Playables.PlayableDirector>();
            Host.Frame();
            string anim(string p) => Server("VOAnimator", "Anim", p);
            Assert.True(animator.enabled);

            // pause sets speed 0 and start restores it to 1.
            Run(Block("Activate", anim("pause")));
            Assert.Equal(0f, animator.speed);
            Run(Block("Activate", anim("start")),
                Block("SetParameter", anim("int[level]"), Server(parameter: "3")),
                Block("SetParameter", anim("trigger[jump]")));
            Assert.Equal(1f, animator.speed);
            Assert.Equal(3, animator.GetInteger("level"));
            Assert.Contains("jump", animator.Triggers);
            Run(Block("SetParameter", anim("speed"), Server(parameter: "2")));
            Assert.Equal(2f, animator.speed);

            // currentstate[name] answers whether the animator's current state matches that name.
            animator.CurrentState = "Idle";
            Assert.Equal(new[] { "True", "False" }, new[] { Get(ObjectType.VOAnimator, "Anim", "currentstate[Idle]"), Get(ObjectType.VOAnimator, "Anim", "currentstate[Run]") });

            // stop disables the animator and stops the director, and start brings both back.
            Run(Block("Activate", anim("stop")));
            Assert.False(animator.enabled || director.Playing);
            Run(Block("Activate", anim("start")));
            Assert.True(animator.enabled && director.Playing);
            // GetParameter on the animator component returns an empty string.
            Assert.Equal("", animator.GetComponent<VOAnimator>().GetParameter());
            Run(Block("Activate", anim("stop")));
            // componentstate "Enabled" turns the animator on again after stop.
            Run(Block("SetParameter", anim("componentstate"), Server(parameter: "Enabled")));
            Assert.True(animator.enabled);
        }

        /// <summary>
        /// Builds a main camera, a Box at z 10 whose VOPhysics is a proxy for Real, a UI button 400
        /// units right of centre on layer 5, and a mapper with the given profile and two node
        /// lists. Returns the mapper's PlayerInput and hands Real back through target.
        /// </summary>
        PlayerInput InputScene(string profileJson, out GameObject target)
        {
            PlayerInput input = null;
            GameObject real = null;
            Host.BuildScene(() =>
            {
                Add<VOApplication>(new GameObject("App", typeof(EventSystem)));
                var cam = new GameObject("Cam");
                cam.tag = "MainCamera";
                cam.AddComponent<Camera>();
                real = new GameObject("Real");
                var box = new GameObject("Box");
                box.transform.position = new Vector3(0, 0, 10);
                box.AddComponent<BoxCollider>();
                // Hits on the box are to be reported as hits on Real.
                Add<VOPhysics>(box, "{\"isProxyOf\":" + Ref(real) + "}");

                var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
                var button = Child(canvas, "Button", typeof(RectTransform));
                button.layer = 5;
                button.GetComponent<RectTransform>().anchoredPosition = new Vector2(400, 0);
                button.AddComponent<Image>();

                var mapperObject = new GameObject("Mapper");
                var mapper = Add<VOInputMapper>(mapperObject, "{\"uiRayCaster\":" + Ref(canvas.GetComponent<GraphicRaycaster>()) + ",\"profile\":[" + profileJson + "]}");
                // List order fixes the indices a profile's actionNode selects: 0 sets clicks and 1
                // sets ui.
                JsonUtility.FromJsonOverwrite(Nodes(List("clicked", Block("SetParameter", Server("VOActionNode", "Mapper", "variable[clicks]"), Server(parameter: "1"))),
                    List("ui", Block("SetParameter", Server("VOActionNode", "Mapper", "variable[ui]"), Server(parameter: "1")))), mapper.GetComponent<VOActionNode>());
                input = mapperObject.GetComponent<PlayerInput>();
                // The Player map holds Click and a pass-through CursorPosition, and triggered
                // actions are forwarded to the mapper.
                var map = input.actions.AddActionMap("Player");
                map.AddAction("Click");
                map.AddAction("CursorPosition", InputActionType.PassThrough);
                input.onActionTriggered += mapper.OnInputAction;
            });
            target = real;
            return input;
        }

        /// <summary>
        /// Builds one profile entry that reacts to the Performed phase of action name. Empty
        /// cameraTag and layer are used where no hit is needed, and node picks the list to run.
        /// </summary>
        static string Profile(string cameraTag, string layer, int node, string name = "Click") =>
            "{\"BaseName\":\"" + name + "\",\"state\":\"Enabled\",\"phase\":\"Performed\",\"cameraTag\":\"" + cameraTag + "\",\"layer\":\"" + layer + "\",\"actionNode\":" + node + "}";

        static string Clicks(string list = "clicks") => Get(ObjectType.VOActionNode, "Mapper", "variable[" + list + "]");

        [Fact]
        public void R8_InputActionRunsItsMappedNode()
        {
            var input = InputScene(Profile("", "", 0), out _);

            // Only the Performed phase runs the node; Started leaves clicks unset.
            input.Trigger("Click", InputActionPhase.Started);
            Assert.Equal("keynotfound", Clicks());
            input.Trigger("Click", InputActionPhase.Performed);
            Assert.Equal("1", Clicks());
        }

        [Fact]
        public void R8_APhysicsHitOnAProxyCountsAsAHitOnItsObject()
        {
            var input = InputScene(Profile("MainCamera", "", 0), out var real);

            // The cursor at 960;540, the centre of a 1920x1080 screen, lies over the box straight
            // ahead, and the selected object is Real, not the box.
            input.Trigger("CursorPosition", InputActionPhase.Performed, new Vector2(960, 540));
            input.Trigger("Click", InputActionPhase.Performed);

            Assert.Equal("1", Clicks());
            Assert.Equal("Real", Get(ObjectType.VOInputMapper, "Mapper", "selectedobject"));
            Assert.Equal("960;540", Get(ObjectType.VOInputMapper, "Mapper", "cursorposition"));

            // At 10;10 the ray misses, so after clicks is reset to 0 a click leaves it at 0.
            input.Trigger("CursorPosition", InputActionPhase.Performed, new Vector2(10, 10));
            Run(Block("SetParameter", Server("VOActionNode", "Mapper", "variable[clicks]"), Server(parameter: "0")));
            input.Trigger("Click", InputActionPhase.Performed);
            Assert.Equal("0", Clicks());
        }

        [Fact]
        public void R8_AUiHitComesFirstOnItsLayer()
        {
            var input = InputScene(Profile("MainCamera", "UI", 1), out _);

            // 1360 is 960 plus the button's 400 offset, over the button on layer UI, so list 1
            // runs and list 0 does not.
            input.Trigger("CursorPosition", InputActionPhase.Performed, new Vector2(1360, 540));
            input.Trigger("Click", InputActionPhase.Performed);

            Assert.Equal(("1", "keynotfound"), (Clicks("ui"), Clicks()));
        }

        [Fact]
        public void R8_ActionMapProfileStateAndFocusGateTheInput()
        {
            var input = InputScene(Profile("", "", 0), out _);
            string mapper(string p) => Server("VOInputMapper", "Mapper", p);

            // Each step closes one gate and checks that the click is ignored: first the action map
            // is off, then the profile is disabled, then another mapper (1) is current.
            Run(Block("Deactivate", mapper("actionmap"), Server(parameter: "Player")));
            input.Trigger("Click", InputActionPhase.Performed);
            Assert.Equal("keynotfound", Clicks());

            Run(Block("Activate", mapper("actionmap"), Server(parameter: "Player")),
                Block("SetParameter", mapper("profile[0],state"), Server(parameter: "Disabled")));
            input.Trigger("Click", InputActionPhase.Performed);
            Assert.Equal("keynotfound", Clicks());

            Run(Block("SetParameter", mapper("profile[0],state"), Server(parameter: "Enabled")),
                Block("SetParameter", Server("VOApplication", "App", "currentinputmapper"), Server(parameter: "1")));
            input.Trigger("Click", InputActionPhase.Performed);
            Assert.Equal("keynotfound", Clicks());

            // With 0 the click runs, and this mapper becomes the current one.
            Run(Block("SetParameter", Server("VOApplication", "App", "currentinputmapper"), Server(parameter: "0")));
            input.Trigger("Click", InputActionPhase.Performed);
            Assert.Equal("1", Clicks());
            Assert.Equal(input.GetComponent<VOInputMapper>().GetInstanceID(), VOApplication.CurrentInputMapper);
        }

        [Fact]
        public void R9_ScriptActiveSwitchesTheLoop()
        {
            var mover = Mover();
            // An animated translate of 1 on x over 1 s; five 0.1 s frames should take the mover
            // past 10.4.
            Run(Block("Activate", Move("translate,animate,duration[1]"), Server(parameter: "1;0;0")));
            Host.Frames(5, 0.1f);
            float moved = mover.transform.position.x;
            Assert.True(moved > 10.4f);

            // Turning scriptactive off freezes the animation in place; turning it back on reads
            // True.
            Run(Block("SetParameter", Move("scriptactive"), Server(parameter: "false")));
            Host.Frames(5, 0.1f);
            Assert.Equal(moved, mover.transform.position.x);
            Assert.Equal("False", ReadMove("scriptactive"));

            Run(Block("SetParameter", Move("scriptactive"), Server(parameter: "true")));
            Assert.Equal("True", ReadMove("scriptactive"));
        }
    }
}
