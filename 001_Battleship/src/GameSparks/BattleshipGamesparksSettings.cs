/*
 * Stores named credential pairs in a ScriptableObject asset and exposes it as a lazily created
 * singleton. Lookups scan the pairs by name. Additions either overwrite the secret of an entry
 * with the same name or append a new entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Battleship.GameSparks
{
	public class BattleshipGamesparksSettings : ScriptableObject
	{
		#region Singleton

		static BattleshipGamesparksSettings s_Instance;

		/// <summary>
		/// Gets the singleton instance of BattleshipGamesparksSettings.
		/// </summary>
		public static BattleshipGamesparksSettings Instance
		{
			get
			{
				if (s_Instance == null)
				{
					// Loads the asset by its Resources path on first access. If no asset is found,
					// an empty in-memory instance is created instead, so Instance does not return
					// null even though that instance holds no loaded credentials.
					s_Instance = Resources.Load(assetName) as BattleshipGamesparksSettings;
					if (s_Instance == null)
					{
						s_Instance = CreateInstance<BattleshipGamesparksSettings>();
					}
				}
				return s_Instance;
			}
		}

		#endregion

		#region Fields

		[SerializeField] SGSCredentials[] m_Credentials;

		const string assetName = "GS/BattleshipGamesparksSettings";

		#endregion

		#region Serializable classes

		[System.Serializable] public class SGSCredentials
		{
			public string name;
			public string secret;

			public SGSCredentials(string name = "", string secret = "")
			{
				this.name = name;
				this.secret = secret;
			}
		}

		#endregion
		#region Public methods

        public SGSCredentials GetCredentials(string name)
        {
            // Linear scan in which the first entry whose name matches exactly wins. With no match,
            // an error is logged and a fresh pair with empty name and secret is returned rather
            // than null.
            for(int i = 0; i < m_Credentials.Length; i++)
            {
                if(m_Credentials[i].name == name)
                {
                    return m_Credentials[i];
                }
            }
            FENLEREN.Debugging.M.LogError("GS.BattleshipGamesparksSettings", "Credentials " + name + " do not exist.");
            return new SGSCredentials("","");
        }

        public void AddCredentials(SGSCredentials gsCredentials)
        {
            List<SGSCredentials> creds;
            // Copies the array into a list so it can grow; a null or empty array starts from an
            // empty list.
            if (m_Credentials != null && m_Credentials.Length > 0)
            {
                creds = new List<SGSCredentials>(m_Credentials);
            }
            else
            {
                creds = new List<SGSCredentials>();
            }

            for (int i = 0; i < creds.Count; i++)
            {
                // Names act as unique keys: a matching entry keeps its object and only its secret
                // is replaced, and the array is rebuilt from the list before the early return.
                if (creds[i].name == gsCredentials.name)
                {
                    creds[i].secret = gsCredentials.secret;
                    m_Credentials = creds.ToArray();
                    return;
                }
            }

            creds.Add(gsCredentials);
            m_Credentials = creds.ToArray();    
        }

		#endregion
	}
}
