/*
 * Defines the concrete mission objectives, each deriving from MissionObjective and sharing its
 * inherited fields m_TargetValue, m_CurrentValue, m_Pool, m_Props and m_Rules. Each constructor
 * turns the difficulty pool into either a target count or a threshold written into the mission
 * properties, then builds its MissionRule array with GameFinishedRule first. After a game,
 * _UpdateProgress folds a MissionStats into m_CurrentValue in one of three ways: it adds a
 * per-game count, adds one per call, or overwrites the value with the latest game's figure.
 * ToString builds the player-facing text, mostly from localized format strings fetched through
 * Utils.GetTranslation.
 */
using System.Collections.Generic;
using System.Linq;
using Battleship.Data;
using UnityEngine;
using System;
using FENLEREN.Purchasing;
using Battleship.UI;
using FENLEREN;
using I2.Loc;

namespace Battleship.Missions
{
	public class PlayGamesInArenaMission : MissionObjective
	{
		public PlayGamesInArenaMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			const int kPerPool = 2;
			// The target grows by two per pool step: pool 0 gives 2 games, pool 1 gives 4 and pool
			// 3 gives 8.
			m_TargetValue = kPerPool + pool * kPerPool;

			// A non-empty arena in the incoming props is kept as is; only a null or empty one
			// triggers the random pick from unlocked arenas below.
			if (!string.IsNullOrEmpty (props.arena))
			{
				m_Props.arena = props.arena;
			}
			else
			{
				//Get all unlocked arenas, so player can play in them
				string[] arenas = Data.DataStore.ListPossibleArenas ();
				List<string> unlockedArenas = new List<string>();
				foreach (string arena in arenas) 
				{
					// Product ids are built as "arena_" plus the lowercased arena name, so an
					// arena named "XYZ" is looked up as "arena_xyz".
					string arenaMetadata = "arena_" + arena.ToLower ();
					ProductMetadata meta = IAPController.Instance.GetProductMetadata(arenaMetadata);

					// An arena counts as unlocked when it has no product metadata at all, so it is
					// not sold, or when IsOwned reports the product as owned.
					if (meta == null || IAPController.Instance.IsOwned(meta, false))
					unlockedArenas.Add (arena);
				}

				//Get a random arena from the unlocked arenas
				const string kDefaultArena = "CLA";
				// Seeding the choice with the default arena forces at least one random draw, and
				// the loop keeps drawing until the pick differs from it, so the mission never
				// targets that arena.
				string selectedArena = kDefaultArena;
				while (selectedArena == kDefaultArena) 
				{
					// The integer overload of UnityEngine.Random.Range excludes its upper bound,
					// so rand is a valid index from 0 to Count-1.
					int rand = UnityEngine.Random.Range (0, unlockedArenas.Count);
					selectedArena = unlockedArenas [rand];
				}
					
				m_Props.arena = selectedArena;
			}
					
			// The rules are built without arguments; the chosen arena is carried only in
			// m_Props.arena.
			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
				new MissionRule(new PlayInArenaRule())
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			// The stats are not read here; every call adds exactly one game.
			m_CurrentValue++;
		}

