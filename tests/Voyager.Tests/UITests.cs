/*
 * Scene tests for the VO wrappers around UI and rendering components. Each test builds its objects
 * inside Host.BuildScene, drives the wrapper with action blocks passed to Run, and checks both the
 * underlying Unity component and the value read back through Get. Png and ImageSources write
 * solid-colour test images into the persistent, streaming-assets and resources folders.
 * AppWithSources registers the returned atlas, the resource folder and a bundle manager on a
 * VOApplication, and the image, sprite and renderer tests resolve names through it. ImageSources
 * runs before BuildScene, so the files exist before the scene is built. Fades and animations are
 * checked by advancing frames with explicit time steps.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.U2D;
using UnityEngine.UI;
using Xunit;

namespace Voyager.Tests
{
    // UI components: texts, buttons, toggles, check boxes, sliders, images, sprites, renderers, canvases, rects, masks.
    public class UITests : SceneTest
    {
        /// <summary>
        /// Fills every pixel of a new width×height texture with one colour and returns its PNG
        /// bytes. The tests later tell which file was loaded from its width or height alone.
        /// </summary>
        internal static byte[] Png(int width, int height, Color32 color)
        {
            var texture = new Texture2D(width, height);
            texture.SetPixels32(Enumerable.Repeat(color, width * height).ToArray());
            return texture.EncodeToPNG();
        }

        /// <summary>
        /// Tests address children by paths such as "Canvas/Picture", so this root must keep the
        /// name "Canvas".
        /// </summary>
        static GameObject Canvas() => new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));

        /// <summary>
        /// Both texts take their source from the same variable. Shown has no scriptActive flag,
        /// while Live sets it to true; only Live follows the change to Bob across a frame, until
        /// Shown is activated.
        /// </summary>
        [Fact]
        public void U1_TextShowsItsSourceAtStartOnActivateAndEveryFrameWhileActive()
        {
            Text shown = null, live = null;
            Host.BuildScene(() =>
            {
                Add<VOActionNode>(new GameObject("Data"), Nodes(List("<start>", Block("SetParameter", Server("VOActionNode", "Data", "variable[name]"), Server(parameter: "Ann")))));
                shown = TextObject("Shown", voText: "{\"source\":" + Server("VOActionNode", "Data", "variable[name]") + "}");
                live = TextObject("Live", voText: "{\"scriptActive\":true,\"source\":" + Server("VOActionNode", "Data", "variable[name]") + "}");
            });
            // After one frame the start list has set the variable to Ann and both texts have
            // picked it up.
            Host.Frame();
            Assert.Equal(("Ann", "Ann"), (shown.text, live.text));

            Run(Block("SetParameter", Server("VOActionNode", "Data", "variable[name]"), Server(parameter: "Bob")));
            Host.Frame();
            Assert.Equal(("Ann", "Bob"), (shown.text, live.text));

            // Activate re-reads the source at once, with no frame in between, and Get then reports
            // the same value through the text parameter.
            Run(Block("Activate", Server("VOText", "Shown")));
            Assert.Equal("Bob", shown.text);
            Assert.Equal("Bob", Get(ObjectType.VOText, "Shown", "text"));
        }

        [Fact]
        public void U1_TextIsStyled()
        {
            Text text = null;
            Host.BuildScene(() => text = TextObject("Title"));
            string title(string p) => Server("VOText", "Title", p);

            // Colour is given as r;g;b;a, with channels from 0 to 255 and alpha from 0 to 1. So
            // 255;0;0;1 followed by alpha 0.5 yields (1, 0, 0, 0.5).
            Run(Block("SetParameter", title("color"), Server(parameter: "255;0;0;1")),
                Block("SetParameter", title("alpha"), Server(parameter: "0.5")),
                Block("SetParameter", title("size"), Server(parameter: "24")),
                Block("SetParameter", title("style"), Server(parameter: "bold")));
            Assert.Equal(new Color(1, 0, 0, 0.5f), text.color);
            Assert.Equal((24, FontStyle.Bold), (text.fontSize, text.fontStyle));

            // The hex form is accepted too. #00FF00 equals Color.green with alpha 1, so it also
            // replaces the earlier alpha of 0.5.
            Run(Block("SetParameter", title("color"), Server(parameter: "#00FF00")), Block("SetParameter", title("style"), Server(parameter: "normal")));
            Assert.Equal((Color.green, FontStyle.Normal), (text.color, text.fontStyle));
        }

        [Theory]
        [InlineData(typeof(TextMeshProUGUI))]
        [InlineData(typeof(InputField))]
        [InlineData(typeof(TMP_InputField))]
        public void U1_TextWorksOnEachTextComponent(System.Type kind)
        {
            Host.BuildScene(() =>
            {
                var go = new GameObject("Field", typeof(RectTransform));
                go.AddComponent(kind);
                Add<VOText>(go);
            });

            Run(Block("SetParameter", Server("VOText", "Field", "source,parameter"), Server(parameter: "typed")),
                Block("SetParameter", Server("VOText", "Field", "interactable"), Server(parameter: "false")));

            Assert.Equal("typed", Get(ObjectType.VOText, "Field", "text"));
            // TextMeshProUGUI is not a Selectable, so interactable is only checked for the two
            // input fields.
            if (GameObject.Find("Field").GetComponent<Selectable>() is Selectable field) Assert.False(field.interactable);

            Run(Block("SetParameter", Server("VOText", "Field", "componentstate"), Server(parameter: "Disabled")));
            // The component type is only known at run time, so it is cast to Behaviour to read
            // enabled.
            Assert.False(((Behaviour)GameObject.Find("Field").GetComponent(kind)).enabled);
        }

        /// <summary>
        /// SetSourceValue, wired to onValueChanged, stores the typed text. The key {&lt;text&gt;}
        /// expands to that stored text, so the parameter lands in variable[Ann].
        /// </summary>
        [Fact]
        public void U1_InputCallbackStoresTheTypedTextAndTheTextTagReadsIt()
        {
            InputField input = null;
            Host.BuildScene(() =>
            {
                var go = new GameObject("Name", typeof(RectTransform));
                input = go.AddComponent<InputField>();
                input.onValueChanged.AddListener(Add<VOText>(go).SetSourceValue);
            });

            // Setting text fires onValueChanged, which pushes Ann through the listener before the
            // blocks run.
            input.text = "Ann";
            Run(Block("Activate", Server("VOText", "Name")),
                Block("SetParameter", Server("VOText", "Name", "variable[{<text>}]"), Server(parameter: "seen")));

            // Activating the wrapper leaves the field's content as Ann.
            Assert.Equal("Ann", input.text);
            Assert.Equal("seen", Get(ObjectType.VOText, "Name", "variable[Ann]"));
        }

        [Fact]
        public void U2_ButtonFollowsItsComponentStateAndInteractable()
        {
            Button button = null;
            Host.BuildScene(() =>
            {
                var go = new GameObject("Button", typeof(RectTransform));
                button = go.AddComponent<Button>();
                // The button starts disabled, so the assertion after one frame shows the wrapper
                // switching it on.
                button.enabled = false;
                Add<VOButton>(go);
            });
            Host.Frame();
            Assert.True(button.enabled);

            Run(Block("SetParameter", Server("VOButton", "Button", "interactable"), Server(parameter: "false")));
            Assert.False(button.interactable);

            Run(Block("SetParameter", Server("VOButton", "Button", "componentstate"), Server(parameter: "Disabled")));
            Assert.False(button.enabled);
        }

        [Fact]
        public void U3_ToggleRunsItsOnAndOffActionsAndJoinsTheGroup()
        {
            Toggle a = null, b = null;
            Host.BuildScene(() =>
            {
                // Out has an empty node list and serves only as variable storage for the toggle
                // actions.
                Add<VOActionNode>(new GameObject("Out"), Nodes());
                var group = new GameObject("Group", typeof(RectTransform));
                group.AddComponent<ToggleGroup>();
                foreach (var name in new[] { "A", "B" })
                {
                    var go = Child(group, name, typeof(RectTransform));
                    // Each toggle writes "on" or "off" into its own variable on Out, through its
                    // turnedOn and turnedOff blocks.
                    var voToggle = Add<VOToggle>(go, "{\"turnedOn\":" + Block("SetParameter", Server("VOActionNode", "Out", "variable[" + name + "]"), Server(parameter: "on"))
                        + ",\"turnedOff\":" + Block("SetParameter", Server("VOActionNode", "Out", "variable[" + name + "]"), Server(parameter: "off")) + "}");
                    // The toggle's change event calls ToggleSelected. The assertions below show it
                    // runs turnedOn when the toggle goes on and turnedOff when it goes off.
                    go.GetComponent<Toggle>().onValueChanged.AddListener(_ => voToggle.ToggleSelected());
                }
                a = group.transform.GetChild(0).GetComponent<Toggle>();
                b = group.transform.GetChild(1).GetComponent<Toggle>();
            });
            Host.Frame();
            string state(string name) => Get(ObjectType.VOActionNode, "Out", "variable[" + name + "]");

            a.isOn = true;
            // B has never been written, so reading its variable gives keynotfound.
            Assert.Equal(("on", "keynotfound"), (state("A"), state("B")));
            // Turning B on makes the ToggleGroup switch A off. A's listener then runs its
            // turnedOff list, which is why A reads "off".
            b.isOn = true;
            Assert.Equal(("off", "on"), (state("A"), state("B")));
            Assert.False(a.isOn);
        }

        [Fact]
        public void U4_CheckBoxGroupSelectsOneAndDeselectsTheOthers()
        {
            Toggle first = null;
            Host.BuildScene(() =>
            {
                Add<VOActionNode>(new GameObject("Out"), Nodes());
                foreach (var name in new[] { "First", "Second" })
                {
                    var go = new GameObject(name, typeof(RectTransform));
                    go.AddComponent<VOCheckBox>();
                    // Each box carries a data table that names Out and lists First and Second. The
                    // assertions below show that setting up First's group makes Second run its
                    // deselect list.
                    JsonUtility.FromJsonOverwrite("{\"set\":[" + Set("box", Table("data", ";;;;master;Out", ";;;;list;First;Second")) + "]}", go.GetComponent<VODataBase>());
                    // The <CheckboxSelected> and <CheckboxDeselected> lists record each box's
                    // state in Out under the box's name.
                    JsonUtility.FromJsonOverwrite(Nodes(
                        List("<CheckboxSelected>", Block("SetParameter", Server("VOActionNode", "Out", "variable[" + name + "]"), Server(parameter: "selected"))),
                        List("<CheckboxDeselected>", Block("SetParameter", Server("VOActionNode", "Out", "variable[" + name + "]"), Server(parameter: "deselected")))), go.GetComponent<VOActionNode>());
                }
                first = GameObject.Find("First").GetComponent<Toggle>();
            });
            string box(string p) => Server("VOCheckBox", "First", p);
            string state(string name) => Get(ObjectType.VOActionNode, "Out", "variable[" + name + "]");

            // The group is set up first. Then the state is set to true and applied by toggle,
            // after which First is on and Second has been deselected.
            Run(Block("Activate", box("setcheckboxgroup")),
                Block("Activate", box("setstate"), Server(parameter: "true")),
                Block("Activate", box("toggle")));
            Assert.True(first.isOn);
            Assert.Equal(("selected", "deselected"), (state("First"), state("Second")));
            // ison is read back as the string form of a bool, hence "True".
            Assert.Equal("True", Get(ObjectType.VOCheckBox, "First", "ison"));

            // Setting false and toggling runs First's deselect list. interactable and
            // componentstate then lock the Toggle and disable it.
            Run(Block("Activate", box("setstate"), Server(parameter: "false")), Block("Activate", box("toggle")),
                Block("SetParameter", box("interactable"), Server(parameter: "false")),
                Block("SetParameter", box("componentstate"), Server(parameter: "Disabled")));
            Assert.Equal("deselected", state("First"));
            Assert.False(first.interactable);
            Assert.False(first.enabled);
        }

        [Fact]
        public void U5_SliderIsReadAndLocked()
        {
            Slider slider = null;
            Host.BuildScene(() => slider = Add<VOSlider>(new GameObject("Volume", typeof(RectTransform))).GetComponent<Slider>());

            // The value is set directly on the Slider. Reading it after locking shows that
            // interactable and componentstate leave it at 0.75, reported as the string "0.75".
            slider.value = 0.75f;
            Run(Block("SetParameter", Server("VOSlider", "Volume", "interactable"), Server(parameter: "false")),
                Block("SetParameter", Server("VOSlider", "Volume", "componentstate"), Server(parameter: "Disabled")));

            Assert.Equal("0.75", Get(ObjectType.VOSlider, "Volume", "value"));
            Assert.False(slider.interactable);
            Assert.False(slider.enabled);
        }

        /// <summary>
        /// Writes one image per lookup place and returns an atlas holding a 3-pixel-wide sprite
        /// named star. The widths 40, 5, 8, 3 and 6 all differ, so a test can tell which source was
        /// loaded.
        /// </summary>
        SpriteAtlas ImageSources()
        {
            var atlas = new SpriteAtlas();
            var atlasTexture = new Texture2D(3, 3) { name = "star" };
            atlas.Add(Sprite.Create(atlasTexture, new Rect(0, 0, 3, 3), new Vector2(0.5f, 0.5f)));
            // File.WriteAllBytes does not create directories, so the target folders are created
            // first.
            Directory.CreateDirectory(persistentPath);
            File.WriteAllBytes(Path.Combine(persistentPath, "photo.png"), Png(40, 20, new Color32(255, 0, 0, 255)));
            File.WriteAllBytes(Path.Combine(Application.streamingAssetsPath, "stream.png"), Png(5, 5, new Color32(0, 0, 255, 255)));
            Directory.CreateDirectory(Path.Combine(Application.dataPath, "Resources", "Images"));
            File.WriteAllBytes(Path.Combine(Application.dataPath, "Resources", "Images", "icon.png"), Png(8, 4, new Color32(0, 255, 0, 255)));
            // width("bundled") expects 6, the size of bundled.png. art.bundle is written empty and
            // is the file listed in the bundle manager's bundleFiles.
            File.WriteAllBytes(Path.Combine(Application.streamingAssetsPath, "bundled.png"), Png(6, 6, new Color32(9, 9, 9, 255)));
            File.WriteAllBytes(Path.Combine(Application.streamingAssetsPath, "art.bundle"), new byte[0]);
            return atlas;
        }

        void AppWithSources(SpriteAtlas atlas)
        {
            var bundles = Add<Network.VOAssetBundle>(new GameObject("Bundles"), "{\"bundleFiles\":[\"art.bundle\"]}");
            // With Images/ as the resource folder, the plain name icon resolves to the
            // 8-pixel-wide Resources/Images/icon.png.
            Add<VOApplication>(new GameObject("App", typeof(EventSystem)),
                "{\"spriteAtlas\":" + Ref(atlas) + ",\"imageResourceFolder\":\"Images/\",\"assetBundleManager\":" + Ref(bundles) + "}");
        }

        [Fact]
        public void U6_ImageLoadsItsSourceFromEachPlace()
        {
            var atlas = ImageSources();
            Image image = null;
            RawImage raw = null;
            Host.BuildScene(() =>
            {
                AppWithSources(atlas);
                var canvas = Canvas();
                image = Add<VOImage>(Child(canvas, "Picture", typeof(RectTransform), typeof(Image))).GetComponent<Image>();
                raw = Add<VOImage>(Child(canvas, "Raw", typeof(RectTransform), typeof(RawImage))).GetComponent<RawImage>();
            });
            // Sets Picture's source and returns the loaded texture width, or 0 when no sprite
            // remains.
            int width(string name)
            {
                Run(Block("SetParameter", Server("VOImage", "Canvas/Picture", "sourceimage"), Server(parameter: name)));
                return image.sprite == null ? 0 : image.sprite.texture.width;
            }

            // The expected widths correspond to a persistent file (40), a streaming file (5), a
            // resource name (8), an atlas name (3), a bundled name (6), and an unknown name, which
            // leaves no sprite (0).
            Assert.Equal(new[] { 40, 5, 8, 3, 6, 0 }, new[] { width("photo.png"), width("stream.png"), width("icon"), width("star"), width("bundled"), width("none") });

            Run(Block("SetParameter", Server("VOImage", "Canvas/Raw", "sourceimage"), Server(parameter: "photo.png")));
            // The RawImage receives a texture rather than a sprite. A height of 20 identifies
            // photo.png.
            Assert.Equal(20, raw.texture.height);
            // writetexture saves the shown texture as a PNG under persistentPath.
            Assert.True(Succeeds(Block("Activate", Server("VOImage", "Canvas/Raw", "writetexture"), Server(parameter: "raw.png"))));
            Assert.True(File.Exists(Path.Combine(persistentPath, "raw.png")));
            // Looking up an unknown name in the atlas returns null rather than throwing.
            Assert.Null(TextureUtilities.GetTextureFromAtlas("missing"));
        }

        [Fact]
        public void U6_ImageIsSizedStyledMaskedAndWritten()
        {
            var atlas = ImageSources();
            Image image = null;
            Mask mask = null;
            Host.BuildScene(() =>
            {
                AppWithSources(atlas);
                var go = Child(Canvas(), "Picture", typeof(RectTransform), typeof(Image));
                mask = go.AddComponent<Mask>();
                image = Add<VOImage>(go, "{\"source\":" + Server(parameter: "photo.png") + "}").GetComponent<Image>();
            });
            // One frame lets the source given in the JSON load photo.png.
            Host.Frame();
            string picture(string p) => Server("VOImage", "Canvas/Picture", p);
            string size() => Get(ObjectType.VOImage, "Canvas/Picture", "width") + "x" + Get(ObjectType.VOImage, "Canvas/Picture", "height");
            Assert.Equal(40, image.sprite.texture.width);

            // Both modes keep the 2:1 aspect of the 40×20 image. full gives 2160x1080, the
            // smallest such size covering 1920x1080, and fit gives 1920x960, the largest fitting
            // inside it.
            Assert.True(Succeeds(Block("SetParameter", picture("size"), Server(parameter: "full"))));
            Assert.Equal("2160x1080", size());
            Assert.True(Succeeds(Block("SetParameter", picture("size"), Server(parameter: "fit"))));
            Assert.Equal("1920x960", size());
            // A w;h value sets both sides exactly.
            Run(Block("SetParameter", picture("size"), Server(parameter: "200;100")));
            Assert.Equal("200x100", size());
            // preserveaspect derives the height from the width at 2:1. So 300;1 gives 300x150 and
            // the given height of 1 is not used.
            Run(Block("SetParameter", picture("size,preserveaspect"), Server(parameter: "300;1")));
            Assert.Equal("300x150", size());
            // widthpercent 0.5 of 1920 gives 960 wide, and the 2:1 ratio makes it 480 high.
            Run(Block("SetParameter", picture("size,widthpercent"), Server(parameter: "0.5")));
            Assert.Equal("960x480", size());
            // heightpercent 0.5 of 1080 gives 540 high, and the 2:1 ratio makes it 1080 wide.
            Run(Block("SetParameter", picture("size,heightpercent"), Server(parameter: "0.5")));
            Assert.Equal("1080x540", size());

            // componentstate,mask disables only the Mask. The Image stays enabled and
            // componentstate still reads Enabled until plain componentstate disables the Image
            // itself.
            Run(Block("SetParameter", picture("raycasttarget"), Server(parameter: "false")),
                Block("SetParameter", picture("color"), Server(parameter: "#0000FF")),
                Block("SetParameter", picture("alpha"), Server(parameter: "0.25")),
                Block("SetParameter", picture("mask,showmaskgraphic"), Server(parameter: "false")),
                Block("SetParameter", picture("componentstate,mask"), Server(parameter: "Disabled")));
            Assert.False(image.raycastTarget);
            Assert.Equal(new Color(0, 0, 1, 0.25f), image.color);
            Assert.False(mask.showMaskGraphic);
            Assert.False(mask.enabled);
            Assert.True(image.enabled);
            Assert.Equal("Enabled", Get(ObjectType.VOImage, "Canvas/Picture", "componentstate"));
            Run(Block("SetParameter", picture("componentstate"), Server(parameter: "Disabled")));
            Assert.False(image.enabled);

            // The written copy keeps the source's 40×20 size even though the displayed size was
            // changed.
            Run(Block("Activate", picture("writetexture"), Server(parameter: "copy.png")));
            // LoadImage replaces the 2×2 starting size with the PNG's own size.
            var copy = new Texture2D(2, 2);
            copy.LoadImage(File.ReadAllBytes(Path.Combine(persistentPath, "copy.png")));
            Assert.Equal((40, 20), (copy.width, copy.height));
        }

        [Fact]
        public void U7_SpriteLoadsItsSourceAndIsColoured()
        {
            var atlas = ImageSources();
            SpriteRenderer sprite = null;
            Host.BuildScene(() => { AppWithSources(atlas); sprite = Add<VOSprite>(new GameObject("Sprite")).GetComponent<SpriteRenderer>(); });
            // Sets the sprite source and returns the width of the SpriteRenderer's sprite texture.
            int width(string name)
            {
                Run(Block("SetParameter", Server("VOSprite", "Sprite", "sprite"), Server(parameter: name)));
                return sprite.sprite.texture.width;
            }

            // Atlas (3), resource (8), persistent file (40) and bundled (6) names all resolve for
            // sprites as well.
            Assert.Equal(new[] { 3, 8, 40, 6 }, new[] { width("star"), width("icon"), width("photo.png"), width("bundled") });

            Run(Block("SetParameter", Server("VOSprite", "Sprite", "color"), Server(parameter: "0;255;0;1")),
                Block("SetParameter", Server("VOSprite", "Sprite", "alpha"), Server(parameter: "0.5")),
                Block("SetParameter", Server("VOSprite", "Sprite", "componentstate"), Server(parameter: "Disabled")));
            Assert.Equal(new Color(0, 1, 0, 0.5f), sprite.color);
            Assert.False(sprite.enabled);

            // Under OnCommaDecimals, the dot-decimal value 0.25 must still come out as 0.25f.
            OnCommaDecimals(() => Run(Block("SetParameter", Server("VOSprite", "Sprite", "alpha"), Server(parameter: "0.25"))));
            Assert.Equal(0.25f, sprite.color.a);
        }

        [Fact]
        public void U8_RendererMaterialsAreTexturedAndColoured()
        {
            var atlas = ImageSources();
            Renderer renderer = null;
            Host.BuildScene(() =>
            {
                AppWithSources(atlas);
                var go = new GameObject("Car");
                renderer = go.AddComponent<MeshRenderer>();
                renderer.materials = new[] { new Material { name = "Body" }, new Material { name = "Wheel" } };
                Add<VORenderer>(go);
            });

            // material[wheel] matches the material named Wheel despite the different case. Texture
            // and colour go only to the named material, so Wheel stays white and Body turns red.
            Run(Block("SetParameter", Server("VORenderer", "Car", "material[wheel],texture"), Server(parameter: "icon")),
                Block("SetParameter", Server("VORenderer", "Car", "material[body],color"), Server(parameter: "#FF0000")),
                Block("SetParameter", Server("VORenderer", "Car", "componentstate"), Server(parameter: "Disabled")));

            Assert.Equal(8, renderer.materials[1].mainTexture.width);
            Assert.Equal(Color.red, renderer.materials[0].color);
            Assert.Equal(Color.white, renderer.materials[1].color);
            Assert.False(renderer.enabled);
        }

        [Fact]
        public void U8_RendererColourWithoutAMaterialNameGoesToTheFirstMaterial()
        {
            Renderer renderer = null;
            Host.BuildScene(() => { var go = new GameObject("Car"); renderer = go.AddComponent<MeshRenderer>(); Add<VORenderer>(go); });

            // material without a name targets the first material, which renderer.material returns.
            Run(Block("SetParameter", Server("VORenderer", "Car", "material,color"), Server(parameter: "#0000FF")));

            Assert.Equal(Color.blue, renderer.material.color);
        }

        [Fact]
        public void U9_CanvasFadesAndIsConfigured()
        {
            Canvas canvas = null;
            Camera camera = null;
            Host.BuildScene(() =>
            {
                // The canvas finds this camera through the UICamera tag given in cameraTag.
                var cam = new GameObject("UICam") { tag = "UICamera" };
                camera = cam.AddComponent<Camera>();
                var go = new GameObject("Menu", typeof(RectTransform));
                // The JSON sets a 0.5 s fade, the camera tag and a plane distance of 5. The Canvas
                // and the CanvasGroup read below are only on the object after the wrapper is
                // added.
                Add<VOCanvas>(go, "{\"animDuration\":0.5,\"cameraTag\":\"UICamera\",\"distance\":5}");
                canvas = go.GetComponent<Canvas>();
            });
            var group = canvas.GetComponent<CanvasGroup>();
            string menu(string p) => Server("VOCanvas", "Menu", p);
            Assert.Equal((RenderMode.ScreenSpaceCamera, 5f), (canvas.renderMode, canvas.planeDistance));
            Assert.Same(camera, canvas.worldCamera);

            // Against the 0.5 s animDuration, three 0.1 s frames land part way through the fade.
            // Five more pass its end, after which the canvas is disabled as well.
            Run(Block("Activate", menu("fadeout,animate")));
            Host.Frames(3, 0.1f);
            Assert.InRange(group.alpha, 0.2f, 0.8f);
            Host.Frames(5, 0.1f);
            Assert.True(group.alpha <= 0.01f);
            Assert.False(canvas.enabled);

            // Without animate, fadein restores alpha 1, enables the canvas and makes it
            // interactable at once.
            Run(Block("Activate", menu("fadein")));
            Assert.Equal((1f, true, true), (group.alpha, canvas.enabled, group.interactable));

            Host.Frame(0.1f);
            // 0.875 is a quarter of the way from 1 to 0.5, which matches one 0.1 s step out of the
            // 0.4 s duration. Three 0.25 s frames then run past 0.4 s and leave exactly 0.5.
            Run(Block("SetParameter", menu("alpha[0.4]"), Server(parameter: "0.5")));
            Assert.Equal(0.875f, group.alpha, 3);
            Host.Frames(3, 0.25f);
            Assert.Equal(0.5f, group.alpha);

            // componentstate,graphicraycaster disables only the GraphicRaycaster, so the canvas
            // itself stays enabled.
            Run(Block("SetParameter", menu("alpha"), Server(parameter: "0.3")),
                Block("SetParameter", menu("blocksraycasts"), Server(parameter: "false")),
                Block("SetParameter", menu("interactable"), Server(parameter: "false")),
                Block("SetParameter", menu("rendermode"), Server(parameter: "WorldSpace")),
                Block("SetParameter", menu("componentstate,graphicraycaster"), Server(parameter: "Disabled")));
            Assert.Equal((0.3f, false, false, RenderMode.WorldSpace), (group.alpha, group.blocksRaycasts, group.interactable, canvas.renderMode));
            Assert.False(canvas.GetComponent<GraphicRaycaster>().enabled);
            Assert.True(canvas.enabled);
            Run(Block("SetParameter", menu("componentstate"), Server(parameter: "Enabled")));
            Assert.True(canvas.enabled);
            // width and height are read back as strings, here 1920 and 1080.
            Assert.Equal(("1920", "1080"), (Get(ObjectType.VOCanvas, "Menu", "width"), Get(ObjectType.VOCanvas, "Menu", "height")));
        }

        [Fact]
        public void U10_RectIsMovedSizedAndRead()
        {
            RectTransform rect = null;
            Host.BuildScene(() =>
            {
                var panel = Child(Canvas(), "Panel", typeof(RectTransform));
                // Panel is 400×300, the size that full and widthpercent below are measured
                // against.
                panel.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 300);
                rect = Add<VORectController>(Child(panel, "Box", typeof(RectTransform)), "{\"scriptActive\":true}").GetComponent<RectTransform>();
                Add<VOActionNode>(new GameObject("Data"), Nodes());
            });
            Host.Frame();
            string box(string p) => Server("VORectController", "Canvas/Panel/Box", p);
            string read(string p) => Get(ObjectType.VORectController, "Canvas/Panel/Box", p);

            // translatetogrid 2;1 on a 50×20 cell with offset 5;5 lands at 2×50+5 = 105 and 1×20+5
            // = 25.
            Run(Block("SetParameter", box("size"), Server(parameter: "50;20")),
                Block("Activate", box("translatetogrid,offset[5;5]"), Server(parameter: "2;1")));
            Assert.Equal(("50;20", "105;25"), (read("size"), read("position")));

            // full takes the parent's width of 400, while height is set directly to 30.
            Run(Block("SetParameter", box("width"), Server(parameter: "full")),
                Block("SetParameter", box("height"), Server(parameter: "30")));
            Assert.Equal(("400", "30"), (read("width"), read("height")));
            // widthpercent sets the width from the panel. size full then sets both sides to the
            // panel's 400;300.
            Run(Block("SetParameter", box("width,widthpercent"), Server(parameter: "0.5")), Block("SetParameter", box("size"), Server(parameter: "full")));
            Assert.Equal("400;300", read("size"));

            Run(Block("SetParameter", box("offsetmin"), Server(parameter: "10;10")), Block("SetParameter", box("offsetmax"), Server(parameter: "-10;-10")));
            Assert.Equal((new Vector2(10, 10), new Vector2(-10, -10)), (rect.offsetMin, rect.offsetMax));

            // position[delta] adds to the current position, so 7;8 plus 1;1 gives 8;9, which
            // position[x] and position[y] read back singly.
            Run(Block("SetParameter", box("position"), Server(parameter: "7;8")),
                Block("SetParameter", box("position[delta]"), Server(parameter: "1;1")),
                Block("SetParameter", box("eulerangles"), Server(parameter: "0;0;90")),
                Block("SetParameter", box("scale"), Server(parameter: "2;2;1")));
            Assert.Equal((new Vector2(8, 9), 90f, new Vector3(2, 2, 1)), (rect.anchoredPosition, rect.localEulerAngles.z, rect.localScale));
            Assert.Equal(("8", "9"), (read("position[x]"), read("position[y]")));

            // animate with duration 0.1 moves the box over time. After 0.02 s x is strictly
            // between the start and 100, and many frames later it sits exactly on 100;0.
            Run(Block("SetParameter", box("position,animate,duration[0.1]"), Server(parameter: "100;0")));
            Host.Frame(0.02f);
            Assert.InRange(rect.anchoredPosition.x, 9f, 99f);
            Host.Frames(60, 0.05f);
            Assert.Equal(new Vector2(100, 0), rect.anchoredPosition);

            // With loop and scriptactive set, the position follows the variable. After pos changes
            // to 5;6, two frames are enough for the box to move there.
            Run(Block("SetParameter", Server("VOActionNode", "Data", "variable[pos]"), Server(parameter: "3;4")),
                Block("SetParameter", box("scriptactive"), Server(parameter: "true")),
                Block("SetParameter", box("position,loop"), Server("VOActionNode", "Data", "variable[pos]")));
            Run(Block("SetParameter", Server("VOActionNode", "Data", "variable[pos]"), Server(parameter: "5;6")));
            Host.Frames(2);
            Assert.Equal(new Vector2(5, 6), rect.anchoredPosition);
        }

        [Fact]
        public void U11_MaskPaddingIsSetFromNumbersAndPercents()
        {
            RectMask2D mask = null;
            Host.BuildScene(() =>
            {
                var go = Child(Canvas(), "Clip", typeof(RectTransform));
                go.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 100);
                mask = go.AddComponent<RectMask2D>();
                Add<VORectMask>(go);
            });
            string clip(string p) => Server("VORectMask", "Canvas/Clip", p);

            // RectMask2D.padding is ordered left, bottom, right, top. Top is 0.1 of the 100
            // height, which is 10. Right is 0.75 of the 200 width inverted, that is 0.25 × 200 =
            // 50.
            Run(Block("SetParameter", clip("padding[left]"), Server(parameter: "5")),
                Block("SetParameter", clip("padding[top],percent[height]"), Server(parameter: "0.1")),
                Block("SetParameter", clip("padding[right],percent[width],invert"), Server(parameter: "0.75")),
                Block("SetParameter", clip("padding[bottom]"), Server(parameter: "7")));

            Assert.Equal(new Vector4(5, 7, 50, 10), mask.padding);

            // Under OnCommaDecimals, the dot-decimal value 2.5 must still parse to 2.5.
            OnCommaDecimals(() => Run(Block("SetParameter", clip("padding[left]"), Server(parameter: "2.5"))));
            Assert.Equal(2.5f, mask.padding.x);
        }
    }
}
