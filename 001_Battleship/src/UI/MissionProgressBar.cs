/*
 * Binds a progress bar to a mission. Init shows the objective text and star reward, copies the
 * current and target values into the base bar, and refreshes it.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Battleship.Missions;

namespace Battleship.UI
{
	public class MissionProgressBar : ProgressBar
	{
		public Mission Mission { get { return m_Mission; } }
        public Image MedalIcon { get { return m_MedalIcon; } }

        [SerializeField]
        private Image m_MedalIcon;

        [SerializeField]
        private TextMeshProUGUI m_MissionObjectiveLabel;
        [SerializeField]
        private TextMeshProUGUI m_MissionRewardLabel;

        private Mission m_Mission;

        public void Init(Mission mission, bool wholeNums = false, bool showProgressLabel = true)
        {
            m_Mission = mission;

            m_MissionObjectiveLabel.text = m_Mission.ObjectiveDescription;
            m_MissionRewardLabel.text = m_Mission.starsReward.ToString();

            // For example, currentValue 3 and targetValue 10 fill the bar to three tenths.
            m_Value = mission.currentValue;
            m_MaxValue = mission.targetValue;
            m_WholeNumbers = wholeNums;
            ShowProgressLabel = showProgressLabel;

            // Called after the value fields are set, so the refresh uses the mission's numbers.
            _UpdateParams();

            // The medal icon is turned on every time Init runs.
            m_MedalIcon.gameObject.SetActive(true);
        }
	}
}
