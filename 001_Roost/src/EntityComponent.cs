/*
 * Gives components typed access, through m_base, to the BaseEntity on their GameObject, set once
 * in Awake. Overrides must call base.Awake.
 */
using Roost;
using UnityEngine;
using Debug = Roost.Debug;

public abstract class EntityComponent<EntityType> : Photon.MonoBehaviour
    where EntityType : BaseEntity
{
    protected EntityType m_base
    {
        get;
        private set;
    }

    protected virtual void Awake()
    {
        Debug.Assert(this.m_base == null);
        this.m_base = GetComponent<EntityType>();
        Debug.Assert(this.m_base != null);
    }
}
