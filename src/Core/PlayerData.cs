/*
 * Holds one run's counters and the saved best score and best combo. The instance is static and
 * shared, so MainUI, Player and Food all write the same fields.
 */
using engine.Ad;
using engine.utils;
using UnityEngine;

namespace Assets.Scripts.Game.Core
{
    /// <summary>
    /// The run's score, highest combo, pow count and revives, and the best score and combo kept in
    /// PlayerPrefs.
    /// </summary>
    public class PlayerData
    {
        /// <summary>
        /// Created when the class is first used, so it is never null.
        /// </summary>
        public static PlayerData inst = new PlayerData();

        public int _score;
        public int _comboCnt;
        public int _powCnt;
        public int _fhCnt;

        public int GetScore()
        {
            return _score;
        }

        public int GetComboCnt()
        {
            return _comboCnt;
        }

        /// <summary>Keeps the larger: the run's highest combo.</summary>
        public void SetComboCnt(int comboCnt)
        {
            // For example, SetComboCnt(3) after SetComboCnt(5) leaves 5.
            if (comboCnt > _comboCnt)
            {
                _comboCnt = comboCnt;
            }
        }

        public int GetMaxScore()
        {
            // This gives 0 when the key has never been saved.
            return PlayerPrefs.GetInt("maxScore", 0);
        }

        public int GetMaxCombo()
        {
            return PlayerPrefs.GetInt("maxCombo", 0);
        }

        /// <summary>
        /// The two bests are checked separately, so a run can set a new best score without setting
        /// a new best combo.
        /// </summary>
        public void SetMaxScoreAndCombo(int score, int comboCnt)
        {
            if (score > GetMaxScore())
            {
                PlayerPrefs.SetInt("maxScore", score);
            }

            if (comboCnt > GetMaxCombo())
            {
                PlayerPrefs.SetInt("maxCombo", comboCnt);
            }
        }

        public void SubFHCnt()
        {
            // This uses up a revive. The revive button shows only while the count is above zero.
            _fhCnt--;
        }

        public void ShareApp()
        {
            ShareUtils.Share("My best score is " + GetMaxScore() + " among the planets. Can you beat it?");
        }

        public void ShowRank()
        {
            GameCenterManager.GetInstance().ShowLeaderboard(GetMaxScore());
        }
    }
}
