// The player loop running the game's scripts, and the small data classes the jobs rest on.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CoreTests : GameTest
{
	[Fact]
	public void PlayerLoopRunsAScriptsAwakeCoroutineAndUpdate()
	{
		// The top bar as its scene would hold it: the bar with four groups and their anchor points.
		GameObject prefab = EngineHost.BuildPrefab(() =>
		{
			GameObject bar = new GameObject("TopBar");
			UITopBarScale scale = bar.AddComponent<UITopBarScale>();
			GameObject[] parts = new GameObject[8];
			for (int i = 0; i < 8; i++) { parts[i] = new GameObject("part" + i); parts[i].transform.parent = bar.transform; }
			scale.m_expBarGroup = parts[0]; scale.m_expBarGroupPoint = parts[1];
			scale.m_medalGroup = parts[2]; scale.m_medalGroupPoint = parts[3];
			scale.m_ziomondsGroup = parts[4]; scale.m_ziomondsGroupPoint = parts[5];
			scale.m_zollarsGroup = parts[6]; scale.m_zollarsGroupPoint = parts[7];
			return bar;
		});
		Screen.width = 1136; Screen.height = 640;
		UITopBarScale bar = ((GameObject)Object.Instantiate(prefab)).GetComponent<UITopBarScale>();

		Assert.Equal(1.775f / 1.5f, bar.transform.localScale.y, 3);  // fitted in Awake
		bar.m_zollarsGroupPoint.transform.position = new Vector3(5, 0, 0);
		EngineHost.Run(0.9f);
		Assert.Equal(0f, bar.m_zollarsGroup.transform.position.x);
		EngineHost.Run(0.2f);
		Assert.Equal(5f, bar.m_zollarsGroup.transform.position.x);    // again after a second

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

	class IntOrder : IComparer<int> { public int Compare(int a, int b) { return a < b ? -1 : a > b ? 1 : 0; } }

	[Fact]
	public void BinaryHeapPopsInOrder()
	{
		BinaryHeap<int, IntOrder> heap = new BinaryHeap<int, IntOrder>();
		foreach (int n in new[] { 5, 3, 9, 1, 7, 2, 8 }) heap.Push(n);
		List<int> popped = new List<int>();
		while (heap.NotEmpty) popped.Add(heap.Pop());
		Assert.Equal(new[] { 1, 2, 3, 5, 7, 8, 9 }, popped);
	}
}
