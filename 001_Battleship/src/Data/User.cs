/*
 * Holds the player's profile: stars, per-mode stats, a missions JSON string, owned blueprints and
 * points, the equipped commander and arena, and settings. Init loads the JSON kept in PlayerPrefs
 * under "user_save" and hands it to UpdateUser, which either copies the saved fields in or applies
 * first-run defaults. Save writes the same JSON both locally and through GSMisc.SaveUserGS. The
 * SetEquiped, settings and missions setters call Save straight away, while IncrementStars and the
 * blueprint methods change only memory.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Battleship.Ranks;
using Battleship.GameSparks;
using FENLEREN.Utils;
using FENLEREN.Debugging;
using Battleship.Data.Descriptor;
using Battleship.Blueprints;
using Battleship.Missions;
using Battleship.UI;

namespace Battleship.Data
{
	[System.Serializable]
	public class User
	{
		[SerializeField]
		public string m_Id;

		[SerializeField]
		private Stats m_Stats;
		[SerializeField]
        private int m_Stars;
        [SerializeField]
        private int m_BlueprintPoints;

        /// <summary>
        /// A JSON string that is passed to the mission system rather than interpreted here.
        /// </summary>
        [SerializeField]
        private string m_Missions;
        [SerializeField]
        private List<Blueprint> m_Blueprints;

		[SerializeField]
		private string m_EquipedCommanderId;
        [SerializeField]
		private string m_EquipedArenaId;


        [SerializeField]
        private Settings m_GameSettings;//Saved locally

        [System.NonSerialized, Newtonsoft.Json.JsonIgnore]
        private Sprite m_Picture;

        [System.NonSerialized, Newtonsoft.Json.JsonIgnore]
        private Sprite m_FBPicture;

        internal void SetFBPicture(Sprite fbsprite)
        {
            m_FBPicture = fbsprite;
        }
        


        //Shared functions

        public int stars {
			get { return m_Stars; }
			set { m_Stars = value; }
		}

        /// <summary>
        /// Derived from stars on every read, not stored.
        /// </summary>
        public int rank {
            get { return RankSystem.GetRankFromStars(m_Stars, 0); }
        }
        
        /// <summary>
        /// The private setter together with JsonProperty lets JSON deserialization fill the value
        /// while other code can only read it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public int blueprintPoints {
            get { return m_BlueprintPoints; }
            private set { m_BlueprintPoints = value; }
        }

        public Stats stats {
			get { return m_Stats; }
			set { m_Stats = value; }
		}

        public string missions {
            get { return m_Missions; }
            set { m_Missions = value; }
        }

        [Newtonsoft.Json.JsonProperty]
        public List<Blueprint> blueprints
        {
            get { return m_Blueprints; }
            private set { m_Blueprints = value; }
        }

        /// <summary>
        /// Prefers the Facebook picture when one is set and the "use_facebook" pref is 1. Otherwise
        /// it loads the commander avatar the first time it is needed.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
		public Sprite picture {
			get {
                if (m_FBPicture != null && PlayerPrefsWrapper.GetInt("use_facebook", 0) == 1)
                {
                    return m_FBPicture;
                }

                if (m_Picture == null)
                {
                    _UpdateCommanderAvatar();
                }

                return m_Picture;
			}
		}

		public string equipedCommanderId {
			get { return m_EquipedCommanderId; }
			set {
                m_EquipedCommanderId = value;
            }
		}

		public string equipedArenaId {
			get { return m_EquipedArenaId; }
			set { m_EquipedArenaId = value; }
		}

		public Settings gameSettings {
			get { return m_GameSettings; }
			set { m_GameSettings = value; }
		}

		/// <summary>
		/// Raised whenever settings are replaced, whether from a save, first-run defaults or
		/// SetGameSettings.
		/// </summary>
		public event System.Action OnSettingsChanged;


		//Connected only
		public void Init()
		{
			_LoadLocalSave();
		}


		//LM-Only
		public void InitLMUser()
		{
			_CreateStats();
		}

		/// <summary>
		/// Uses the same TypeNameHandling setting as Save, so type information written on save is
		/// read back. An empty or missing string goes down UpdateUser's null path.
		/// </summary>
		private void _LoadLocalSave() {
			string userSave = PlayerPrefsWrapper.GetString("user_save", null);
			if (!string.IsNullOrEmpty(userSave)) {
				User save = Newtonsoft.Json.JsonConvert.DeserializeObject<User>(userSave, new Newtonsoft.Json.JsonSerializerSettings {
					TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto
				});
				UpdateUser(save);
			} else {
				M.Log("User", "user_save string was empty!");
				UpdateUser(null);
			}
		}

		/// <summary>
		/// The game mode value is used directly as the index into the two-slot Stats. A missing
		/// slot is created on demand, and m_Stats itself must already exist.
		/// </summary>
		public UserStats GetStats(EGameMode gameMode)
		{
			if (m_Stats[(int)gameMode] == null) {
				m_Stats[(int)gameMode] = new UserStats();
			}
			return m_Stats[(int)gameMode];
		}

        public int GetStatHighest(UserStats.EUserStat stat)
        {
			return m_Stats.GetHighest(stat);
        }

        public string GetKeyForHighest(UserStats.EUserStat stat)
        {
            return m_Stats.GetKeyForHighest(stat);
        }

        public int GetStatLowest(UserStats.EUserStat stat)
        {
			return m_Stats.GetLowest(stat);
        }

		public int GetStatTotal(UserStats.EUserStat stat)
        {
			return m_Stats.GetTotal(stat);
        }

		/// <summary>
		/// Serializes the whole object. Fields marked NonSerialized or JsonIgnore, such as the
		/// pictures, are left out.
		/// </summary>
		public void Save()
		{
			string userSave = Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.None, new Newtonsoft.Json.JsonSerializerSettings {
				TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto
			});
			M.Log("User", "Save: " + userSave);
			PlayerPrefsWrapper.SetString("user_save", userSave);

			GSMisc.SaveUserGS(userSave);
		}

		/// <summary>
		/// Produces the same JSON as Save, but neither stores nor sends it.
		/// </summary>
		public string GetSave()
		{
			string userSave = Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.None, new Newtonsoft.Json.JsonSerializerSettings {
				TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto
			});
			return userSave;
		}

		/// <summary>
		/// Replaces the stats only when they are null, empty or missing slot 0, and then fills both
		/// slots.
		/// </summary>
		private void _CreateStats()
		{
			if (m_Stats == null || m_Stats.Length == 0 || m_Stats[0] == null) {
                m_Stats = new Stats();
                for (int i = 0; i < 2; i++) {
    				m_Stats[i] = new UserStats();
                }
			}
		}

        /// <summary>
        /// Changes memory only. Save must be called for the change to persist.
        /// </summary>
        public void IncrementStars(int s)
        {
            M.Log("User", "IncrementStars: " +m_Stars + " " + s);
            m_Stars += s;
        }

		/// <summary>
		/// With a save, copies the fields, fires OnSettingsChanged, repairs missing stats and loads
		/// missions from the save. Without one, it applies first-run defaults only when stats and
		/// missions are both unset, and otherwise keeps the current state.
		/// </summary>
		public void UpdateUser( User save )
		{
			M.LogF("User", "UpdateUser {0}", save != null);
			if (save != null)
			{
				m_Stars = save.stars;
				m_Stats = save.stats;
				m_BlueprintPoints = save.blueprintPoints;
				m_Blueprints = save.blueprints;
                m_EquipedCommanderId = save.equipedCommanderId;
				m_EquipedArenaId = save.equipedArenaId;
				m_GameSettings = save.gameSettings;

				if( OnSettingsChanged != null )
				{
					OnSettingsChanged.Invoke();
				}

				if (m_Stats == null || m_Stats[0] == null)
				{
					M.Log("User", "Stats null - calling _CreateStats()");
					_CreateStats();
				}

                // The saved missions string goes to the mission system, and m_Missions is not
                // assigned here.
                MissionSystem.Instance.LoadMissions(save.missions);
			}
			else if (stats == null && m_Missions == null)
			{
                // First run: an English commander, a default arena, the first available language,
                // music and effects on, full volume and rumble on.
                M.Log("User", "first run of the game");

				_CreateStats();

                //pick the english commander
				m_EquipedCommanderId = "ENG";
				m_EquipedArenaId = "StraitofGibraltar";

				var speech = true;
				m_GameSettings = new Settings (I2.Loc.LocalizationManager.GetAllLanguages (true) [0], speech, true, 1f, 1f, true);

				if (OnSettingsChanged != null)
				{
					OnSettingsChanged.Invoke();
				}

				MissionSystem.Instance.LoadMissions( null );
			}




			// Guarantees a blueprint list, which the reward, purchase and ownership checks iterate
			// without a null check.
			if (m_Blueprints == null)
			{
				m_Blueprints = new List<Blueprint>();
			}

			_UpdateCommanderAvatar();
		}

		/// <summary>
		/// Loads the same default avatar for any equipped commander. It only requires that an id is
		/// set.
		/// </summary>
		private void _UpdateCommanderAvatar()
		{
			if (m_EquipedCommanderId != null) {
				m_Picture = UnityEngine.Object.Instantiate( ResourceManager.LoadDefaultCommanderAvatarTexture( "permanent" ) );
			}
		}

        /// <summary>
        /// True for any stored value, including an empty string, which _LoadLocalSave treats as no
        /// save.
        /// </summary>
        private bool _UserHasLocalSave()
        {
            return PlayerPrefsWrapper.GetString("user_save", null) != null;
        }

		/// <summary>
		/// Refreshes the avatar before saving, so the picture matches the new commander.
		/// </summary>
		public void SetEquipedCommander( string id )
		{
            m_EquipedCommanderId = id;
            _UpdateCommanderAvatar();
            Save();
		}

		public void SetEquipedArena(string id)
		{
			m_EquipedArenaId = id;
            Save();
		}

		/// <summary>
		/// Listeners are notified before the save is written.
		/// </summary>
		public void SetGameSettings( Settings settings )
		{
			m_GameSettings = settings;

			if( OnSettingsChanged != null )
			{
				OnSettingsChanged.Invoke();
			}

			Save();
		}

        public void UpdateMissions( string json )
        {
            m_Missions = json;
            Save();
        }

        /// <summary>
        /// Awards each blueprint in order, and always returns null.
        /// </summary>
        public object RewardBlueprintPieces( List<Blueprint> blueprints )
        {
            M.Log("User", "RewardBlueprintPieces: " + m_Blueprints.Count);

            for (int i = 0; i < blueprints.Count; ++i)
            {
                Blueprint bp = blueprints[i];
                _RewardBlueprint(bp);
            }
            return null;
        }

        /// <summary>
        /// A blueprint the user already owns is turned into its points value. A new one is added,
        /// and the unlock check result is only logged.
        /// </summary>
        private void _RewardBlueprint(Blueprint bp)
        {
            if (_PlayerHasBlueprint(bp.id))
            {
                M.Log("User", "GiveBlueprints: " + bp.id + " is duplicated.");
                m_BlueprintPoints += bp.points;
            }
            else
            {
                M.Log("User", "GiveBlueprints: " + bp.id + " added to list of blueprints.");
                m_Blueprints.Add(bp);
                var shipUnlocked = _IsShipUnlocked(bp);
                M.Log("User", "Is ship unlocked: " + bp.id + " " + shipUnlocked);
            }
        }

        /// <summary>
        /// The ship id is the first four characters of the blueprint id, so a shorter id throws.
        /// List.Contains compares blueprints through the Blueprint type's Equals.
        /// </summary>
        private bool _IsShipUnlocked(Blueprint blueprint)
        {
            var shipId = blueprint.id.Substring(0, 4);
            var bps = BlueprintSystem.GetShipBlueprints(shipId);
            foreach (var bp in bps)
            {
                if (!m_Blueprints.Contains(bp))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Succeeds only with enough points and when the blueprint is not already owned, so the
        /// award always takes the add branch. For example, 50 points and a cost of 30 leave 20.
        /// </summary>
        public bool BuyBlueprint(Blueprint bp)
        {
            if (m_BlueprintPoints >= bp.cost && !_PlayerHasBlueprint(bp.id))
            {
                m_BlueprintPoints -= bp.cost;
                _RewardBlueprint(bp);
                return true;
            }
            return false;
        }

        private bool _PlayerHasBlueprint( string bpId )
        {
            foreach (var bp in m_Blueprints)
            {
                if (bp.id == bpId)
                {
                    return true;
                }
            }
            return false;
        }

        public string Print()
        {
            return string.Format("stars: {0} stats: {1}", m_Stars, m_Stats.ToString());
        }
    }
}
