// Stand-in for the Unity engine (UnityEngine.SceneManagement): one scene that holds every root object.
// Loading a scene destroys the objects not marked DontDestroyOnLoad (there are no scene files).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal string sceneName;
        internal int index;

        public string name
        {
            get { return sceneName; }
        }

        public int buildIndex
        {
            get { return index; }
        }

        public bool isLoaded
        {
            get { return true; }
        }

        public bool IsValid()
        {
            return sceneName != null;
        }

        public int rootCount
        {
            get { return GameObject.RootObjects().Count; }
        }

        public GameObject[] GetRootGameObjects()
        {
            return GameObject.RootObjects().ToArray();
        }
    }

    public static class SceneManager
    {
        private static Scene active = new Scene { sceneName = "Main", index = 0 };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount
        {
            get { return 1; }
        }

        public static Scene GetActiveScene()
        {
            return active;
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene("Scene" + sceneBuildIndex, LoadSceneMode.Single);
        }

        /// <summary>
        /// This stub swaps the scene at once, while Unity finishes LoadScene in the next frame.
        /// Additive loads nothing and only raises sceneLoaded. The build index is kept from the
        /// previous scene and not taken from the call.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                GameObject.DestroySceneObjects();
                active = new Scene { sceneName = sceneName, index = active.index };
            }
            if (sceneLoaded != null)
            {
                sceneLoaded(active, mode);
            }
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            FramePump.Post(() =>
            {
                LoadScene(sceneName, mode);
                op.SetDone();
            });
            return op;
        }
    }
}
