// Stand-in for the Unity engine (not rebuilt): cameras, lights, renderers, materials, canvases, the animator and
// the playable director. There is no renderer: these components hold the values the scripts give them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0);
        public float fieldOfView { get; set; } = 60f;
        public int cullingMask { get; set; } = -1;
        public float aspect => Screen.height == 0 ? 1f : (float)Screen.width / Screen.height;

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float nx = 2f * pos.x / Screen.width - 1f, ny = 2f * pos.y / Screen.height - 1f;
            var rot = transform.rotation;
            if (orthographic)
            {
                var origin = transform.position + rot * new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, 0);
                return new Ray(origin, rot * Vector3.forward);
            }
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            // The perspective ray starts at the camera position, where Unity starts it on the near
            // clip plane.
            return new Ray(transform.position, rot * new Vector3(nx * tan * aspect, ny * tan, 1f));
        }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public int cullingMask { get; set; } = -1;
    }

    public class Shader : Object { }

    public class Material : Object
    {
        public Material() { }
        public Material(Material source) { color = source.color; mainTexture = source.mainTexture; name = source.name; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
    }

    public class Renderer : Component
    {
        Material[] materialList = { new Material { name = "Default-Material" } };
        public bool enabled { get; set; } = true;
        /// <summary>
        /// The getter returns the held material itself, where Unity gives this renderer its own
        /// copy on first access.
        /// </summary>
        public Material material { get => materialList.Length > 0 ? materialList[0] : null; set => materialList = new[] { value }; }
        public Material[] materials { get => materialList; set => materialList = value; }
    }
    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        public bool IsName(string name) => string.Equals(stateName, name, StringComparison.Ordinal);
    }

    // Keeps its parameters; the current state is the one the host sets.
    public class Animator : Behaviour
    {
        public readonly Dictionary<string, int> Integers = new Dictionary<string, int>();
        public readonly HashSet<string> Triggers = new HashSet<string>();
        public string CurrentState { get; set; } = "";
        public float speed { get; set; } = 1f;
        public void SetInteger(string name, int value) => Integers[name] = value;
        public int GetInteger(string name) => Integers.TryGetValue(name, out var v) ? v : 0;
        public void SetTrigger(string name) => Triggers.Add(name);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { stateName = CurrentState };
    }
}

namespace UnityEngine.Playables
{
    public struct Playable
    {
        internal PlayableGraph graph;
        public double Speed => graph.director?.speed ?? 1;
    }

    public struct PlayableGraph
    {
        internal PlayableDirector director;
        public Playable GetRootPlayable(int index) => new Playable { graph = this };
        public bool IsValid() => director != null && director.Playing;
    }

    public static class PlayableExtensions
    {
        public static void SetSpeed<U>(this U playable, double value) where U : struct
        {
            if (playable is Playable p && p.graph.director != null) p.graph.director.speed = value;
        }
    }

    public class PlayableDirector : Behaviour
    {
        internal double speed = 1;
        public bool Playing { get; private set; } = true;
        public PlayableGraph playableGraph => new PlayableGraph { director = this };
        public void Play() => Playing = true;
        public void Stop() => Playing = false;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
