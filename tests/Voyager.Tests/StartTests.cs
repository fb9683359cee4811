/*
 * Checks that the action list labelled <start> on a VOActionNode runs once the scene is up. The
 * start list writes "Hello" into a Text through its VOText wrapper, and the test asserts the text
 * after two frames.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Voyager.Tests
{
    public class StartTests : SceneTest
    {
        [Fact]
        public void StartListSetsWhatTheTextShows()
        {
            Text title = null;
            Host.BuildScene(() =>
            {
                Add<VOApplication>(new GameObject("Application", typeof(EventSystem)));
                var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
                title = Add<Text>(Child(canvas, "Title", typeof(RectTransform)));
                Add<VOText>(title.gameObject);
                Add<VOActionNode>(new GameObject("Actions"), Nodes(List("<start>",
                    Block("SetParameter", Server("VOText", "Canvas/Title", "source,parameter"), Server(parameter: "Hello")))));
            });

            Host.Frames(2);

            Assert.Equal("Hello", title.text);
        }
    }
}
