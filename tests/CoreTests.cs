// The timer and the small data classes the jobs rest on.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CoreTests : GameTest
{
	[Fact]
	public void TimerRingsAfterItsTimeAndGoes()
	{
		bool rang = false;
		Timer timer = Timer.CreateTimer(() => rang = true, 0.5f);
		EngineHost.Run(0.4f);
		Assert.False(rang);
		EngineHost.Run(0.2f);
		Assert.True(rang);
		Assert.True(timer == null);                                  // the timer's object is gone at frame end
	}

	[Fact]
	public void CsvTableBecomesRowsByHeader()
	{
		Util_CSV csv = new Util_CSV();
		TextAsset table = new TextAsset("Unit\tHealth \tSpeed\r\n#comment\r\nGunner\t100\t1.5\r\n\r\nSniper\t80\r\n");
		csv.LoadCSV("units", table);

		List<DataDictionary> rows = csv.m_data["units"];
		Assert.Equal(2, rows.Count);
		Assert.Equal("Gunner", rows[0].GetValue("name"));
		Assert.Equal(100, rows[0].GetInt("Health"));
		Assert.Equal(1.5f, rows[0].GetFloat("Speed"));
		Assert.Equal(0f, rows[1].GetFloat("Speed"));
		Assert.Equal(string.Empty, rows[1].GetValue("Speed"));
	}

	[Fact]
	public void EvvolorNodeReadsAndMarksChanges()
	{
		EvvolorNode root = new EvvolorNode();
		root.SetValue(new Dictionary<string, EvvolorNode>());
		root["level"].SetValue(7);
		EvvolorNode.bIsEvvolorDirty = false;
		root["level"].Dirty = false;

		root["level"].SetValue("7");
		Assert.False(root["level"].Dirty);              // same value: not dirty
		root["level"].SetValue(8);
		Assert.True(root["level"].Dirty && EvvolorNode.bIsEvvolorDirty);
		Assert.Equal(8, root["level"].AsInt());
		Assert.False(root.ContainsKey("missing") || root["name"].AsBool() || root["flag"].AsInt() != 0);
		root["flag"].SetValue("false");
		Assert.False(root["flag"].AsBool());
		Assert.Empty(root["level"].AsList());
	}

	[Fact]
	public void SchedulerCyclesAndSkipsRemoved()
	{
		Scheduler<string> schedule = new Scheduler<string>(2);
		schedule.Add("a");
		ScheduleToken b = schedule.Add("b");
		schedule.Add("c");
		Assert.Equal("a", schedule.CycleSchedule());
		Assert.True(schedule.Remove(b));
		Assert.Equal("c", schedule.PopSchedule());
		Assert.Equal("a", schedule.PopSchedule());
		Assert.False(schedule.Pending);
		Assert.True(b.Done == false);
	}
}
