// Stand-in for Unity's SceneManager (UnityEngine.SceneManagement): one scene at a time; loading one destroys the old scene's objects
// at the end of the frame and raises sceneLoaded, where the host builds the new scene's root objects.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public class SceneManager
    {
        internal static Scene active = new Scene(0, "Main");

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount => 1;

        public static Scene GetActiveScene() => active;

        public static Scene GetSceneAt(int index)
        {
            if (index != 0) throw new ArgumentException("Invalid scene index " + index);
            return active;
        }

        public static void LoadScene(int sceneBuildIndex) => Load(new Scene(sceneBuildIndex, sceneBuildIndex == active.buildIndex ? active.name : "Scene" + sceneBuildIndex));

        static void Load(Scene scene)
        {
            foreach (GameObject root in active.GetRootGameObjects()) Object.Destroy(root);
            active = scene;
            sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        }
    }
}
