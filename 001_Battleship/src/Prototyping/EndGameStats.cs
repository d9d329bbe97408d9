/*
 * Builds the end-of-game summary screen and records the outcome of the game. Show must run first.
 * It stores the game, writes the result and turn count, updates the local user's per-commander
 * stats for the game mode and saves them, then adds one comparison row per stat and stores the
 * score in the mission stats. Scores come from _CalculateScore, which sums four component scores
 * read from the stored game. SaveReplay later serializes that same stored game to a JSON file.
 */
using System;
using System.IO;
using Battleship.Data;
using Battleship.UI;
using FENLEREN.Debugging;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.Prototyping
{
    public class EndGameStats : MonoBehaviour
    {
        [SerializeField]
        private Text m_Result;
        [SerializeField]
        private Text m_Turns;

        [SerializeField]
        private GameObject m_GameStatPrefab;
        [SerializeField]
        private Transform m_Layout;

        /// <summary>
        /// Set by Show and read by the score helpers and SaveReplay, so neither works before Show
        /// has run.
        /// </summary>
        private Game m_Game;

        [SerializeField]
        private Button m_ReplayButton;

        public void Show(Game game)
        {
            m_Game = game;

            bool aWinner = false;
            // An empty winnerId means there is no winner, and m_Result keeps whatever text it
            // already had.
            if(game.winnerId != "")
            {
                m_Result.text = game.winnerId == game.GetLocalPlayer().playerId ? "You win!" : "You have lost";
                aWinner = true;
            }

            // Integer division halves the turn counter, so currentTurn 17 shows 8.
            m_Turns.text = "TURNS: " + (game.currentTurn/2).ToString();

            // MISSION STATS
            GamePlayer player = game.GetLocalPlayer();
            GamePlayer opponent = game.GetOpponentForPlayer(game.GetLocalPlayer().playerId);

            // Stats are tracked only when the player has a user, and they are kept per game mode
            // and per commander id.
            UserStats stats = player.User != null ? player.User.GetStats(game.GameModifiers.GameMode) : null;
            if (stats != null)
            {
                // This is an exact type comparison: only logic that is precisely AIPlayerLogic
                // counts as a local game, and any other type, subclasses included, counts as
                // multiplayer.
                if (opponent.Logic.GetType() == typeof(Battleship.GameLogic.Player.AIPlayerLogic))
                {
                    stats.Increment(player.commanderId, UserStats.EUserStat.LocalGamesPlayed);
                }
                else
                {
                    stats.Increment(player.commanderId, UserStats.EUserStat.MultiplayerGamesPlayed);
                }

                stats.Increment(player.commanderId, UserStats.EUserStat.GamesPlayed);
                if (aWinner)
                {
                    stats.Increment(player.commanderId, UserStats.EUserStat.GamesWon);
                    // FastestGame keeps the lowest halved turn count seen, and BestAccuracy below
                    // keeps the highest hit percentage.
                    stats.SetIfLower(player.commanderId, UserStats.EUserStat.FastestGame, game.currentTurn / 2);
                    if (opponent.Logic.GetType() == typeof(Battleship.GameLogic.Player.AIPlayerLogic))
                    {
                        stats.Increment(player.commanderId, UserStats.EUserStat.LocalGamesWon);
                    }
                    else
                    {
                        stats.Increment(player.commanderId, UserStats.EUserStat.MultiplayerGamesWon);
                    }
                }
                stats.SetIfHigher(player.commanderId, UserStats.EUserStat.BestAccuracy, player.PlayerStats.GetHitPercentage());
                player.User.Save();
            }

            int score = _CalculateScore(player);

            _CreateStat("Remaining ships", player.GetNumShips(), opponent.GetNumShips());
            _CreateStat("Remaining ship pieces", player.GetNumIntactCompartments(true), opponent.GetNumIntactCompartments(true));
            _CreateStat("Hit count", player.PlayerStats.Hits, opponent.PlayerStats.Hits);
            _CreateStat("Miss count", player.PlayerStats.Misses, opponent.PlayerStats.Misses);
            _CreateStat("Detect count", player.PlayerStats.Detects, opponent.PlayerStats.Detects);
            _CreateStat("Longest hit chain", player.PlayerStats.LongestChain, opponent.PlayerStats.LongestChain);
            _CreateStat("Accuracy", player.PlayerStats.GetHitPercentage().ToString() + "%", opponent.PlayerStats.GetHitPercentage().ToString() + "%");
            _CreateStat("SCORE", score, _CalculateScore(opponent));

            if (stats != null)
            {
                stats.SetIfHigher(player.commanderId, UserStats.EUserStat.BestScore, _CalculateScore(player));
            }

            player.missionStats.SetScore(score);

            // This second save persists BestScore, which is set after the save inside the stats
            // block.
            if (player.User != null)
            {
                player.User.Save();
            }
        }

        /// <summary>
        /// _CalculateScore casts the loop indices 0 to 3 onto these four values in order.
        /// </summary>
        enum EScoreStat
        {
            Bonus,
            Turns,
            Accuracy,
            ShipsDestroyed
        }

        /// <summary>
        /// Adds and logs the four component scores. For example, a winner in 10 turns with 40%
        /// accuracy who sank all five opponent ships scores 100 + 50 + 40 + 100 = 290.
        /// </summary>
        private int _CalculateScore(GamePlayer player)
        {
            int score = 0;

            for(int i = 0; i < 4; i++)
            {
                int value = _CalculateScoreForStat(player, (EScoreStat)i);
                M.LogF("EndGameStats", "player {0}: score for stat {1} is {2}", player.playerId, ((EScoreStat)i).ToString(), value);

                score += value;
            }

            return score;
        }

        private int _CalculateScoreForStat(GamePlayer player, EScoreStat stat)
        {
            switch(stat)
            {
                case EScoreStat.Bonus:
                    // The winner gets 100 and every other player gets 25, which includes both
                    // players when there is no winner.
                    return m_Game.winnerId == player.playerId ? 100 : 25;

                case EScoreStat.Turns:
                    if(m_Game.winnerId != player.playerId)
                    {
                        return 0;
                    }

                    // Scaled between 100 - 20
                    int numTurns = m_Game.currentTurn / 2;

                    // A winner scores 100 minus 5 per turn, so 10 turns give 50 and 16 give 20;
                    // past 16 turns the score stays at 20.
                    if(numTurns > 16)
                    {
                        return 20;
                    }
                    return 100 - 5*(numTurns);

                case EScoreStat.Accuracy:
                    return player.PlayerStats.GetHitPercentage();

                case EScoreStat.ShipsDestroyed:
                    GamePlayer opponent = m_Game.GetOpponentForPlayer(player.playerId);
                    // Each opponent ship gone from a fleet of five is worth 20, so 2 ships left
                    // gives 60.
                    return (5 - opponent.GetNumShips()) * 20; 
            }

            return 0;
        }

        private void _CreateStat(string description, string you, string opponent)
        {
            // Rows are added under m_Layout in call order, and the prefab must carry an
            // EndGameStat component.
            GameObject obj = GameObject.Instantiate(m_GameStatPrefab, m_Layout, false);
            EndGameStat stat = obj.GetComponent<EndGameStat>();

            stat.Show(description, you, opponent);
        }

        private void _CreateStat(string description, int you, int opponent)
        {
            _CreateStat(description, you.ToString(), opponent.ToString());
        }

        public void SaveReplay()
        {
            if (!Directory.Exists(Utils.GetDataPath()))
            {
                Directory.CreateDirectory(Utils.GetDataPath());
            }

            string type = "AI";
            // Only a stored logic type name equal to the remote logic class is labelled
            // Multiplayer; every other type is labelled AI.
            if (m_Game.GetOpponentForPlayer(m_Game.GetLocalPlayer().playerId).m_PlayerLogicType == "Battleship.GameLogic.Player.RemotePlayerLogic")
            {
                type = "Multiplayer";
            }

            string date = System.DateTime.Now.ToString("yyyy_MM_dd-HH_mm");
            // The name is the local time to the minute plus the type, appended directly to the
            // data path. WriteAllBytes replaces an existing file, so two saves of the same type
            // within one minute end up with the same name.
            string path = Utils.GetDataPath() + date + "-" + type + ".json";

            // TypeNameHandling.Auto writes type names where a runtime type differs from its
            // declared type, so polymorphic members can be restored when the file is read back.
            string json = JsonConvert.SerializeObject(m_Game, Formatting.Indented, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto
            });
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(json);

            File.WriteAllBytes(path, bytes);

            // Hiding the button prevents a second save from this screen.
            m_ReplayButton.gameObject.SetActive(false);
        }
    }
}
