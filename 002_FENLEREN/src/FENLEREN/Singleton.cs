using UnityEngine;

namespace FENLEREN
{
    /// <summary>
    /// Base of the one-per-app components. Instance returns the scene's object of type T, or creates
    /// one (kept across scene loads) when the scene has none. While the application quits it returns
    /// null, so teardown code must check it.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T s_Instance;
        private static bool s_Quitting;

        static Singleton()
        {
            Application.quitting += _OnApplicationQuitting;
        }

        public static T Instance
        {
            get
            {
                if (s_Quitting)
                    return null;

                if (s_Instance == null)
                {
                    s_Instance = FindObjectOfType<T>();
                    if (s_Instance == null)
                    {
                        GameObject go = new GameObject(typeof(T).Name);
                        DontDestroyOnLoad(go);
                        s_Instance = go.AddComponent<T>();
                    }
                }
                return s_Instance;
            }
        }

        private static void _OnApplicationQuitting()
        {
            s_Quitting = true;
        }
    }
}
