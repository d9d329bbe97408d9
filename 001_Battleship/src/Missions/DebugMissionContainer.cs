/*
 * Fills a fixed set of debug labels with mission text, once at start and again whenever the
 * mission system raises its debug update event.
 */
using FENLEREN;
using FENLEREN.Debugging;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.Missions
{
    public class DebugMissionContainer : MonoBehaviour
    {
        public Text[] missions;

        void Start()
        {
            Singleton<MissionSystem>.Instance.DebugMissionUpdate += _UpdateMissions;
            _UpdateMissions(Singleton<MissionSystem>.Instance.GetMissionsStrArr());
        }

        void _UpdateMissions(string[] args)
        {
            M.Log("Debug Missions", "_UpdateMissions " + args.Length);
            for (int i = 0; i < missions.Length; ++i)
            {
                // Each string is split at '#': the left part goes to the label and the right part
                // to its first child label, so args needs at least as many entries as there are
                // labels, each holding a '#'.
                string[] str = args[i].Split('#');
                missions[i].text = str[0];
                missions[i].transform.GetChild(0).GetComponent<Text>().text = str[1];
            }
        }
    }
}
