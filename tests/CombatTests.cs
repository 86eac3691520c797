// Fighting in a level: the humans' weapons, mines, fire and healing (J23), the infected and their kinds, rage and the
// endless scaling (J24), and a unit's damage and death.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CombatTests : GameTest
{
	static readonly Vector3 Spawn = new Vector3(5, 0, 5), Aside = new Vector3(14, 0, 8), OnThePath = new Vector3(12, 0, 12);

	// A level already invaded, the defender in place and the infected coming out at P0's corner, bound for the VIP.
	static LevelScene Level(GameObject defender, Vector3 at, params GameObject[] infected)
	{
		LevelScene scene = new LevelScene { TimeToInvasion = 0.1f, StartingCash = 0 };
		if (defender != null) scene.Placed.Add(new KeyValuePair<GameObject, Vector3>(defender, at));
		for (int i = 0; i < infected.Length; i++)
			scene.Waves.Add(new LevelScene.Wave { at = Spawn, prefab = infected[i], time = 0.1f + i * 0.4f });
		return scene.Load();
	}

	static T First<T>() where T : Object { return (T)Object.FindObjectOfType(typeof(T)); }

	static GameObject Thrown<T>(string name, System.Action<GameObject, T> fill) where T : WeaponBase
	{
		return LevelScene.Prefab(name, go =>
		{
			T weapon = go.AddComponent<T>();
			MoveArcToTarget arc = go.AddComponent<MoveArcToTarget>();
			arc.m_speed = 30f;
			arc.m_arcHeight = 2f;
			arc.m_notifyScript = weapon;
			if (fill != null) fill(go, weapon);
		});
	}

	static GameObject Launcher(string name, GameObject weapon, float damage)
	{
		return LevelScene.Human<HumanBase>(name, 120, 100f, (go, h) =>
		{
			HumanLauncher launcher = go.AddComponent<HumanLauncher>();
			launcher.m_attackRadius = 10f;
			launcher.m_damageDealt = damage;
			launcher.m_minThrowDist = 2f;
			launcher.m_weapon = weapon;
		});
	}

	static GameObject Defender(string kind)
	{
		switch (kind)
		{
			case "gunner": return LevelScene.Gunner();
			case "sniper":
				return LevelScene.Human<HumanBase>("Sniper", 150, 80f, (go, h) =>
				{
					go.AddComponent<LineRenderer>();
					HumanSniper sniper = go.AddComponent<HumanSniper>();
					sniper.m_attackRadius = 14f;
					sniper.m_damageDealt = 25f;
				});
			case "grenadier":
				return Launcher("Grenadier", Thrown<WeaponExplosive>("Grenade", (go, w) => w.m_radius = 3f), 30f);
			case "firebomber":
				return Launcher("Firebomber", Thrown<WeaponMolotov>("Firebomb", (go, w) =>
				{
					FireComponent fire = go.AddComponent<FireComponent>();
					fire.m_radius = 3f;
					fire.m_litUnitDefaultFX = LevelScene.Prefab("flames", f => { });
					fire.m_burningFX = LevelScene.Prefab("burning", f => f.AddComponent<ParticleEmitter>());
				}), 15f);
			default:
				return LevelScene.Human<HumanBase>("Brawler", 80, 100f, (go, h) =>
				{
					HumanMeleeComponent melee = go.AddComponent<HumanMeleeComponent>();
					melee.m_meleeDamage = 10f;
					melee.m_meleeCooldown = 0.5f;
					melee.m_meleeHitTime = 0.2f;
					melee.m_meleeEffectDot = -1f;
					melee.m_meleeRange = 3f;
				});
		}
	}

	[Theory]
	[InlineData("gunner")]
	[InlineData("sniper")]
	[InlineData("grenadier")]
	[InlineData("firebomber")]
	[InlineData("melee")]
	public void EachDefenderHurtsTheInfectedInItsReachUntilItDiesAndTheKillIsPaid(string kind)
	{
		LevelScene scene = Level(Defender(kind), kind == "melee" ? OnThePath : Aside, LevelScene.Zombie(health: 40f, speed: 3f));
		RunUntil(() => First<InfectedZombie>() != null);
		InfectedZombie zombie = First<InfectedZombie>();
		bool burned = false;
		RunUntil(() => { burned |= zombie.IsOnFire != null; return zombie.m_currHealth < 40f; });
		Assert.True(zombie.m_currHealth > 0f);                    // hurt, then hurt again until it dies
		RunUntil(() => { burned |= zombie != null && zombie.IsOnFire != null; return zombie == null || zombie.m_currHealth <= 0f; });
		Assert.Equal(10, scene.Placement.Funds);
		Assert.Equal(kind == "firebomber", burned);
		Assert.Equal(50f, scene.Vips[0].m_currHealth);
		Frames(10);
		Assert.True(zombie == null);                              // gone once it has faded
	}

	[Fact]
	public void AMineBlowsUpUnderTheInfectedAndKillsAllInItsBlast()
	{
		GameObject mine = LevelScene.Human<HumanBase>("Mine", 50, 1f, (go, h) =>
		{
			HumanDetonatorComponent detonator = go.AddComponent<HumanDetonatorComponent>();
			detonator.m_explosionRadius = 4f;
			detonator.m_damage = 100f;
		});
		GameObject zombie = LevelScene.Zombie(health: 40f, speed: 3f);
		LevelScene scene = Level(mine, OnThePath, zombie, zombie, LevelScene.Zombie(health: 500f, speed: 3f));
		RunUntil(() => scene.Units[0] == null);
		Frames(1);
		List<InfectedZombie> left = LevelScene.All<InfectedZombie>();
		Assert.Equal(2, left.FindAll(z => z.m_currHealth <= 0f).Count);
		Assert.True(Logged("explosion killed: 2"));
		Assert.Equal(20, scene.Placement.Funds);
		InfectedZombie tough = left.Find(z => z.m_currHealth > 0f);
		Assert.InRange(tough.m_currHealth, 400f, 499f);           // hurt less the further from the blast
	}

	[Fact]
	public void AHealingSpotHealsTheHumansAroundItButNotBlockades()
	{
		GameObject medic = LevelScene.Human<HumanBase>("Medic", 100, 50f, (go, h) =>
		{
			HealingSpot spot = go.AddComponent<HealingSpot>();
			spot.m_radius = 6f;
			spot.m_healCooldown = 1f;
			spot.m_blipPrefab = LevelScene.Prefab("blip", b => { b.AddComponent<MeshRenderer>(); b.AddComponent<ScaleOverTime>().m_duration = 0.5f; });
		});
		LevelScene scene = new LevelScene();
		scene.Placed.Add(new KeyValuePair<GameObject, Vector3>(medic, new Vector3(10, 0, 10)));
		scene.Placed.Add(new KeyValuePair<GameObject, Vector3>(LevelScene.Gunner(), new Vector3(13, 0, 10)));
		scene.Placed.Add(new KeyValuePair<GameObject, Vector3>(LevelScene.Gunner(), new Vector3(30, 0, 10)));
		scene.Placed.Add(new KeyValuePair<GameObject, Vector3>(LevelScene.Blockade(), new Vector3(10, 0, 13)));
		scene.Load();
		foreach (HumanBase unit in scene.Units) unit.TakeDamage(25f, null);

		EngineHost.Run(1.5f);
		Assert.Equal(new[] { 35f, 95f, 75f, 175f }, scene.Units.ConvertAll(u => u.m_currHealth));   // a fifth of their health a second
		EngineHost.Run(1f);
		Assert.Equal(new[] { 45f, 100f }, new[] { scene.Units[0].m_currHealth, scene.Units[1].m_currHealth });
	}

	[Fact]
	public void TheGiantSwingsAtTheVipForItsOwnDamageOnceEachCooldown()
	{
		GameObject giant = LevelScene.Infected<InfectedGiant>("Giant", 300f, 5f, 15, (go, g) => { g.m_attackDamage = 12f; g.m_attackCooldown = 1f; });
		LevelScene scene = Level(null, Vector3.zero, giant);
		HumanVIP vip = scene.Vips[0];
		RunUntil(() => vip.m_currHealth < 50f);
		Assert.Equal(38f, vip.m_currHealth);                       // a whole blow, not a bite a second
		EngineHost.Run(0.8f);
		Assert.Equal(38f, vip.m_currHealth);
		EngineHost.Run(0.5f);
		Assert.Equal(26f, vip.m_currHealth);
	}

	[Fact]
	public void TheElephantChargesRamsADefenderInItsWayAndBacksOff()
	{
		GameObject elephant = LevelScene.Infected<InfectedElephant>("Elephant", 300f, 3f, 10, (go, e) => e.m_damageMax = 40f);
		LevelScene scene = Level(LevelScene.Gunner(damage: 0f), OnThePath, elephant);
		HumanBase gunner = scene.Units[0];
		NavFollower follower = null;
		float fastest = 0f;
		RunUntil(() =>
		{
			follower = First<NavFollower>();
			if (follower != null) fastest = Mathf.Max(fastest, follower.m_logicSpeedScale);
			return gunner.m_currHealth < 100f;
		});
		Assert.True(fastest > 2f);                                  // it gathered speed on the straight
		Assert.InRange(100f - gunner.m_currHealth, 40f * fastest / 3f - 1f, 40f * fastest / 3f + 1f);   // a ram as hard as its charge
		EngineHost.Run(0.5f);
		Assert.True(follower.m_logicSpeedScale < 0f);              // backing off for another run
	}

	[Fact]
	public void ThePitbullLeavesThePathForTheNearestHumanItScents()
	{
		GameObject pitbull = LevelScene.Infected<InfectedPitbull>("Pitbull", 50f, 5f, 10, (go, p) =>
		{
			p.m_DamagePerSecond = 10f;
			go.AddComponent<NavTargetDetector>().m_targetTypes = new List<NavTarget.TargetType> { NavTarget.TargetType.HUMAN };
		});
		LevelScene scene = Level(LevelScene.Gunner(damage: 0f), new Vector3(12, 0, 3), pitbull);
		RunUntil(() => First<InfectedPitbull>() != null);
		InfectedPitbull dog = First<InfectedPitbull>();
		Frames(1);
		Assert.NotNull(dog.m_follower.WanderFunc);                 // no VIP to fall back on: it roams until it scents someone
		RunUntil(() => dog.m_attackingHuman != null);
		Assert.Same(scene.Units[0], dog.m_attackingHuman);
		EngineHost.Run(1f);
		Assert.InRange(scene.Units[0].m_currHealth, 85f, 95f);
		Assert.Equal(50f, scene.Vips[0].m_currHealth);
	}

	[Fact]
	public void TheSpewerStopsAtRangeAndSpitsAtAHuman()
	{
		GameObject spewer = LevelScene.Infected<InfectedSpewer>("Spewer", 50f, 3f, 10, (go, s) =>
		{
			s.m_attackRadius = 7f;
			s.m_shotCooldown = 1f;
			s.m_DamagePerSecond = 5f;
			s.m_weapon = Thrown<WeaponSpew>("Spew", null);
		});
		LevelScene scene = Level(LevelScene.Gunner(damage: 0f), Aside, spewer);
		HumanBase gunner = scene.Units[0];
		RunUntil(() => gunner.m_currHealth < 100f);
		Assert.Equal(95f, gunner.m_currHealth);                    // a glob worth its damage a second times its cooldown
		InfectedSpewer spitter = First<InfectedSpewer>();
		Assert.True(spitter.m_follower.m_bPause);
		Assert.InRange((spitter.transform.position - gunner.transform.position).magnitude, 4f, 8f);   // its reach and the human's size
		EngineHost.Run(1.1f);
		Assert.Equal(90f, gunner.m_currHealth);
	}

	[Fact]
	public void TheGeneralRecruitsAColumnThatMarchesBehindItAndSpeedsUpTheInfected()
	{
		GameObject general = LevelScene.Infected<InfectedGeneral>("General", 100f, 2f, 10, (go, g) => { g.m_recruitRange = 5f; g.m_maxRecruits = 2; g.m_globalZombieSpeedScale = 1.5f; });
		GameObject recruit = LevelScene.Zombie(speed: 2f);
		recruit.GetComponent<NavFollower>().m_bGeneralRecruitable = true;
		Level(null, Vector3.zero, general, recruit, recruit, recruit);
		EngineHost.Run(2f);
		InfectedGeneral boss = First<InfectedGeneral>();
		Assert.Equal(1.5f, InfectedGeneral.ms_currentGlobalSpeedScale);
		Assert.Equal(2, boss.m_recruits.Count);
		Assert.Same(boss.m_navFollower, boss.m_recruits[0].m_marchTarget);
		Assert.Same(boss.m_recruits[0], boss.m_recruits[1].m_marchTarget);
		Assert.Single(LevelScene.All<NavFollower>().FindAll(f => f.m_recruiter == null && f != boss.m_navFollower));

		boss.TakeDamage(1000f, null);
		Frames(1);
		Assert.Equal(1f, InfectedGeneral.ms_currentGlobalSpeedScale);
	}

	[Fact]
	public void PastTheCapTheInfectedRageAndEachPlaythroughAndTheMissionMakeThemTougher()
	{
		LevelScene scene = new LevelScene { TimeToInvasion = 0.1f, MissionsTable = "Mission\tzombie multiplier\texp\r\nTown\t2\t250\r\n" };
		scene.Configure = level => { level.m_infectedCap = 2; level.m_respawnThreshold = 1; };
		for (int i = 0; i < 3; i++)
			scene.Waves.Add(new LevelScene.Wave { at = Spawn, prefab = LevelScene.Zombie(health: 20f, speed: 1f, dps: 10f), time = 0.2f + i * 0.2f });
		scene.Load();
		PlayerUser.Instance.PlayerData["extra"]["campaignPlaythrough"].SetValue(2);
		EngineHost.Run(1f);

		List<InfectedZombie> zombies = LevelScene.All<InfectedZombie>();
		Assert.Equal(2, zombies.Count);                             // held at the cap
		Assert.True(scene.Level.Capped);
		Assert.InRange(scene.Level.RageDamage, 1.1f, 4f);
		Assert.Equal(20f * 1.3f * 2f, zombies[0].m_Health, 3);      // 15% more a playthrough, times the mission's multiplier
		Assert.Equal(1f * 1.3f * 2f, zombies[0].m_follower.m_speed, 3);
		Assert.Equal(10f * 1.3f * 2f * scene.Level.RageDamage, zombies[0].DamagePerSecond, 3);

		zombies[0].TakeDamage(1000f, null);
		Frames(1);
		Assert.False(scene.Level.Capped);
		EngineHost.Run(3f);
		Assert.Equal(1f, scene.Level.RageDamage);                  // calm again below the threshold
	}

	[Fact]
	public void AUnitTakesDamageBurnsDiesOnceAndAHumanBittenToDeathRisesInfected()
	{
		GameObject gunnerType = LevelScene.Gunner();
		HumanBase type = gunnerType.GetComponent<HumanBase>();
		type.m_fireDmgMult = 2f;
		type.m_DeathFX = LevelScene.Prefab("death fx", go => { });
		type.m_zombieReplacement = LevelScene.Zombie();
		LevelScene scene = Level(gunnerType, Aside, LevelScene.Zombie());
		HumanBase gunner = scene.Units[0];
		float share = scene.Level.m_TotalHumanHealth;

		gunner.TakeDamage(10f, null);
		gunner.TakeDamagePerSecond(30f, null);                     // a frame's worth
		gunner.TakeFireDamagePerSecond(30f, null);                 // twice that: it burns easily
		Assert.Equal(100f - 10f - 1f - 2f, gunner.m_currHealth, 3);
		Assert.Equal(share - 0.13f, scene.Level.m_TotalHumanHealth, 3);

		InfectedZombie biter = LevelScene.Spawn<InfectedZombie>(LevelScene.Zombie(), Spawn);
		gunner.TakeDamage(500f, biter);
		gunner.TakeDamage(500f, biter);
		Frames(1);
		Assert.True(gunner == null);
		Assert.Single(new List<GameObject>(GameObject.FindGameObjectsWithTag("Untagged")).FindAll(go => go.name == "death fx(Clone)"));
		Assert.Equal(0, scene.Level.m_TotalHumans);
		NavFollower risen = GameObject.Find("zombified Gunner(Clone)").GetComponent<NavFollower>();
		Assert.Same(scene.Emitters[0], risen.Emitter);             // walks on with the infected of the nearest emitter
	}
}
