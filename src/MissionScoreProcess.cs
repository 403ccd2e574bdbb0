/*
 * Tracks one round's shots left, score, combo, skill gauge and mission progress, and reports each
 * change through callbacks handed to Init. Callers report board events: CountingBubble after a
 * shot resolves with matched and dropped bubbles, DropBubble for gauge from drops, ChunkBubble,
 * CountingKorocke for single bubbles, and the bonus-score calls. Each counted bubble adds score by
 * its type and the combo, then lowers the mission's remaining count at its mapped index. The
 * mission listener receives the Mission and whether every target is cleared. Init must run first,
 * because the broadcast methods invoke the listeners without a null check.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
   
public class MissionScoreProcess : MonoBehaviour
{
	public enum BUBBLE_COUNTING_TYPE
	{
		NORMAL,
		DROP
	}
 
	Mission _mission;

	/// <summary>
	/// Tally of counted bubbles per mission index, as given by BubbleTypeToMissionIndex; Init sets
	/// it to zero.
	/// </summary>
	int[] _bubbleCounter = new int[50];
	int _playCount;
	int _score;
	int _combo;
	int _skillGauge;

	Action<int> _shotCountListener;
	Action<int> _scoreListener;
	Action<Mission, bool> _missionListener;
	Action<int> _skillListener;

	void Start()
	{
		
	}

	void Update()
	{
		
	}

	/// <summary>
	/// Resets the counters, combo and score, and takes the shot count and mission from the map; the
	/// skill gauge is left as it is, and ResetSkillGauge clears it.
	/// </summary>
	public void Init(Map map, Action<int> shotCountListener, Action<int> scoreListener, Action<Mission, bool> missionListener, Action<int> skillListener)
	{
		int[] counterArray = GetBubbleCounter();
		for (int i = 0; i < counterArray.Length; i++) 
		{
			counterArray[i] = 0;
		}

		SetPlayCount(map.shotCount);
		SetCombo(0);
		SetScore(0);
		// CalculateMission lowers mission.missionRemainCount in place.
		SetMission(map.mission);
		SetShotCountListener(shotCountListener);
		SetScoreListener(scoreListener);
		SetMissionListener(missionListener);
		SetSkillListener(skillListener);
	}

	/// <summary>
	/// A shot costs a turn only while the gauge is below 80, and every call adds 20. Example: at
	/// gauge 70 one shot is spent and the gauge becomes 90; on the next call no shot is spent and
	/// the gauge caps at 100.
	/// </summary>
	public void ChunkBubble()
	{
		if (GetSkillGauge() < 80)
		{
			SetPlayCount(GetPlayCount() - 1);
			BroadcastShotCountListener(GetPlayCount());
		}
		BroadcastSkillsListener(AddSkillGauge(20));
	}
		
	public void DropBubble(List<Bubble> dropList)
	{
		if (dropList == null)
			return;

		// Works on a copy, so removing the four excluded types leaves the caller's list unchanged.
		List<Bubble> dropBubbles = new List<Bubble> (dropList);
		for (int i = dropBubbles.Count - 1; i >= 0; i--) 
		{
			if (dropBubbles [i].GetBubbleType () == BUBBLE_TYPE.BUCHAIKU ||
			   dropBubbles [i].GetBubbleType () == BUBBLE_TYPE.NINJA_BAMBOO ||
			   dropBubbles [i].GetBubbleType () == BUBBLE_TYPE.NINJA_DAGGER ||
			   dropBubbles [i].GetBubbleType () == BUBBLE_TYPE.HONEYCOMB) 
			{
				dropBubbles.RemoveAt (i);
			}
		}

		int bubbleCount = dropBubbles.Count;
		// Each remaining bubble adds one gauge point, at most 15 per call; for example, 20
		// eligible drops add 15.
		if (bubbleCount > 15)
		{
			bubbleCount = 15;
		}
		if (bubbleCount != 0) 
		{
			BroadcastSkillsListener(AddSkillGauge(bubbleCount));
		}
	}

	public void CountingKorocke(Bubble bubble)
	{
		BUBBLE_TYPE type = bubble.GetBubbleType();
		// Counts the bubble and updates the mission but adds no score.
		GetBubbleCounter()[BubbleTypeToMissionIndex(type)]++;

		CalculateMission(type);
	}

	/// <summary>
	/// The combo rises only when something matched and withCombo is true; in every other case it is
	/// reset to 0 at the end.
	/// </summary>
	public void CountingBubble(List<Bubble> matchingList, List<Bubble> dropList, bool withCombo = true)
	{
		if(matchingList != null && 
			matchingList.Count > 0 &&
			withCombo)
		{
			// 콤보는 raycast의 결과가 뭐라도 있어야 참이다
			SetCombo(GetCombo() + 1);
		}

		// Matched bubbles are scored with the combo already raised, so the first matching shot has
		// combo 1 and gives 10 points per bubble of a type below RANDOM.
		if (matchingList != null) 
		{
			// 콤보에 의한 기술 게이지
			CountingBubble(matchingList, BUBBLE_COUNTING_TYPE.NORMAL);
			// Combos 1 to 4 give 5, 10, 15 and 20 gauge points; higher combos stay at 20.
			int gauge = GetCombo() * 5;
			if (gauge > 20)
			{
				gauge = 20;
			}
			if (withCombo) 
			{
				BroadcastSkillsListener(AddSkillGauge(gauge));
			}
		}
		if (dropList != null) 
		{
			CountingBubble(dropList, BUBBLE_COUNTING_TYPE.DROP);
		}

		// A shot is charged only with withCombo, and only when there is no sub bubble or it is
		// active.
		Bubble subBubble = PlayManager.GetSharedInstance().GetBoardController().GetSubBubble();
		if ((subBubble == null ||
			subBubble.gameObject.activeSelf) &&
			withCombo == true)
		{
			SetPlayCount(GetPlayCount() - 1);
			BroadcastShotCountListener(GetPlayCount());
		}

		// The combo survives only a shot that matched with withCombo.
		if (matchingList != null && matchingList.Count > 0 && withCombo)
			return;

		SetCombo(0);
	}
		
	/// <summary>
	/// Counts each bubble, scores it and applies mission progress; the score is broadcast after
	/// every bubble.
	/// </summary>
	void CountingBubble(List<Bubble> list, BUBBLE_COUNTING_TYPE countingType)
	{
		// 점수
		for (int i = 0; i < list.Count; i++)
		{
			BUBBLE_TYPE type = list [i].GetBubbleType();
			GetBubbleCounter()[BubbleTypeToMissionIndex(type)]++;

			CalculateScore(type, countingType);
			CalculateMission(type);
		}
	}

	public void AddExtraShotBubbleScore(int currentCount)
	{
		// Example: play count 5 and currentCount 2 give (5-2)*100+400 = 700 points.
		AddScore((GetPlayCount() - currentCount) * 100 + 400);
		BroadcastScoreListener (GetScore ());
	}

	public void AddIngameItemBombAndSkillShotScore()
	{
		AddScore(200);
		BroadcastScoreListener (GetScore ());
	}

	void CalculateScore(BUBBLE_TYPE type, BUBBLE_COUNTING_TYPE countingType)
	{
		if (countingType == BUBBLE_COUNTING_TYPE.NORMAL)
		{
			// Types below RANDOM score combo*10 when matched and 100 when dropped; other types
			// score 100 when matched and 200 when dropped.
			if (type < BUBBLE_TYPE.RANDOM) 
			{
				AddScore(GetCombo() * 10);
				BroadcastScoreListener(GetScore());
			}
			else
			{
				AddScore(100);
				BroadcastScoreListener(GetScore());
			}
		}
		else if(countingType == BUBBLE_COUNTING_TYPE.DROP)
		{
			// 낙하
			if (type < BUBBLE_TYPE.RANDOM)
			{
				AddScore(100);
				BroadcastScoreListener(GetScore());
			}
			else
			{
				AddScore(200);
				BroadcastScoreListener(GetScore());
			}
		}
	}

	void CalculateMission(BUBBLE_TYPE type)
	{
		// 특수 케이스 버카이크 ㅠㅠ 
		if (type == BUBBLE_TYPE.KOROCKE) 
		{
			// Reported only once per device, on Android, when signed in. The PlayerPrefs key
			// records that the report succeeded, so a failed one is made again.
			if (Application.platform == RuntimePlatform.Android &&
			    Social.localUser.authenticated &&
			    !PlayerPrefs.HasKey (Constants.ACHIEVEMENTS_5)) {
				Social.ReportProgress (Constants.ACHIEVEMENTS_5, 100, (bool success) => {
					if (success)
						PlayerPrefs.SetInt (Constants.ACHIEVEMENTS_5, 1);
				});
			}
		}
		else if (type == BUBBLE_TYPE.BUCHAIKU) 
		{
			if (Application.platform == RuntimePlatform.Android &&
			    Social.localUser.authenticated &&
			    !PlayerPrefs.HasKey (Constants.ACHIEVEMENTS_6)) {
				Social.ReportProgress (Constants.ACHIEVEMENTS_6, 100, (bool success) => {
				});
				// Unlike the KOROCKE case, the key is written as soon as the request is made,
				// whatever its result, so this report is tried at most once.
				PlayerPrefs.SetInt (Constants.ACHIEVEMENTS_6, 1);
			}
		}
			
		Mission mission= GetMission();
		bool bChange = false;
		int indexMission = BubbleTypeToMissionIndex (type);

		// An index past the end of the array, or a target already at 0, changes nothing, and then
		// no mission broadcast is sent.
		if (mission.missionRemainCount.Length > indexMission &&
			mission.missionRemainCount[indexMission] > 0)
		{
			mission.missionRemainCount[indexMission]--;
			bChange = true;
		}

		if (bChange)
		{
			BroadcastMissionListener(mission, IsMissionAllClear());
		}
	}

	/// <summary>
	/// Targets whose missionCount is 0 are ignored; the mission is clear once each remaining count
	/// for the others is 0.
	/// </summary>
	bool IsMissionAllClear()
	{
		Mission mission = GetMission();
		for (int i = 0; i < mission.missionCount.Length; i++)
		{
			if (mission.missionCount[i] > 0 &&
				mission.missionRemainCount[i] != 0)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// KOROCKE and BUCHAIKU map to two below their enum value, QUESTION_BOX maps to 7, and every
	/// other type uses its own enum value.
	/// </summary>
	int BubbleTypeToMissionIndex(BUBBLE_TYPE type)
	{
		int index = (int)type;
		if (type == BUBBLE_TYPE.KOROCKE || type == BUBBLE_TYPE.BUCHAIKU)
		{
			index -= 2;
		}
		else if(type == BUBBLE_TYPE.QUESTION_BOX)
		{
			index = 7;
		}
		return index;
	}

	BUBBLE_TYPE MissionIndexToBubbleType(int missionIndex)
	{
		// Indices below 5 are cast directly; higher ones are shifted up by 2.
		if (missionIndex < 5)
		{ 
			return (BUBBLE_TYPE)missionIndex;
		}
		return (BUBBLE_TYPE)(missionIndex + 2);
	}

	void SetMission(Mission mission)
	{
		_mission = mission;
	}

	public Mission GetMission()
	{
		return _mission;
	}

	int[] GetBubbleCounter()
	{
		return _bubbleCounter;
	}

	public void SetPlayCount(int count)
	{
		_playCount = count;
	}

	public int GetPlayCount()
	{
		return _playCount;
	}

	void SetScore(int score)
	{
		_score = score;
	}

	void AddScore(int score)
	{
		_score += score;
	}

	int GetScore()
	{
		return _score;
	}

	void SetCombo(int combo)
	{
		_combo = combo;
	}

	int GetCombo()
	{
		return _combo;
	}

	public void BeginSkillBomb()
	{
		// Adding 100 fills the gauge whatever its value before.
		BroadcastSkillsListener(AddSkillGauge(100));
	}

	/// <summary>
	/// Capped at 100. Only ResetSkillGauge lowers the gauge.
	/// </summary>
	int AddSkillGauge(int gauge)
	{
		_skillGauge += gauge;

		if (_skillGauge > 100)
		{
			_skillGauge = 100;
		}

		return _skillGauge;
	}

	public int GetSkillGauge()
	{
		return _skillGauge;
	}

	public void ResetSkillGauge()
	{
		// Broadcasts the 0 so that the listener sees the reset.
		_skillGauge = 0;
		BroadcastSkillsListener(_skillGauge);
	}

	void SetShotCountListener(Action<int> listener)
	{
		_shotCountListener = listener;
	}

	void BroadcastShotCountListener(int count)
	{
		_shotCountListener(count);
	}

	void SetScoreListener(Action<int> listener)
	{
		_scoreListener = listener;
	}

	void BroadcastScoreListener(int score)
	{
		_scoreListener(score);
	}

	void SetMissionListener(Action<Mission, bool> listener)
	{
		_missionListener = listener;
	}

	void BroadcastMissionListener(Mission mission, bool allClear)
	{
		_missionListener(mission, allClear);
	}

	void SetSkillListener(Action<int> listener)
	{
		_skillListener = listener;
	}

	void BroadcastSkillsListener(int gauge)
	{
		_skillListener(gauge);
	}
}
