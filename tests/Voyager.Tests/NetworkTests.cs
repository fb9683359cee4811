/*
 * Checks the network and media components against a local WebServer and against files under
 * persistentPath and the streaming assets folder. It covers texture and text downloads, an image
 * library that skips unchanged images, asset bundle lookups, the device camera, the editor profile
 * import and the url check. Most tests fire an action with Run and wait with Host.FramesUntil
 * until Sent reports the component's outcome event. They then check written files, the server's
 * request counts or component state. EditorObject, Shown and Fired build and read the editor scene
 * that the import fills in.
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
    // Network, asset bundles, the device camera and the editor import.
    public class NetworkTests : SceneTest
    {
        /// <summary>
        /// LoadImage replaces the 2x2 placeholder with the decoded image and its size, so width and
        /// height come from the file.
        /// </summary>
        static Texture2D ReadPng(string path)
        {
            var texture = new Texture2D(2, 2);
            texture.LoadImage(File.ReadAllBytes(path));
            return texture;
        }

        [Fact]
        public void N1_DownloadTextureSavesTheServedImageAndReportsErrors()
        {
            // Disposed at the end of the test by the using declaration.
            using var web = new WebServer();
            web.Files["/cat.png"] = UITests.Png(12, 7, new Color32(1, 2, 3, 255));
            Host.BuildScene(() => Add<VOWWWTexture>(new GameObject("Web"), "{\"timeout\":10}"));

            // The bracketed name is the file saved under persistentPath; the parameter is the URL
            // to fetch.
            Run(Block("Activate", Server("VOWWWTexture", "Web", "downloadtexture[cat.png]"), Server(parameter: web.Url + "/cat.png")));
            Assert.True(Host.FramesUntil(() => Sent("downloadtexture", "wwwsuccess")));
            var saved = ReadPng(Path.Combine(persistentPath, "cat.png"));
            Assert.Equal((12, 7), (saved.width, saved.height));

            // A path the server does not hold ends in "wwwerror" and leaves no file behind.
            Run(Block("Activate", Server("VOWWWTexture", "Web", "downloadtexture[dog.png]"), Server(parameter: web.Url + "/dog.png")));
            Assert.True(Host.FramesUntil(() => Sent("downloadtexture", "wwwerror")));
            Assert.False(File.Exists(Path.Combine(persistentPath, "dog.png")));
        }

        [Fact]
        public void N1_ImageLibraryDownloadsOnlyWhatIsNewOrChanged()
        {
            using var web = new WebServer();
            web.Files["/a.png"] = UITests.Png(4, 4, new Color32(9, 9, 9, 255));
            web.Files["/b.png"] = UITests.Png(2, 3, new Color32(9, 9, 9, 255));
            // Builds one table per image with url, name and version rows keyed by its id; the
            // version is what lets the second update tell unchanged images apart.
            string image(string id, string file, string version) => Table(id, "app;usr;;" + id + ";url;" + web.Url + "/" + file,
                "app;usr;;" + id + ";name;" + file, "app;usr;;" + id + ";version;" + version);
            Host.BuildScene(() =>
            {
                Add<VOMath>(new GameObject("Counter"));
                Add<VODataBase>(new GameObject("Library"), "{\"set\":[" + Set("textures", image("img1", "a.png", "1"), image("img2", "b.png", "1")) + "]}");
                var cache = Add<VODataBase>(new GameObject("Cache"));
                // The cache database records what was fetched; iterationAction adds 1 to the
                // counter's images variable for each image the update goes through.
                Add<VOWWWTexture>(new GameObject("Web"), "{\"timeout\":10,\"cachedTexturesDB\":" + Ref(cache) + ",\"iterationAction\":"
                    + Block("Activate", Server("VOMath", "Counter", "addto[images]"), Server(parameter: "1")) + "}");
            });
            string update = Block("Activate", Server("VOWWWTexture", "Web", "updateimagelibrary"), Server("VODataBase", "Library"));

            Run(update);
            Assert.True(Host.FramesUntil(() => Sent("updateimagelibrary", "success")));
            Assert.True(File.Exists(Path.Combine(persistentPath, "usr_app.tex")));
            Assert.Equal((4, 3), (ReadPng(Path.Combine(persistentPath, "a.png")).width, ReadPng(Path.Combine(persistentPath, "b.png")).height));
            // Each file is fetched once, and the counter stands at 2 for two images.
            Assert.Equal((1, 1, "2"), (web.Requests["/a.png"], web.Requests["/b.png"], Get(ObjectType.VOMath, "Counter", "variable[images]")));

            // Clearing events keeps the wait below from matching the first run's success.
            events.Clear();
            Run(update);
            Assert.True(Host.FramesUntil(() => Sent("updateimagelibrary", "success")));
            // With versions unchanged there is no new request, yet the iteration action runs again
            // for both images, taking the counter to 4.
            Assert.Equal((1, 1, "4"), (web.Requests["/a.png"], web.Requests["/b.png"], Get(ObjectType.VOMath, "Counter", "variable[images]")));
        }

        [Fact]
        public void N2_WwwTextGetsTheServedTextIntoReturnData()
        {
            using var web = new WebServer();
            web.Files["/note.txt"] = Encoding.UTF8.GetBytes("hello from the web");
            VOWWWText www = null;
            Host.BuildScene(() => www = Add<VOWWWText>(new GameObject("Text")));

            int finished = 0;
            // Wraps ExecuteWWWGet so each finished call bumps a counter the test can wait on, one
            // call at a time.
            System.Collections.IEnumerator get(string url)
            {
                yield return www.ExecuteWWWGet(url);
                finished++;
            }

            www.StartCoroutine(get(web.Url + "/note.txt"));
            Assert.True(Host.FramesUntil(() => finished == 1));
            Assert.Equal("hello from the web", www.ReturnData);

            www.StartCoroutine(get(web.Url + "/missing.txt"));
            Assert.True(Host.FramesUntil(() => finished == 2));
            // A failed fetch leaves ReturnData as an empty string.
            Assert.Equal("", www.ReturnData);
        }

        [Fact]
        public void N3_AssetBundleServesTheImagesAndObjectsOfTheLoadedBundle()
        {
            // Writes a PNG next to an empty bundle file; before any scene exists the lookup by
            // name returns null.
            File.WriteAllBytes(Path.Combine(Application.streamingAssetsPath, "bundled.png"), UITests.Png(6, 5, new Color32(9, 9, 9, 255)));
            File.WriteAllBytes(Path.Combine(Application.streamingAssetsPath, "art.bundle"), new byte[0]);
            Assert.Null(VOAssetBundle.GetTexture2D("bundled"));
            Host.BuildScene(() =>
            {
                // Two bundle files are listed; only art.bundle exists, and the missing one is
                // logged as INVALID.
                var bundles = Add<VOAssetBundle>(new GameObject("Bundles"), "{\"debugToConsole\":true,\"bundleFiles\":[\"art.bundle\",\"missing.bundle\"]}");
                Add<VOApplication>(new GameObject("App", typeof(EventSystem)), "{\"assetBundleManager\":" + Ref(bundles) + "}");
            });
            var prefab = new GameObject("Chair");
            // Single throws unless exactly one bundle is loaded, which shows the missing file
            // loaded nothing.
            AssetBundle.GetAllLoadedAssetBundles().Single().AddAsset("Furniture/Chair", prefab);

            // The texture is served by its name without extension and the object by its asset
            // path; an unknown name gives null.
            Assert.Equal(6, VOAssetBundle.GetTexture2D("bundled").width);
            Assert.Same(prefab, VOAssetBundle.GetObject("Furniture/Chair"));
            Assert.Null(VOAssetBundle.GetTexture2D("nothing"));
            Assert.Contains(Host.Log, line => line.Contains("INVALID: Asset bundle not found: missing.bundle"));
        }

        [Fact]
        public void N4_DeviceCameraPlaysAndTakesAStillServedAsATexture()
        {
            RawImage feed = null;
            Image picture = null;
            Host.BuildScene(() =>
            {
                var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
                feed = Child(canvas, "Feed", typeof(RectTransform)).AddComponent<RawImage>();
                var fitter = feed.gameObject.AddComponent<AspectRatioFitter>();
                Add<VODeviceCamera>(new GameObject("Cam"), "{\"rawImage\":" + Ref(feed) + ",\"aspectFitter\":" + Ref(fitter) + "}");
                picture = Add<VOImage>(Child(canvas, "Picture", typeof(RectTransform), typeof(Image))).GetComponent<Image>();
            });
            string cam(string p) => Server("VODeviceCamera", "Cam", p);

            // Play before the camera is enabled leaves the feed without a texture.
            Run(Block("Activate", cam("play")));
            Assert.Null(feed.texture);
            Run(Block("Activate", cam("enablecamera")));
            Assert.True(Host.FramesUntil(() => Sent("enablecamera", "success")));

            // Once enabled, play assigns a running WebCamTexture and sets the fitter to 1920/1080.
            Run(Block("Activate", cam("play")));
            Host.Frame();
            var device = Assert.IsType<WebCamTexture>(feed.texture);
            Assert.True(device.isPlaying);
            Assert.Equal(1920f / 1080f, feed.GetComponent<AspectRatioFitter>().aspectRatio, 3);

            // Rotation 180 is set before the still is taken; the saved PNG still has the device's
            // 1920x1080 size, and its blue channel matches the device colour.
            device.videoRotationAngle = 180;
            Run(Block("Activate", cam("takescreenshot,writetexture"), Server(parameter: "shot.png")));
            Assert.True(Host.FramesUntil(() => Sent("takescreenshot", "success")));
            var shot = ReadPng(Path.Combine(persistentPath, "shot.png"));
            Assert.Equal(((Color32)shot.GetPixel(5, 5)).b, WebCamTexture.DeviceColor.b);
            Assert.Equal((1920, 1080), (shot.width, shot.height));

            // Using the camera component as the image's source gives a sprite of the camera's
            // size; stop then halts the device.
            Run(Block("SetParameter", Server("VOImage", "Canvas/Picture", "sourceimage"), cam("")),
                Block("Activate", cam("stop")));
            Assert.Equal((1920, 1080), (picture.sprite.texture.width, picture.sprite.texture.height));
            Assert.False(device.isPlaying);
        }

        // The editor scene the import drives: input fields (Text + VOText) and managers whose nodes it fires.
        static void EditorObject(string path, int lists = 0, bool text = false)
        {
            // Splits the path, finds the root by name or creates it, then finds each segment under
            // the previous object or creates it with a RectTransform, so calls that share a prefix
            // reuse one chain.
            var parts = path.Split('/');
            var go = GameObject.Find(parts[0]) ?? new GameObject(parts[0]);
            for (int i = 1; i < parts.Length; i++)
                go = go.transform.Find(parts[i])?.gameObject ?? Child(go, parts[i], typeof(RectTransform));
            // text adds a Text for Shown to read, with a VOText beside it.
            if (text) { go.AddComponent<Text>(); Add<VOText>(go); }
            // Adds lists node0 to node(lists-1), each writing "yes" to variable[firedN] on this
            // object, which Fired reads.
            if (lists > 0)
                Add<VOActionNode>(go, Nodes(Enumerable.Range(0, lists).Select(n =>
                    List("node" + n, Block("SetParameter", Server("VOActionNode", path, "variable[fired" + n + "]"), Server(parameter: "yes")))).ToArray()));
        }

        static string Shown(string path) => GameObject.Find(path).GetComponent<Text>().text;
        static string Fired(string path, int node) => Get(ObjectType.VOActionNode, path, "variable[fired" + node + "]");

        [Fact]
        public void N5_ImportTypesTheProfileIntoTheEditorAndFiresItsManagers()
        {
            // Object names the import looks up: a stage, group, module and attribute manager.
            const string stage = "stgman_P1", group = "modgrp_G1", module = "modman_M1", attribute = "M1_inv_color";
            Host.BuildScene(() =>
            {
                Add<VOEdImport>(new GameObject("Importer"));
                EditorObject("edimain", 7);
                EditorObject("edimain/Database InputField", text: true);
                EditorObject(stage, 4);
                EditorObject(stage + "/Content_Root/SceneMan_Header/Scene Panel/ModuleGroup ID InputField", 1, true);
                EditorObject(group, 4);
                EditorObject(group + "/Content_Root/GroupMan_Header/Scene Panel/IDs Group/ModuleID InputField", 1, true);
                EditorObject(group + "/Content_Root/GroupMan_Header/Scene Panel/IDs Group/UniqueID InputField", text: true);
                EditorObject(module, 9);
                EditorObject(module + "/Content_Root/ModuleMan_Header/Stage Panel/Template InputField", text: true);
                EditorObject(module + "/Content_Root/ModuleMan_Header/Stage Panel/Template InputField/Parent InputField", text: true);
                EditorObject(module + "/Content_Root/ModuleMan_Header/Stage Panel/Attribute Panel/Inventory InputField", text: true);
                EditorObject(module + "/Content_Root/ModuleMan_Header/Stage Panel/Attribute Panel/Inventory InputField/Attribute InputField", text: true);
                EditorObject(attribute, 5);
                EditorObject(attribute + "/Content_Root/InfVal InputField", text: true);
            });
            Host.Frame();
            Directory.CreateDirectory(persistentPath);
            // A profile of tag lines and values; the first <invid> and <infid> pairs are empty,
            // and the fields end up holding the values of the second pairs.
            File.WriteAllText(Path.Combine(persistentPath, "profile.txt"), string.Join(System.Environment.NewLine,
                "<profile>", "P1", "<group>", "G1", "<mod>", "M1", "U1", "card", "Board", "<invid>", "</invid>", "<infid>", "</infid>", "<invid>", "inv", "</invid>", "<infid>", "color", "</infid>", "<infval>", "red", "</infval>"));

            // A missing profile file reports "fail". The good one reports "success" at once, but
            // the fields fill over frames, so the test waits for the last one.
            Run(Block("Activate", Server("VOEdImport", "Importer", "importprofiledata"), Server(parameter: "missing.txt")));
            Assert.True(Sent("importeditorprofile", "fail"));
            Run(Block("Activate", Server("VOEdImport", "Importer", "importprofiledata"), Server(parameter: "profile.txt")));
            Assert.True(Sent("importeditorprofile", "success"));
            Assert.True(Host.FramesUntil(() => Shown(attribute + "/Content_Root/InfVal InputField") == "red"));

            const string ids = "/Content_Root/GroupMan_Header/Scene Panel/IDs Group/", panel = "/Content_Root/ModuleMan_Header/Stage Panel/";
            // Each value lands in its input field in the order it appears in the file.
            Assert.Equal(new[] { "P1", "G1", "M1", "U1", "card", "Board", "inv", "color" }, new[] {
                Shown("edimain/Database InputField"), Shown(stage + "/Content_Root/SceneMan_Header/Scene Panel/ModuleGroup ID InputField"),
                Shown(group + ids + "ModuleID InputField"), Shown(group + ids + "UniqueID InputField"), Shown(module + panel + "Template InputField"),
                Shown(module + panel + "Template InputField/Parent InputField"), Shown(module + panel + "Attribute Panel/Inventory InputField"),
                Shown(module + panel + "Attribute Panel/Inventory InputField/Attribute InputField") });
            // The node indices each manager is expected to have fired during the import.
            Assert.All(new[] { Fired("edimain", 6), Fired(stage, 1), Fired(stage, 3), Fired(group, 1), Fired(group, 3), Fired(module, 1), Fired(module, 8),
                Fired(module, 5), Fired(attribute, 1), Fired(attribute, 4), Fired(group + ids + "ModuleID InputField", 0) }, f => Assert.Equal("yes", f));
        }

        [Theory]
        [InlineData("https://example.org/a.png", "True")]
        [InlineData("notaurl", "False")]
        public void N6_IsUrlAnswersOnAnyComponent(string url, string expected)
        {
            // An action node with no lists still answers isurl with "True" or "False" for the
            // bracketed text.
            Host.BuildScene(() => Add<VOActionNode>(new GameObject("Any"), Nodes()));

            Assert.Equal(expected, Get(ObjectType.VOActionNode, "Any", "isurl[" + url + "]"));
        }
    }
}
