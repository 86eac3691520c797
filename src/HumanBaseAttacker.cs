/*
 * Lets a placed human unit pick an infected target, turn a pivot toward it, and attack once the
 * target is in range and inside a facing cone. Each frame UpdateHumanComponent does one of three
 * things: it tracks the current target, hands off to that target's nearest follower when the
 * target leaves range, or drops the target. With no target it queues FindTarget on the shared
 * action scheduler through one reusable token, whose active flag stops it from being queued again
 * while a request is pending. FindTarget searches the infected list of the AttackArea set through
 * AcceptedToAttackArea, and for units with an attack radius above 30 it also searches the
 * overlapping areas. Subclasses override Attack.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HumanBaseAttacker : HumanBaseComponent
{
	public float m_prefMinAttackRadius;

	public float m_minAttackRadius;

	public float m_attackRadius = 3f;

	/// <summary>
	/// Threshold on the dot product of the pivot's forward vector and the direction to the target;
	/// 0.8 is about a 37-degree half angle. At -1 or below, no attack is ever made, because the
	/// check requires a value greater than -1.
	/// </summary>
	public float m_attackAngleDot = 0.8f;

	public bool m_bCheckLineOfSight;

	/// <summary>
	/// The squared radii are computed in Start so that range tests compare squared distances
	/// without a square root.
	/// </summary>
	private float m_sqrPrefMinAttackRad;

	private float m_sqrMinAttackRad;

	protected InfectedBase m_currTarget;

	private HumanBase.HumanAction m_actionToken;

	protected AttackArea m_attackArea;

	private HumanMeleeComponent m_melee;

	protected Transform m_pivotTransform;

	public bool HasAttackArea
	{
		get
		{
			return this.m_attackArea != null;
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		this.m_currTarget = null;
		this.m_actionToken = null;
		this.m_attackArea = null;
		this.m_melee = null;
	}

	public override void GameConfigure(DataDictionary row, InfectedObjectCatalogue.UnitInfo info)
	{
		base.GameConfigure(row, info);
		float upgradedMult = info.GetUpgradedMult(InfectedObjectCatalogue.UnitInfo.eUpgradeAttributes.Range);
		// The Attack Radius from the config row is scaled by the range upgrade multiplier; for
		// example, 10 × 1.2 gives 12.
		this.m_attackRadius = row.GetFloat("Attack Radius") * upgradedMult;
	}

	public override void Start()
	{
		base.Start();
		this.m_sqrPrefMinAttackRad = this.m_prefMinAttackRadius * this.m_prefMinAttackRadius;
		this.m_sqrMinAttackRad = this.m_minAttackRadius * this.m_minAttackRadius;
		this.m_melee = base.GetComponent<HumanMeleeComponent>();
		// For sprite owners, aiming rotates the "turret_pivot" child if one exists, and otherwise
		// the unit's own transform.
		if (this.Owner.IsSprite)
		{
			this.m_pivotTransform = this.Owner.GetMeshXF().FindChild("turret_pivot");
			if (this.m_pivotTransform == null)
			{
				this.m_pivotTransform = base.transform;
			}
			else
			{
				AutoSpriteBase componentInChildren = this.m_pivotTransform.GetComponentInChildren<AutoSpriteBase>();
				if (componentInChildren != null)
				{
					this.Owner.OverrideSpriteAnim(componentInChildren);
				}
			}
		}
	}

	public override void OnCommitPlacement()
	{
		AttackArea.FindAttackAreaFor(this);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		if (this.m_attackArea != null)
		{
			this.m_attackArea.RemoveAttacker(this);
		}
	}

	/// <summary>
	/// Returns false for a disabled unit (with sqrDist 0) and for anything at or inside the minimum
	/// radius. Otherwise the target is in range when its distance is no more than the attack radius
	/// plus the target's SphereCollider radius; for example, 3 + 0.5 gives a limit of 12.25 on the
	/// squared distance.
	/// </summary>
	protected bool CheckIsInRange(InfectedBase unit, Vector3 toInfected, out float sqrDist)
	{
		if (!unit.enabled)
		{
			sqrDist = 0f;
			return false;
		}
		sqrDist = toInfected.sqrMagnitude;
		if (sqrDist <= this.m_sqrMinAttackRad)
		{
			return false;
		}
		float radius = unit.GetComponent<SphereCollider>().radius;
		float num = this.m_attackRadius + radius;
		num *= num;
		return sqrDist <= num;
	}

	public override void UpdateHumanComponent()
	{
		base.UpdateHumanComponent();
		if (this.Owner == null)
		{
			return;
		}
		// Blockades pause while repairing and other owners pause while upgrading; a pending melee
		// update also takes precedence over ranged targeting.
		HumanBlockade humanBlockade = (object)this.Owner as HumanBlockade;
		if (humanBlockade != null)
		{
			if (humanBlockade.IsBlockadeRepairing)
			{
				return;
			}
		}
		else if (this.Owner.IsUpgrading)
		{
			return;
		}
		if (this.m_melee != null && this.m_melee.NeedsMeleeUpdate)
		{
			return;
		}
		if (this.m_currTarget != null)
		{
			Vector3 position = this.m_currTarget.transform.position;
			Vector3 position2 = this.m_pivotTransform.position;
			Vector3 vector = position - position2;
			// Flattened onto the horizontal plane so that turning is yaw only.
			vector.y = 0f;
			// Turns at most TurnSpeed × deltaTime radians per frame, keeping the forward vector's
			// length unchanged.
			Vector3 vector2 = Vector3.RotateTowards(this.m_pivotTransform.forward, vector, this.Owner.m_TurnSpeed * Time.deltaTime, 0f);
			this.m_pivotTransform.forward = vector2;
			// Rebuilds right from up × forward so the pivot's axes stay orthogonal after the turn.
			this.m_pivotTransform.right = Vector3.Cross(this.m_pivotTransform.up, vector2);
			float num;
			if (this.CheckIsInRange(this.m_currTarget, vector, out num))
			{
				// Attacks only while facing the target; otherwise it keeps the target and
				// continues turning on the next frame.
				if (this.m_attackAngleDot > -1f && Vector3.Dot(this.m_pivotTransform.forward, vector.normalized) > this.m_attackAngleDot)
				{
					// A blocked line of sight drops the target, so the next frame schedules a
					// fresh search.
					if (this.m_bCheckLineOfSight && this.m_currTarget.m_follower.Nav.LosIntersect(position2, position))
					{
						this.m_currTarget = null;
					}
					if (this.m_currTarget != null)
					{
						this.Attack(this.m_currTarget);
					}
				}
				return;
			}
			else
			{
				// When the target is out of range, the target's nearest follower is tried before
				// giving up.
				NavFollower component = this.m_currTarget.GetComponent<NavFollower>();
				if (component != null)
				{
					GameObject nearestFollower = component.NearestFollower;
					if (nearestFollower != null)
					{
						InfectedBase component2 = nearestFollower.GetComponent<InfectedBase>();
						if (component2 != null)
						{
							vector = nearestFollower.transform.position - this.m_pivotTransform.position;
							vector.y = 0f;
							if (this.CheckIsInRange(component2, vector, out num))
							{
								this.m_currTarget = component2;
								return;
							}
						}
					}
				}
				this.m_currTarget = null;
			}
		}
		if (this.m_actionToken == null)
		{
			this.m_actionToken = new HumanBase.HumanAction(this.Owner, new HumanBase.HumanAction.ActionDelegate(this.FindTarget));
		}
		if (!this.m_actionToken.m_bActive)
		{
			this.m_actionToken.m_bActive = true;
			HumanBase.actionScheduler.Add(this.m_actionToken);
		}
	}

	/// <summary>
	/// Keeps the closest candidate that is in range, visible when line of sight is checked, and no
	/// farther than sqrClosest. If a candidate lies inside the preferred minimum radius while a
	/// target is already held, the scan stops and keeps the earlier target. The updated closest
	/// squared distance is returned so that searches can chain across lists.
	/// </summary>
	private float FindTargetFromList(List<InfectedBase> relevantTargets, float sqrClosest)
	{
		Vector3 position = this.m_pivotTransform.position;
		foreach (InfectedBase current in relevantTargets)
		{
			if (!(current == null))
			{
				Vector3 position2 = current.transform.position;
				float num = 0f;
				Vector3 vector = position2 - position;
				vector.y = 0f;
				if (this.CheckIsInRange(current, vector, out num) && (!this.m_bCheckLineOfSight || !current.m_follower.Nav.LosIntersect(position, position2)) && num <= sqrClosest)
				{
					if (num < this.m_sqrPrefMinAttackRad && this.m_currTarget != null)
					{
						break;
					}
					this.m_currTarget = current;
					sqrClosest = num;
				}
			}
		}
		return sqrClosest;
	}

	protected void FindTarget()
	{
		if (this.m_attackArea == null)
		{
			AttackArea.FindAttackAreaFor(this);
		}
		// The token is cleared before the search so UpdateHumanComponent can queue it again if
		// nothing is found.
		this.m_actionToken.m_bActive = false;
		// A squared-distance ceiling of 100000, about 316 units.
		float num = 100000f;
		num = this.FindTargetFromList(this.m_attackArea.GetInfectedList(), num);
		// Only units with a radius above 30 look into overlapping areas, and the search stops at
		// the first area that yields a target.
		if (this.m_currTarget == null && this.m_attackRadius > 30f)
		{
			List<AttackArea> overlapping = this.m_attackArea.GetOverlapping();
			foreach (AttackArea current in overlapping)
			{
				num = this.FindTargetFromList(current.GetInfectedList(), num);
				if (this.m_currTarget != null)
				{
					return;
				}
			}
		}
	}

	public override void OnUpgradeComplete()
	{
		base.OnUpgradeComplete();
		HumanMeleeComponent component = base.GetComponent<HumanMeleeComponent>();
		if (component != null)
		{
			component.OnUpgradeComplete();
		}
	}

	protected virtual void Attack(InfectedBase target)
	{
		this.m_currTarget = target;
	}

	/// <summary>
	/// FindTarget reads the infected list from this area.
	/// </summary>
	public void AcceptedToAttackArea(AttackArea area)
	{
		this.m_attackArea = area;
	}
}
