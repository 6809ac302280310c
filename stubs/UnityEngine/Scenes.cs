// Plain stand-in of the Unity engine (not the engine): scene management. There are no scene files:
// the host registers a builder per scene name (the stand-in's build settings).
using System;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation
    {
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public class Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>For the host: the builder creates the scene's objects, as a scene file would.</summary>
        public static void Register(string name, Action builder) => Engine.builders[name] = builder;

        /// <summary>Loads at the end of the frame; a single load destroys all but the kept objects first.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            Engine.loads.Add((sceneName, mode, op));
            return op;
        }

        public static Scene GetActiveScene() => Engine.activeScene;

        public static Scene GetSceneByName(string name) => Engine.scenes.LastOrDefault(s => s.name == name);

        public static void MergeScenes(Scene sourceScene, Scene destinationScene)
        {
            foreach (GameObject g in Engine.all.Where(g => g.scene == sourceScene)) g.scene = destinationScene;
            Engine.scenes.Remove(sourceScene);
        }
    }
}