		public override string ToString ()
		{
			// The format string receives the target count as {0} and, as {1}, the localized arena
			// name looked up under "General/Arena/" plus the arena key.
			return string.Format((Utils.GetTranslation("Missions/Text/Mission20")), m_TargetValue.ToString(), Utils.GetTranslation ("General/Arena/" + m_Props.arena));
		}
	}

	public class WinGamesMission : MissionObjective
	{
		public WinGamesMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
            const int kPerPool = 2;
            // The target is 2 + 2*pool wins, so pool 2 asks for 6 wins.
            m_TargetValue = kPerPool + pool * kPerPool;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
				new MissionRule(new WinGamesRule())
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			// Each call counts one game; whatever MissionStats holds is ignored.
			m_CurrentValue++;
		}

		public override string ToString ()
		{
			return string.Format((Utils.GetTranslation("Missions/Text/Mission4")), m_TargetValue.ToString());
		}
	}

	public class WinGamesCOMMission : MissionObjective
	{
		public WinGamesCOMMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			const int kPerPool = 2;
			m_TargetValue = kPerPool + pool * kPerPool;

			// The opponent type is stored as the enum member's name string, "AI", in the same
			// string form that the matchmaking variant uses for "Remote".
			string opponentLogic = GamePlayer.ELogicType.AI.ToString ();
			m_Props.opponentType = opponentLogic;

			// This list adds PlayOppponentRule between the finish and win rules; the required
			// opponent type is the one just written to m_Props.
			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
				new MissionRule(new PlayOppponentRule()),
				new MissionRule(new WinGamesRule())
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			m_CurrentValue++;
		}

		public override string ToString ()
		{
			return string.Format((Utils.GetTranslation("Missions/Text/Mission5")), m_TargetValue.ToString());
		}
	}

	public class WinGamesMatchMakingMission : MissionObjective
	{
		public WinGamesMatchMakingMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			const int kPerPool = 2;
			m_TargetValue = kPerPool + pool * kPerPool;

			// Storing "Remote" as the opponent type is the only difference from the
			// computer-opponent variant above, apart from the text key.
			string opponentLogic = GamePlayer.ELogicType.Remote.ToString ();
			m_Props.opponentType = opponentLogic;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
				new MissionRule(new PlayOppponentRule()),
				new MissionRule(new WinGamesRule())
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			m_CurrentValue++;
		}

		public override string ToString ()
		{
			return string.Format((Utils.GetTranslation("Missions/Text/Mission6")), m_TargetValue.ToString());
		}

	}

	public class WinGamesLessTurnsMission : MissionObjective
	{
		public WinGamesLessTurnsMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			//A little different from the rest. This mission only has one objective because win rate is difficult to predict
			m_TargetValue = 1;

			//Set the max turns obtained from the pool
			const int kPerPool = 2;
			const int kDefaultNumTurns = 26;
			// A bigger pool allows fewer turns: pool 0 gives 26, pool 1 gives 24 and pool 3 gives
			// 20 turns.
			int maxTurns = kDefaultNumTurns - pool * kPerPool;
			m_Props.maxTurns = maxTurns;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
				new MissionRule(new TurnsTakenLessThanRule()),
				new MissionRule(new WinGamesRule())
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			m_CurrentValue++;
		}

		public override string ToString ()
		{
			// German takes "n" as the plural suffix and every other language takes "s"; the suffix
			// is inserted only when the target is above 1, otherwise an empty string is passed.
			string plural = "s";
			if (LocalizationManager.CurrentLanguageCode == "de")
			plural = "n";

			// Format slots are {0} target count, {1} plural suffix and {2} the maximum turns
			// stored in the props.
			return string.Format((Utils.GetTranslation("Missions/Text/Mission7")), m_TargetValue.ToString (), m_TargetValue > 1 ? plural : "", m_Props.maxTurns.ToString());
		}
	}

	public class WinGamesGreaterAccuracyMission : MissionObjective
	{
		public WinGamesGreaterAccuracyMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			//A little different from the rest. This mission only has one objective because win rate is difficult to predict
			m_TargetValue = 1;

			//Set the min accuracy obtained from the pool
			int minAccuracy = 25 + pool * 10;
			m_Props.minAccuracy = minAccuracy;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
				new MissionRule(new AccuracyGreaterThanRule()),
				new MissionRule(new WinGamesRule())
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			m_CurrentValue++;
		}

		public override string ToString ()
		{
			string plural = "s";
			// The plural suffix is chosen the same way as in the fewer-turns mission, by the
			// current language code.
			if (LocalizationManager.CurrentLanguageCode == "de")
				plural = "n";

			// Format slots are {0} target count, {1} plural suffix and {2} the minimum accuracy.
			return string.Format((Utils.GetTranslation("Missions/Text/Mission8")), m_TargetValue.ToString (), m_TargetValue > 1 ? plural : "", m_Props.minAccuracy.ToString());
		}
	}

	public class HitShipsMission : MissionObjective
	{
		public HitShipsMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
            const int kPerPool = 15;
            const int kStart = 15;
            // Pool 0 asks for 15 hits and pool 2 for 45.
            m_TargetValue = kStart + kPerPool * pool;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			// Adds the number of entries in the game's hit collection, so progress accumulates
			// across games.
			m_CurrentValue += stats.shipsHit.Count;
		}

		public override string ToString ()
		{
			return string.Format((Utils.GetTranslation("Missions/Text/Mission9")), m_TargetValue.ToString());
		}
	}

	public class HitShipsWithBombMission : MissionObjective
	{
		public HitShipsWithBombMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			const int kPerPool = 20;
			const int kStart = 20;
			// Pool 0 asks for 20 bomb hits and pool 1 for 40.
			m_TargetValue = kStart + kPerPool * pool;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			// The key check avoids a KeyNotFoundException for games in which no ship was hit by
			// the Bomb; such games add nothing.
			if (stats.shipsHitByAbility.ContainsKey(GamePlayer.EState.Bomb))
				m_CurrentValue += stats.shipsHitByAbility [GamePlayer.EState.Bomb].Count;
		}

		public override string ToString ()
		{
			// This text is built in English directly rather than fetched through
			// Utils.GetTranslation.
			return "Hit " + m_TargetValue.ToString() + " ships using the Bomb";
		}
	}

	public class DetectShipsMission : MissionObjective
	{
		public DetectShipsMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
            const int kPerPool = 15;
            const int kStart = 15;
            m_TargetValue = kStart + kPerPool * pool;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			// shipsDetected is a plain number that is added directly, unlike the hit and destroy
			// collections whose Count is used.
			m_CurrentValue += stats.shipsDetected;
		}

		public override string ToString ()
		{
			return "Detect " + m_TargetValue.ToString() + " ships using the Sonar";
		}
	}

	public class DestroyShipsMission : MissionObjective
	{
		public DestroyShipsMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			const int kPerPool = 10;
			const int kStart = 10;
			// Pool 0 asks for 10 destroyed ships and pool 2 for 30.
			m_TargetValue = kStart + kPerPool * pool;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			m_CurrentValue += stats.shipsDestroyed.Count;
		}

		public override string ToString ()
		{
			return string.Format((Utils.GetTranslation("Missions/Text/Mission10")), m_TargetValue.ToString());
		}
	}

	public class DestroyShipsWithBombMission : MissionObjective
	{
		public DestroyShipsWithBombMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			const int kPerPool = 5;
			const int kStart = 5;
			m_TargetValue = kStart + kPerPool * pool;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			// As with bomb hits, a missing Bomb entry means the game contributes zero.
			if (stats.shipsDestroyedByAbility.ContainsKey(GamePlayer.EState.Bomb))
				m_CurrentValue += stats.shipsDestroyedByAbility [GamePlayer.EState.Bomb].Count;
		}

		public override string ToString ()
		{
			return "Destroy " + m_TargetValue.ToString() + " ships with the Bomb";
		}
	}

	public class PlaceMinesMission : MissionObjective
	{
		public PlaceMinesMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			const int kPerPool = 5;
			const int kStart = 5;
			// Pool 0 asks for 5 mines and pool 1 for 10.
			m_TargetValue = kStart + kPerPool * pool;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			m_CurrentValue += stats.minesPlaced;
		}

		public override string ToString ()
		{
			return "Place " + m_TargetValue.ToString () + " Mines";
		}

	}
	public class PlaceMinesSuccessfulMission: MissionObjective
	{
		public PlaceMinesSuccessfulMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			const int kPerPool = 3;
			const int kStart = 3;
			// Pool 0 asks for 3 successful mines and pool 2 for 9.
			m_TargetValue = kStart + kPerPool * pool;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			// Only mines the stats mark as successful are counted, not every mine placed.
			m_CurrentValue += stats.minesPlacedSucessful;
		}

		public override string ToString ()
		{
			return "Place " + m_TargetValue.ToString () + " successful Mines";
		}
	}
	public class FireCellsMission : MissionObjective
	{
		public FireCellsMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
            const int kPerPool = 90;
            const int kStart = 90;
            // Pool 1 asks for 180 fired cells and pool 2 for 270.
            m_TargetValue = kStart + kPerPool * pool;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			m_CurrentValue += stats.numCellsFired;
		}

		public override string ToString ()
		{
			return string.Format(Utils.GetTranslation("Missions/Text/Mission11"), m_TargetValue.ToString());
		}
	}

	public class UseSonarMission : MissionObjective
	{
		public UseSonarMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
            const int kPerPool = 100;
            const int kStart = 100;
            // The target runs in steps of 100, so pool 1 gives 200 uses.
            m_TargetValue = kStart + kPerPool * pool;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			m_CurrentValue += stats.numSonarsUsed;
		}

		public override string ToString ()
		{
			return "User Sonar " + m_TargetValue.ToString() + " times";
		}
	}

	public class UseBombMission : MissionObjective
	{
		public UseBombMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			const int kPerPool = 8;
			const int kStart = 8;
			// Pool 0 asks for 8 bomb uses and pool 2 for 24.
			m_TargetValue = kStart + kPerPool * pool;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			m_CurrentValue += stats.numBombsUsed;
		}

		public override string ToString ()
		{
			return "Use Bombs " + m_TargetValue.ToString() + " times";
		}
	}

	public class HitMoreInTurnMission : MissionObjective
	{
		public HitMoreInTurnMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			m_TargetValue = 1;
			// The pool is clamped to 0..1 and written back to m_Pool so that the stored difficulty
			// matches the threshold used; for example, pool 5 becomes 1.
			pool = Mathf.Clamp (pool, 0, 1);  //Clamp to 2 difficulties
			m_Pool = pool;

			const int kMinStreak = 2;
			//Set target
			props.minStreak = kMinStreak + pool;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
				new MissionRule(new MadeStreakRule())
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			// This overwrites instead of adding: the value becomes the best single-turn hit count
			// of the latest game, not a running total.
			m_CurrentValue = stats.highestHitsInTurn;
		}

		public override string ToString ()
		{
			// The text shows the required streak from the props, not m_TargetValue.
			return string.Format((Utils.GetTranslation("Missions/Text/Mission12")), m_Props.minStreak.ToString());
		}
	}

	public class GetTotalEnergyMission : MissionObjective
	{
		public GetTotalEnergyMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
            const int kPerPool = 50;
            const int kStart = 50;
            // Pool 0 asks for 50 energy and pool 2 for 150.
            m_TargetValue = kStart + kPerPool * pool;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			m_CurrentValue += stats.totalEnergyGained;
		}

		public override string ToString ()
		{
			return "Get a total of " + m_TargetValue.ToString () + " energy";
		}
	}

	public class CollectTotalScoreMission : MissionObjective
	{
		public CollectTotalScoreMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
            const int kPerPool = 600;
            const int kStart = 600;
            // Pool 1 asks for a total score of 1200 across games.
            m_TargetValue = kStart + kPerPool * pool;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			m_CurrentValue += stats.score;
		}

		public override string ToString ()
		{
			return string.Format((Utils.GetTranslation("Missions/Text/Mission13")), m_TargetValue.ToString());
		}
	}

	public class CollectScoreMatchMission : MissionObjective
	{
		public CollectScoreMatchMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			//A little different from the rest. This mission only has one objective because win rate is difficult to predict
			m_TargetValue = 1;
			int minScore = 250;

			// The explicit table maps 0 to 250, 1 to 270 and 2 to 300; any other pool, including
			// negative values or values above 2, falls back to 250.
			switch(pool)
			{
				case 0: minScore = 250;	break;
				case 1: minScore = 270;	break;
				case 2: minScore = 300; break;
				default: minScore = 250; break;
			}

			// The minimum score threshold lives only in the props; the GainedScoreRule instance is
			// built without arguments.
			props.minScore = minScore;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
				new MissionRule(new GainedScoreRule())
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			// This overwrites the value with the latest game's score rather than accumulating it,
			// unlike the total-score mission.
			m_CurrentValue = stats.score;
		}

		public override string ToString ()
		{
			return string.Format((Utils.GetTranslation("Missions/Text/Mission14")), m_Props.minScore.ToString());
		}
	}

	public class MissMission : MissionObjective
	{
		public MissMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			const int kPerPool = 60;
			const int kStart = 60;
			// Pool 0 asks for 60 misses and pool 1 for 120.
			m_TargetValue = kStart + kPerPool * pool;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			m_CurrentValue += stats.shotsMiss;
		}

		public override string ToString ()
		{
			return string.Format((Utils.GetTranslation("Missions/Text/Mission15")), m_TargetValue.ToString());
		}
	}
	public class FirstShotCountMission : MissionObjective
	{
		public FirstShotCountMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			// The pool is clamped to 1..2, so the target 2*pool is 2 or 4; pool 0 becomes 1 rather
			// than producing a target of 0.
			pool = Mathf.Clamp (pool, 1, 2);  //Clamp to 2 difficulties
			m_Pool = pool;

			const int kPerPool = 2;
			m_TargetValue = pool * kPerPool;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			// Counts one game for each game in which the first shot hit.
			if (stats.hitFirstShot)
				m_CurrentValue++;
		}

		public override string ToString ()
		{
			return string.Format((Utils.GetTranslation("Missions/Text/Mission17")), m_TargetValue.ToString());
		}
	}

	public class FirstBloodMission : MissionObjective
	{
		public FirstBloodMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			const int kPerPool = 2;
			const int kStart = 2;
			// Pool 0 asks for 2 first-blood games and pool 2 for 6.
			m_TargetValue = kStart + kPerPool * pool;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
			};
		}

        protected override void _UpdateProgress (MissionStats stats)
        {
			if (stats.hasFirstBlood)
				m_CurrentValue++;
		}

		public override string ToString ()
		{
			return string.Format((Utils.GetTranslation("Missions/Text/Mission18")), m_TargetValue.ToString());
		}
	}

	public class WinGamesInRowMission : MissionObjective
	{
		public WinGamesInRowMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			const int start = 1;
			// The pool is clamped to 1..2, so the target 1 + pool is 2 or 3 wins in a row.
			pool = Mathf.Clamp (pool, 1, 2);  //Clamp to 2 difficulties
			m_Pool = pool;
			m_TargetValue = start + pool;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			// This acts as a streak counter: any game not won resets it to 0, so win, win, loss,
			// win leaves it at 1.
			if (stats.playerWin)
				m_CurrentValue++;
			else
				m_CurrentValue = 0;
		}

		public override string ToString ()
		{
			return string.Format((Utils.GetTranslation("Missions/Text/Mission21" )), m_TargetValue.ToString());
		}
	}

    public class WinGameIntactShipMission : MissionObjective
	{
		/// <summary>
		/// The ship count is kept on the instance because ToString needs it to pick the singular or
		/// plural text.
		/// </summary>
		int m_NumShips;

		public WinGameIntactShipMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			//A little different from the rest. This mission only has one objective because win rate is difficult to predict
			m_TargetValue = 1;
			// Pool 0 or 1 requires 1 intact ship; pool 2 or more requires 2.
			m_NumShips = pool < 2 ? 1 : 2;
			props.minIntactShips = m_NumShips;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
				new MissionRule(new WinGameIntactShipRule()),
				new MissionRule(new WinGamesRule())
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			m_CurrentValue++;
		}

		public override string ToString ()
		{
			// Counts below 2 use the singular text key and other counts use the plural key.
			if (m_NumShips < 2)
				return string.Format((Utils.GetTranslation("Missions/Text/Mission22")), m_NumShips.ToString ());
			else
				return string.Format(Utils.GetTranslation("Missions/Text/Mission23"), m_NumShips.ToString());
		}
	}

	public class DestroyEntireShipMission : MissionObjective
	{
		int m_NumShips;

		public DestroyEntireShipMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			m_TargetValue = 1;
			// The same pool mapping as for intact ships: 1 ship below pool 2, otherwise 2 ships
			// destroyed in one turn.
			m_NumShips = pool < 2 ? 1 : 2;
			props.destroyedShipsInOneTurn = m_NumShips;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
				new MissionRule(new DestroyedShipsInOneTurnRule())
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			m_CurrentValue++;
		}

		public override string ToString ()
		{
			// The text key is chosen by ship count in the same way, singular for 1 ship.
			if (m_NumShips < 2)
				return string.Format((Utils.GetTranslation("Missions/Text/Mission24")), m_NumShips.ToString ());
			else
				return string.Format((Utils.GetTranslation("Missions/Text/Mission25")), m_NumShips.ToString ());
		}
	}
	public class WinGameLessMissesMission : MissionObjective
	{
		/// <summary>
		/// The miss limit is kept on the instance so that ToString can show it.
		/// </summary>
		int m_MaxMisses;

		public WinGameLessMissesMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			//A little different from the rest. This mission only has one objective because win rate is difficult to predict
			m_TargetValue = 1;

			const int kPerPool = 4;
			const int kDefaultValue = 20;
			// A bigger pool allows fewer misses: pool 0 gives 20, pool 2 gives 12 and pool 4 gives
			// 4.
			m_MaxMisses = kDefaultValue - pool * kPerPool;
			props.maxMisses = m_MaxMisses;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
				new MissionRule(new LessThanMissesRules())
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			m_CurrentValue++;
		}

		public override string ToString ()
		{
			return string.Format((Utils.GetTranslation("Missions/Text/Mission26")), m_MaxMisses.ToString ());
		}
	}
	public class PlayTimeMission : MissionObjective
	{
		/// <summary>
		/// Holds the seconds not yet converted into whole minutes, carried across calls.
		/// </summary>
		private float m_CurrValFloat;
        public PlayTimeMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			const int kPerPool = 30;
			const int kStart = 30;
			// The target is counted in minutes, 30 + 30*pool, so pool 1 asks for 60 minutes.
			m_TargetValue = kStart + kPerPool * pool;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			m_CurrValFloat += stats.timePlayedSeconds;

			// The cast binds before the division, so the seconds are floored and then divided by
			// 60 as integers; for example, 150.7 s gives 2 minutes.
			int newValTime = (int)m_CurrValFloat / 60;
			// Only the whole minutes are removed, so 150.7 − 120 leaves 30.7 s to be added to the
			// next game's time.
			m_CurrValFloat -= newValTime * 60;
			m_CurrentValue += newValTime;			
		}

		public override string ToString ()
		{
			return string.Format((Utils.GetTranslation("Missions/Text/Mission27")), m_TargetValue.ToString());
		}
	}

	public class HitAfterDestroyMission : MissionObjective
	{
		public HitAfterDestroyMission(EMission key, int pool, MissionPropertiesWrapper props , int savedValue = 0) : base (key, pool, props, savedValue)
		{
			// The difficulty is fixed at 1 whatever pool was passed in.
			m_Pool = 1;

			m_TargetValue = 1;

			m_Rules = new MissionRule[]
			{
				new MissionRule(new GameFinishedRule()),
				new MissionRule(new HitShipAfterDestroyRule())
			};
		}

		protected override void _UpdateProgress (MissionStats stats)
		{
			m_CurrentValue++;
		}

		public override string ToString ()
		{
			// No arguments are passed, so the translated text is used without any substitution.
			return string.Format ((Utils.GetTranslation("Missions/Text/Mission28"))
				, new object[] { });
		}
	}
}
