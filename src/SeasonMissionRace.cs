/*
 * Race for a season mission, carrying the authored mission it came from.
 */
using UnityEngine;

[System.Serializable]
public class SeasonMissionRace : Race {

	public CampaignManager.SeasonMission missionInfo;
}
