using Newtonsoft.Json;
using UnityEngine;

namespace FENLEREN.Utils
{
    /// <summary>
    /// Keeps an object as JSON in one PlayerPrefs string key.
    /// </summary>
    public static class PlayerPrefsSerializer
    {
        public static void Save<T>(string key, T value)
        {
            PlayerPrefsWrapper.SetString(key, JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// A missing key gives default(T).
        /// </summary>
        public static T Load<T>(string key)
        {
            if (!PlayerPrefs.HasKey(key))
                return default(T);

            return JsonConvert.DeserializeObject<T>(PlayerPrefs.GetString(key, ""));
        }
    }
}
