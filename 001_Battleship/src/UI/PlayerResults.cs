/*
 * Drives one player's column on the end-of-game results screen. Init must run first: it picks
 * winner or loser backgrounds and records the local player's stats, achievements and an analytics
 * event. It also loads the commander art and name and builds the stat rows, storing the score and
 * its label. FlagWinner then shows the victory elements and counts the score up with sounds.
 * Cleanup cancels that tween and destroys the rows so the object can be initialised again for
 * another game.
 */
using Battleship.Audio;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Battleship.Data;
using Battleship.GameLogic.Player;
using Battleship.Prototyping;
using Battleship.GameSparks;
using FENLEREN.Analytics;

using UnityEngine.UI.Extensions;
using Battleship.UI;

namespace Battleship.UI
{
    // controller for the row in the game results screen pertaining to the various player stats.
    public class PlayerResults : MonoBehaviour
    {
        /// <summary>
        /// Set only while Init builds the Score row; the count-up animation reads it.
        /// </summary>
        int m_Score;
        TextMeshProUGUI m_ScoreLabel;

        [SerializeField]
        TextMeshProUGUI m_PlayerCommanderName = null;

        [SerializeField]
        Image m_CommanderAvatar = null;

        [SerializeField]
        Transform m_ResultsBg = null;

        [SerializeField]
        Transform m_ResultsTable = null;

        [SerializeField]
        Transform m_TableEntryPrefab = null;


        [SerializeField]
        Sprite m_PlayerResultsBgSprite = null;

        [SerializeField]
        Sprite m_PlayerResultsHeaderSprite = null;

        [SerializeField]
        Transform[] m_VictoryElements = null;

        Game m_Game;
        GamePlayer m_Player;
        bool m_IsLocalPlayer;
        bool m_IsWinner;
        /// <summary>
        /// Holds the running count-up or, once that finishes for a winner, the font bounce, so a
        /// cancel stops whichever one is live.
        /// </summary>
        LTDescr m_ScoreTween;
        /// <summary>
        /// The prefab's own sprites are captured once, on the first Init, so a loser shown after a
        /// winner on the same reused object gets the defaults back.
        /// </summary>
        bool m_DefaultSpritesStored;
        Sprite m_DefaultBgSprite;
        Sprite m_DefaultHeaderSprite;

        public int Score { get { return m_Score;  } }



        public void Init(Game game, GamePlayer player)
        {
            m_Game = game;
            m_Player = player;
            m_IsLocalPlayer = game.GetLocalPlayer().playerId == player.playerId;
            m_IsWinner = game.winnerId == player.playerId;

            var bgImage = m_ResultsBg.GetComponent<Image>();
            var headerImage = m_ResultsBg.GetChild(0).GetComponent<Image>();
            if (!m_DefaultSpritesStored) {
                m_DefaultBgSprite = bgImage.sprite;
                m_DefaultHeaderSprite = headerImage.sprite;
                m_DefaultSpritesStored = true;
            }

            if (m_IsWinner) {
                bgImage.sprite = m_PlayerResultsBgSprite;
                headerImage.sprite = m_PlayerResultsHeaderSprite;
            } else {
                bgImage.sprite = m_DefaultBgSprite;
                headerImage.sprite = m_DefaultHeaderSprite;
                // Victory elements are hidden for losers here and shown for winners only in
                // FlagWinner.
                foreach (var winElements in m_VictoryElements) {
                    winElements.gameObject.SetActive(false);
                }
            }

            if (m_IsLocalPlayer)
            {
                // Persistent stats and analytics are recorded only from the local player's column.
                CalculateStats(m_IsWinner);

                // Difficulty is logged only for solo games or games whose opponent info has
                // IsFakeMPMatch set; otherwise -1 is cast to the enum, and its name lookup then
                // yields the text -1.
                var aiDiff = (m_Game.GameModifiers.Variation == EVariation.Solo || (m_Game.OpponentInfo != null && m_Game.OpponentInfo.IsFakeMPMatch)) ? (int) m_Game.GameModifiers.AIDiff : -1;
                var gameOutcomeString = m_Game.winnerId == m_Game.GetLocalPlayer().playerId ? "Won" : "Lost";

                AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("GameCompleted")
                    .AddParameter("Variation", m_Game.GameModifiers.Variation.ToString())
                    .AddParameter("Mode", m_Game.GameModifiers.GameMode.ToString())
                    .AddParameter("Arena", m_Game.GetLocalPlayer().ArenaDescId)
                    .AddParameter("Commander", m_Game.GetLocalPlayer().commanderId)
                    .AddParameter("Difficulty", ((AIPlayerLogic.EAIDifficulty)aiDiff).ToString())
                    .AddParameter("Outcome", gameOutcomeString)
                    .AddParameter("Score", _CalculateScore(player))
                );
            }

