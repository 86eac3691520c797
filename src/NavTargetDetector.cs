/*
 * Lets a unit pick nearby navigation targets for its query on a shared round-robin schedule. All
 * detectors share one static Schedule, and whichever detector updates first in a frame advances it
 * by two detectors. Each of those looks up markers around its XZ position and writes the best
 * candidate into its query: as the target, or, for a one-shot target, as an override that is
 * applied only if a single random roll succeeds.
 */
using UnityEngine;
using System.Collections.Generic;

public class NavTargetDetector : MonoBehaviour
{
	class Schedule
	{
		const int _s_initCap = 200;
		const int s_scheduleConsume = 2;
		
		public Scheduler<NavTargetDetector> m_schedule = new Scheduler<NavTargetDetector>(_s_initCap);
		
		private int m_frameCount = 0;
		
		public ScheduleToken Add(NavTargetDetector detector)
		{
			return m_schedule.Add(detector);
		}
		
		public void Remove(ScheduleToken token)
		{
			m_schedule.Remove(token);
		}
		
		public void Update()
		{
			// Many detectors call this each frame; the frame check makes the schedule advance only
			// once per frame.
			if (m_frameCount != Time.frameCount)
			{
				for (int s=s_scheduleConsume; s>0 && m_schedule.Pending; --s)
				{
					NavTargetDetector item = m_schedule.CycleSchedule();
					if (item != null)
					{
		        		item.UpdateQuery();
					}
				}
				m_frameCount = Time.frameCount;
			}
		}
	}
	
	const int _s_initNumMarkers = 4;
	/// <summary>
	/// Shared by every detector and cleared before each lookup, so no list is allocated per call.
	/// </summary>
	private static List<NavTarget.Marker> _s_markerList = new List<NavTarget.Marker>(_s_initNumMarkers);
	
	public List<NavTarget.TargetType> m_targetTypes;
	
	private ScheduleToken m_detectorToken = null;
	
	public NavTargetQuery Query
	{
		get;set;
	}

	static Schedule s_schedule = null;
	Schedule DetectorSchedule
	{
		get
		{
			if (s_schedule == null)
			{
				s_schedule = new Schedule();
			}
			return s_schedule;
		}
	}
	
	List<NavTarget> m_consideredOneShots = new List<NavTarget>();

	public void UpdateQuery()
	{
		if (Query != null)
		{
			Vector3 nodePos = gameObject.transform.position;
			
			Vector2 pos = new Vector2(nodePos.x, nodePos.z);
			
			_s_markerList.Clear();
			NavTarget.OverlapDB.Find(_s_markerList, pos);
			
			float bestDist = -1;
			NavTarget bestTarget = null;
			
			for (int i=0; i<_s_markerList.Count; ++i)
			{
				NavTarget.Marker marker = _s_markerList[i];
				
				if (marker.IsPosInside(pos)
					&& marker.m_target != null
					&& marker.m_target.Valid
					&& m_targetTypes.Contains(marker.m_target.m_targetType)
					&& marker.m_target.HasFreeSpot)
				{
					// Each detector considers a one-shot target at most once, whether or not its
					// roll succeeded.
					if (marker.m_target.m_oneShotChance > 0f
						&& m_consideredOneShots.Contains(marker.m_target))
					{
						continue;
					}
					
					// A lower weight favours a target; on equal scores the later marker wins.
					float dist = (marker.m_target.transform.position - nodePos).sqrMagnitude
						* marker.m_target.m_priorityDistanceWeight;
					
					if (bestDist < 0 || dist <= bestDist)
					{
						bestDist = dist;
						bestTarget = marker.m_target;
					}
				}
			}
			
			if (bestTarget == null)
			{
				return;
			}
			
			if (bestTarget.m_oneShotChance > 0f)
			{
				m_consideredOneShots.Add(bestTarget);
				// With a chance of 0.3, values above 0.3 (about 70% of rolls) leave the query
				// unchanged.
				if (UnityEngine.Random.value > bestTarget.m_oneShotChance)
				{
					// die on this one
					return;
				}
				
				Query.m_targetOverride = bestTarget.gameObject;
				return;
			}
			
			Query.Target = bestTarget.gameObject;
		}
	}
	
	private void AddToSchedule()
	{
		if (m_detectorToken == null)
		{
			m_detectorToken = DetectorSchedule.Add(this);
		}
	}
	
	private void RemoveFromSchedule()
	{
		if (m_detectorToken != null)
		{
			DetectorSchedule.Remove(m_detectorToken);
			m_detectorToken = null;
		}
	}
	
	void OnEnable()
	{
		AddToSchedule();
	}
	
	void OnDisable()
	{
		RemoveFromSchedule();
	}
	
	void Start()
	{
		AddToSchedule();
	}
	
	void Update()
	{
		if (DetectorSchedule != null)
		{
			DetectorSchedule.Update();
		}
		// Repeated each frame, and does nothing while a token is held.
		AddToSchedule();
	}
}
