/*
 * Forwards an attack animation event and its effect prefab to the parent unit.
 */
using UnityEngine;

public class UnitAnimResponder : AnimEventInstantiate
{
    public UnitBase m_ParentUnit;

    void AnimAttack(GameObject fxPrefab)
    {
        m_ParentUnit.AttackCallback(fxPrefab);
    }
}