            // Load commander texture
            // Commander win/lose variant
            var texture = ResourceManager.LoadCommanderTexture(
                    (m_Player.commanderId + "_" + (m_IsWinner? "WIN" : "LOSE")), m_Player.commanderId, "ingame"
            );

            // The sprite key is the commander id plus _WIN or _LOSE, with the plain id and ingame
            // passed as the other arguments.
            m_CommanderAvatar.sprite = texture;

            // Load commander name
            // Label index lookup has potential to break
            m_PlayerCommanderName.text = Utils.GetTranslation("General/Commander/" + player.commanderId.ToUpper(), false);

            // Every stat index below Max gets one row except Win; _GetStatsString runs for each
            // index, including Score, because that call is what stores m_Score.
            for (int i = 0; i < (int)EResultStats.Max; i++)
            {
                var statString = _GetStatsString(player, (EResultStats)i);
                // setting score style
                if (i == (int)EResultStats.Score)
                {
                    // A blank half-height spacer row goes above the score, then the score row
                    // itself at font size 65 and 1.5 times the height, starting at 0 for the
                    // count-up.
                    _InsertEntry("", 50, 0.5f);
                    m_ScoreLabel = _InsertEntry(entryText: "0", fontMaxSize: 65, entryScaleWeight: 1.5f);
                }
                else if (i!=(int)EResultStats.Win) // * IMPORTANT * this assumes the Win stat in not displayed
                {
                    _InsertEntry(statString, 50);
                }
            }
        }

        /// <summary>
        /// Call after Init, since the animation needs the score and the score label that Init sets.
        /// </summary>
        public void FlagWinner() {

            if (m_IsWinner) {
                foreach (var winElements in m_VictoryElements) {
                    winElements.gameObject.SetActive(true);
                }
            }
            _AnimateScore();
        }

        string _GetStatsString(GamePlayer player, EResultStats stat)
        {
            string statString = "";

            switch (stat)
            {
                case EResultStats.ShipsDestroyed:
                    // Shown out of five, e.g. 3 sunk reads 3/5.
                    statString = player.PlayerStats.ShipsDestroyed + "/5";
                    break;
                case EResultStats.Shots:
                    statString = player.PlayerStats.Shots.ToString();
                    break;
                case EResultStats.Hits:
                    statString = player.PlayerStats.Hits.ToString();
                    break;
                case EResultStats.Misses:
                    statString = player.PlayerStats.Misses.ToString();
                    break;
                case EResultStats.Accuracy:
                    statString = player.PlayerStats.GetHitPercentage() + "%";
                    break;
                case EResultStats.HitStreak:
                    statString = player.PlayerStats.LongestChain.ToString();
                    break;
                case EResultStats.Score:
                    var score = _CalculateScore(player);
                    // The score is recomputed here, logging each part again, and cached for the
                    // animation.
                    m_Score = score;
                    statString = score.ToString();
                    break;
                default:
                    break;
            }

            return statString;
        }

        // Cleanup for pooling function  - empty out the results table (whacky UI elements clean-up)
        public void Cleanup()                                                                                                     
        {
            // Cancelling first writes the final score and resets colour and autosizing before the
            // rows, including the score label, are destroyed.
            _CancelScoreTween();
            // Destroy takes effect at the end of the frame, so removing children while enumerating
            // the transform does not disturb the loop.
            foreach (Transform entry in m_ResultsTable)
            {
                Destroy(entry.gameObject);
            }
        }

        TextMeshProUGUI _InsertEntry(string entryText = "", float fontMaxSize = 50, float entryScaleWeight = 1f)
        {
            Transform newEntry = Instantiate(m_TableEntryPrefab, m_ResultsTable);
            TextMeshProUGUI newText = newEntry.GetComponentInChildren<TextMeshProUGUI>();
            newText.text = entryText;
            newText.fontSizeMax = fontMaxSize;
            // The local player's column aligns right and the other column aligns left.
            newText.alignment = m_IsLocalPlayer ? TextAlignmentOptions.BottomRight : TextAlignmentOptions.BottomLeft;
            
            // Text starts as fully transparent white.
            newText.color = new Color(1,1,1,0);

            var layoutElement = newEntry.GetComponent<LayoutElement>();
            // The weight scales the prefab's preferred height, e.g. a weight of 1.5 turns 40 into
            // 60.
            layoutElement.preferredHeight = layoutElement.preferredHeight * entryScaleWeight;

            return newText;
        }

