using UnityEngine;

namespace FENLEREN.Utils
{
    /// <summary>
    /// ScriptableObject with one shared instance: the asset named after T in Resources, or an empty
    /// instance when there is no such asset.
    /// </summary>
    public class ScriptableSingleton<T> : ScriptableObject where T : ScriptableObject
    {
        private static T s_Instance;

        public static T Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = Resources.Load<T>(typeof(T).Name);
                    if (s_Instance == null)
                    {
                        s_Instance = CreateInstance<T>();
                    }
                }
                return s_Instance;
            }
        }
    }
}
