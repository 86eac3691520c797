/*
 * Catalogue entry for one MPAttackDef. Its names and description come from the attack, and its
 * special-purchase hack runs by invoking the named method on the attack's HumanSpecialPurchases
 * component.
 */
using System;
using UnityEngine;

public partial class InfectedObjectCatalogue
{
    [Serializable]
    public class MPAttackInfo : ObjectInfoBase 
    {
        public MPAttackDef attack;

        public MPAttackInfo(MPAttackDef obj)
        {
            attack = obj;
        }
        public override string GetObjectName() {return attack.name;}
        public override string GetObjectDisplayName() {return attack.GetDisplayName();}
        public override string GetFullDesc()
        {
            // For goal-unlocked attacks, the goal's description replaces the attack's own.
            if (unlockedByGoal.Length > 0)
            {
                return string.Empty + GetGoalsDesc();
            }
        
            return attack.m_desc;
        }
        public override void UnlockSpecialHack()
        {
            ((MonoBehaviour)attack).GetComponent<HumanSpecialPurchases>().Invoke (specialPurchaseHack, 0);
        }
        override public void CleanUp()
        {
            base.CleanUp();
            attack = null;
        }
    }
}