        /// <summary>
        /// Sums the per-stat scores for every index below NumStats. For example, with the four
        /// cases below counted, a winner on turn 21 with 40 percent accuracy who sank all five
        /// ships gets 100 + 50 + 40 + 100 = 290.
        /// </summary>
        int _CalculateScore(GamePlayer player)
        {
            int sum = 0;

            // * IMPORTANT * change range length if stat counts change
            for (int i = 0; i < (int)EScoreStat.NumStats; i++)
            {
                int statScore = _CalculateScoreForStat(player, (EScoreStat)i);
                FENLEREN.Debugging.M.LogF("EndGameStats", "player {0}: score for stat {1} is {2}", new object[] { player.playerId, ((EScoreStat)i).ToString(), statScore });
                sum = sum + statScore;
            }

            return sum;
        }

        int _CalculateScoreForStat(GamePlayer player, EScoreStat stat)
        {
            switch (stat)
            {
                case EScoreStat.Bonus:
                    return m_Game.winnerId == player.playerId? 100 : 25;                                                                  
                case EScoreStat.Turns:
                    if (m_Game.winnerId != player.playerId)
                        return 0;

                    // Integer half of currentTurn, so turn 21 gives 10 and 100 - 50 = 50 points;
                    // above 16 the score floors at 20, which equals the value at exactly 16.
                    var turnCount = ( m_Game.currentTurn / 2);
                    if (turnCount > 16)
                        return 20;
                    else
                        return 100 - ( turnCount* 5);
                case EScoreStat.Accuracy:
                    return player.PlayerStats.GetHitPercentage();
                case EScoreStat.ShipsDestroyed:
                    // Twenty points for each ship the opponent has lost out of five, e.g. 2 ships
                    // left gives 60.
                    return ((5 - m_Game.GetOpponentForPlayer(player.playerId).GetNumShips()) * 20);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Called from Init only for the local player. It needs the user's stats for the game mode;
        /// without them only the score is computed and nothing is saved.
        /// </summary>
        void CalculateStats(bool localWin)
        {
            var localPlayer = m_Game.GetLocalPlayer();

            var stats = localPlayer.User != null ? localPlayer.User.GetStats(m_Game.GameModifiers.GameMode) : null;

            if (stats != null)
            {
                // Counts are kept per commander, with a per-variation counter added when the
                // variation is solo, matchmaking or friend invite.
                stats.Increment(localPlayer.commanderId, UserStats.EUserStat.GamesPlayed);

                if (m_Game.GameModifiers.Variation == EVariation.Solo)
                {
                    stats.Increment(localPlayer.commanderId, UserStats.EUserStat.LocalGamesPlayed);
                }
                else if (m_Game.GameModifiers.Variation == EVariation.Matchmaking)
                {
                    stats.Increment(localPlayer.commanderId, UserStats.EUserStat.MultiplayerGamesPlayed);
                }
                else if (m_Game.GameModifiers.Variation == EVariation.InviteFriend)
                {
                    stats.Increment(localPlayer.commanderId, UserStats.EUserStat.FriendGamesPlayed);
                }

                if (localWin)
                {
                    stats.Increment(localPlayer.commanderId, UserStats.EUserStat.GamesWon);

                    // Achievement check - Victory
                    BattleshipAchievements.Instance.IncrementProgress(BattleshipAchievements.EAchievementStats.STAT_GAMES_WON, 1);

                    // Achievement check - Blockade
                    stats.SetIfLower(localPlayer.commanderId, UserStats.EUserStat.FastestGame, m_Game.currentTurn / 2);

                    if (m_Game.GameModifiers.Variation == EVariation.Solo)
                    {
                        stats.Increment(localPlayer.commanderId, UserStats.EUserStat.LocalGamesWon);

                        // Achievement check - Seabed Fury 
                        if (m_Game.GameModifiers.AIDiff == (int)AIPlayerLogic.EAIDifficulty.Hard)
                        {
                            BattleshipAchievements.Instance.IncrementProgress(BattleshipAchievements.EAchievementStats.STAT_GAMES_WON_HARD, 1);
                        }
                    }
                    else if (m_Game.GameModifiers.Variation == EVariation.Matchmaking)
                    {
                        stats.Increment(localPlayer.commanderId, UserStats.EUserStat.MultiplayerGamesWon);
                    }
                    else if (m_Game.GameModifiers.Variation == EVariation.InviteFriend)
                    {
                        stats.Increment(localPlayer.commanderId, UserStats.EUserStat.FriendGamesWon);
                    }
                }

                // Achievement check - Dead Eye
                if (localPlayer.PlayerStats.GetHitPercentage() >= 50)
                {
                    // The 50 percent threshold uses the same hit percentage that is stored as best
                    // accuracy below.
                    BattleshipAchievements.Instance.SetAchieved(BattleshipAchievements.EAchievements.ACH_ACCURACY_50);
                }

                stats.SetIfHigher(localPlayer.commanderId, UserStats.EUserStat.BestAccuracy, localPlayer.PlayerStats.GetHitPercentage());
            }


            // Computed whether or not stats exist, but used only inside the stats block: for the
            // 300 achievement, the best score and the mission score.
            var score = _CalculateScore(localPlayer);

            if (stats != null)
            {
                // Achievement check - Score
                if (score >= 300)
                {
                    BattleshipAchievements.Instance.SetAchieved(BattleshipAchievements.EAchievements.ACH_SCORE_300);
                }

                // Statistics - Highest Score
                stats.SetIfHigher(localPlayer.commanderId, UserStats.EUserStat.BestScore, _CalculateScore(localPlayer));

                // Missions - Highest Score
                localPlayer.missionStats.SetScore(score);

                // Ensure that all stats are saved
                localPlayer.User.Save();
            }
        }

        /// <summary>
        /// Counts the label up from 0 at 0.005 s per point, e.g. a score of 290 takes 1.45 s.
        /// </summary>
        void _AnimateScore()
        {
            _CancelScoreTween();

            float timePerUnit = 0.005f;

            float scorePeriod = timePerUnit * m_Score;
                        
            float updateFrequency = (timePerUnit / scorePeriod);
            float timeSinceUpdate = 0f;

            float scoreTickTime = 0f;
            float scoreTickFreq = 0.1f;
            m_ScoreTween = LeanTween.value(m_ScoreLabel.gameObject, 0f, 1f, scorePeriod)
                .setOnUpdate((val) => {                    
                    // Lerps by the tween's 0-to-1 value, so the number rises linearly with
                    // progress; N0 adds thousands separators and drops decimals.
                    m_ScoreLabel.text = Mathf.Lerp(0, m_Score, val).ToString("N0");                    
                    timeSinceUpdate += updateFrequency;

                    // Frame time accumulates, and about every 0.1 s the winner's column plays the
                    // counter sound; losers count silently.
                    scoreTickTime += Time.deltaTime;
                                        
                    if (scoreTickTime > scoreTickFreq)
                    {
                        scoreTickTime = 0;
                        if (m_IsWinner)
                        {
                            AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundScoreCounterWinner, true);
                        }
                    }
             
                })
                .setOnComplete(() => {

                    if (m_IsWinner)
                    {
                        // A winner's score takes a fixed highlight colour. Autosizing is switched
                        // off so the bounce from 1 to 1.5 times the current size over 0.5 s is not
                        // overridden.
                        m_ScoreLabel.color = new Color32(0xf7, 0xdb, 0x17, 0xff);
                        float currentFontSize = m_ScoreLabel.fontSize;
                        m_ScoreLabel.enableAutoSizing = false;
                        m_ScoreTween = LeanTween.value(m_ScoreLabel.gameObject, 1f, 1.5f, 0.5f)
                            .setOnUpdate((val) =>
                            {
                                m_ScoreLabel.fontSize = currentFontSize * val;
                            })
                            .setEaseOutBounce();

                        // End sounds play only in the local player's column, with the winner or
                        // loser cue chosen by the result.
                        if (m_IsLocalPlayer)
                        {
                            AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundScoreWinner, true);
                        }
                    }
                    else if (m_IsLocalPlayer)
                    {
                        AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundScoreLoser, true);
                    }
                });            
          
        }

        /// <summary>
        /// Leaves the label in its final state: the full score, opaque white and autosizing back
        /// on, so a count-up that was cut short still shows the right number.
        /// </summary>
        void _CancelScoreTween()
        {
            if (m_ScoreTween != null)
            {
                // Cancelled by id; the reference is then cleared so a second call does nothing.
                LeanTween.cancel(m_ScoreTween.id);
                m_ScoreTween = null;
                m_ScoreLabel.text = m_Score.ToString();
                m_ScoreLabel.color = Color.white;
                m_ScoreLabel.enableAutoSizing = true;
            }
        }

    }
}
