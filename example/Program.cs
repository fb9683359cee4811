// The start: a console host doing the engine's part for a small Voyager scene. It builds the scene in code, sets
// the components' serialized fields as a scene file would, plays a few frames and prints what the scene shows.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Voyager;

Text title = null;
Host.BuildScene(() =>
{
    new GameObject("Application", typeof(EventSystem)).AddComponent<VOApplication>();

    var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
    var titleObject = new GameObject("Title", typeof(RectTransform));
    titleObject.transform.SetParent(canvas.transform, false);
    title = titleObject.AddComponent<Text>();
    titleObject.AddComponent<VOText>();

    // A list named <start>: SetParameter on the VOText at Canvas/Title, its source's parameter from a constant.
    var actions = new GameObject("Actions").AddComponent<VOActionNode>();
    JsonUtility.FromJsonOverwrite(@"{""node"":[{""baseName"":""<start>"",""action"":[{""baseName"":""show title"",
        ""operation"":""SetParameter"",
        ""target"":{""type"":""VOText"",""path"":""Canvas/Title"",""parameter"":""source,parameter""},
        ""source"":{""parameter"":""Hello from Voyager""}}]}]}", actions);
});

Host.Frames(3);
VOApplication.DebugMessage("Played " + Time.frameCount + " frames");
Console.WriteLine("Canvas/Title shows: " + title.text);
