/*
 * At start, logs the paths id, soft and hard rewards, and enemy level of each mission in the first
 * three seasons of the first campaign.
 */
using UnityEngine;

public class MissionDataLog : MonoBehaviour
{
	// Use this for initialization
	private void Start()
	{
		for (int j = 0; j < 3; j++)
		{
			var seasonLog = Blackboard.Instance.GetComponent<CampaignManager>().campaigns[0].seasons[j];
			for (int i = 0; i < seasonLog.missions.Length; i++)
			{
				Debug.Log(seasonLog.missions[i].pathsDefinitionId + "  Soft " + seasonLog.missions[i].softReward + "   Hard  " +
					seasonLog.missions[i].hardReward + "  Level needed " + seasonLog.missions[i].enemyLevel);
			}
		}
	}
}
