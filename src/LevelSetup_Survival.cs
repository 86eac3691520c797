using UnityEngine;

// Survival mode: once the invasion starts there is no clock to outlast. The level's creep schedule
// is one wave; when all of a wave's infected are out and dead the schedule comes back as the next
// wave, with tougher infected, until the VIPs fall. SPResults keeps the best wave ("maxwave").
public class LevelSetup_Survival : LevelSetup
{
	[HideInInspector] public int m_wave = 1;

	private float m_baseZombieMultiplier = 1f;
	private int m_waveRequestCount = -1;	// requests of the level's own schedule, replayed by every wave
	private float m_waveStartTime;			// the earliest emit time among them

	public override void Start()
	{
		base.Start();
		m_wave = 1;
		m_baseZombieMultiplier = m_zombieMultiplier;
	}

	public override void Update()
	{
		base.Update();

		if (!InvasionStarted || GameOver || m_bPauseTimer)
			return;

		ScheduleCreeps schedule = Singleton<ScheduleCreeps>.Instance;
		if (schedule == null || schedule.Count == 0)
			return;

		// times relative to the schedule's clock: the earliest request, and the latest if it is still to come
		float first, last;
		schedule.GetFirstLastEmitTimes(out first, out last);
		if (first >= 0f || last > 0f || m_TotalInfected > 0)
			return;

		NextWave(schedule, first);
	}

	private void NextWave(ScheduleCreeps schedule, float first)
	{
		if (m_waveRequestCount < 0)
		{
			m_waveRequestCount = schedule.Count;
			m_waveStartTime = float.MaxValue;
			for (int i = 0; i < m_waveRequestCount; ++i)
			{
				ScheduleCreeps.CreepRequest req = schedule.Request(i);
				if (req.Emitter != null)
					m_waveStartTime = Mathf.Min(m_waveStartTime, req.EmitTime);
			}
		}

		// the earliest request is always the first wave's, so this is the schedule's clock now
		float now = m_waveStartTime - first;

		for (int i = 0; i < m_waveRequestCount; ++i)
		{
			ScheduleCreeps.CreepRequest req = schedule.Request(i);
			if (req.Emitter == null)
				continue;

			schedule.Add(req.Emitter);
			ScheduleCreeps.CreepRequest next = schedule.Request(schedule.Count - 1);
			next.EmitTime = now + req.EmitTime;
			next.EmitDelay = req.EmitDelay;
			next.NumEmit = req.NumEmit;
			next.Prefab = req.Prefab;
		}
		schedule.ReconstructRequests();

		m_wave++;
		m_zombieMultiplier = m_baseZombieMultiplier * (1f + InfectedEndlessStats.m_growthHealth * (m_wave - 1));
		DebugOpLog("wave " + m_wave);
	}

	public override void UpdateTime(float newTime)
	{
		if (!InvasionStarted)
		{
			base.UpdateTime(newTime);
			return;
		}

		// time still runs, but never runs out
		if (m_bPauseTimer || GameOver)
			return;

		m_AbsoluteLevelTimer += newTime - m_LevelTimer;
		m_LevelTimer = newTime;
	}
}
