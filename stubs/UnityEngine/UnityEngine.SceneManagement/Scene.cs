// Stand-in for Unity's Scene (UnityEngine.SceneManagement): the one loaded scene, whose roots are the live root GameObjects not kept by DontDestroyOnLoad.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(int buildIndex, string name)
        {
            this.buildIndex = buildIndex;
            this.name = name;
        }

        internal int buildIndex { get; }

        public string name { get; }

        public bool isLoaded => SceneManager.active.buildIndex == buildIndex && SceneManager.active.name == name;

        public GameObject[] GetRootGameObjects() =>
            isLoaded ? Player.RootGameObjects().Where(g => !g.m_DontDestroyOnLoad && !g.m_DestroyQueued).ToArray() : new GameObject[0];
    }
}
