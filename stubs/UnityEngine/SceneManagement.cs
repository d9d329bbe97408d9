// Stand-in for Unity's engine API: UnityEngine.SceneManagement. Scenes aren't written: loading one (in Single
// mode) destroys the root objects not kept by DontDestroyOnLoad and raises sceneLoaded, where the host builds
// the objects that scene holds.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int m_Handle;
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded => m_Handle != 0;
        public bool IsValid() => m_Handle != 0;
        /// <summary>
        /// Returns every root object, including DontDestroyOnLoad ones, whichever scene is asked;
        /// Unity returns only that scene's roots.
        /// </summary>
        public GameObject[] GetRootGameObjects() => GameObject.s_All.Where(g => g.transform.parent == null).ToArray();
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        static Scene s_Active = new Scene { m_Handle = 1, name = "Main", buildIndex = 0 };
        static int s_NextHandle = 2;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;
        /// <summary>
        /// Stays 1 after additive loads, unlike Unity, which counts every loaded scene.
        /// </summary>
        public static int sceneCount => 1;
        public static int sceneCountInBuildSettings => 1;
        public static Scene GetActiveScene() => s_Active;

        sealed class LoadOperation : AsyncOperation
        {
            internal string m_Name; internal LoadSceneMode m_Mode; internal int m_Frame = EngineLoop.FrameCount;
            internal override bool Poll()
            {
                m_Progress = 0.9f;
                if (!allowSceneActivation || EngineLoop.FrameCount <= m_Frame) return false;
                Load(m_Name, m_Mode);
                return true;
            }
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Load(sceneName, mode);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Load("Scene" + sceneBuildIndex, mode);
        /// <summary>Finishes at the start of a later frame, once allowSceneActivation is true.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => new LoadOperation { m_Name = sceneName, m_Mode = mode };
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync("Scene" + sceneBuildIndex, mode);
        /// <summary>
        /// The operation unloads nothing and raises no sceneUnloaded here.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName) => new AsyncOperation();

        static void Load(string name, LoadSceneMode mode)
        {
            var old = s_Active;
            // buildIndex is always 0, even for scenes loaded by build index.
            var scene = new Scene { m_Handle = s_NextHandle++, name = name, buildIndex = 0 };
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in GameObject.s_All.ToArray())
                    if (go.transform.parent == null && !go.m_DontDestroyOnLoad && !go.m_Destroyed) EngineLoop.DestroyNow(go);
                sceneUnloaded?.Invoke(old);
                s_Active = scene;
                activeSceneChanged?.Invoke(old, scene);
            }
            Debug.Log($"Scene loaded: {name}");
            sceneLoaded?.Invoke(scene, mode);
        }
    }
}
