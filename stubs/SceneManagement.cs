// Stand-in for the Unity engine's scene loading (UnityEngine.SceneManagement) and UI
// (UnityEngine.UI). Not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>
    /// Loading a scene removes the current scene's objects and builds the named one with the
    /// builder that the example registered for it, as the editor's scene file would hold it.
    /// </summary>
    public static class SceneManager
    {
        public static Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static bool building;
        static Scene active;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName)
        {
            foreach (GameObject obj in PlayerLoop.objects)
            {
                obj.destroyed = true;
            }
            PlayerLoop.objects.Clear();
            PlayerLoop.clear();
            active = new Scene { name = sceneName };
            building = true;
            try
            {
                builders[sceneName]();
            }
            finally
            {
                building = false;
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }

    public class InputField : Component
    {
        public string text = "";
    }
}
