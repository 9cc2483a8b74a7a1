/*
 * Scenery entity that shows either a living or a dead child object depending on IsDead. It syncs
 * this when it wakes and again on death, when it also disables its collider.
 */
using Roost;
using UnityEngine;

public class Prop : BaseEntity
{
    public enum PropTypeEnum
    {
        Objective,
        Breakable
    }

    [SerializeField]
    private GameObject m_livingGameObject;

    [SerializeField]
    private GameObject m_deadGameObject;

    [SerializeField]
    private PropTypeEnum m_propType;

    public Prop.PropTypeEnum PropType
    {
        get { return this.m_propType; }
    }

    protected override void Awake()
    {
        base.Awake();

        this.UpdateLifeState();
    }

    protected override void OnDeath()
    {
        base.OnDeath();

        Roost.Debug.Assert(this.m_collider != null);
        this.m_collider.enabled = false;
        this.UpdateLifeState();
    }

    /// <summary>
    /// Either child may be left unassigned and is then skipped.
    /// </summary>
    private void UpdateLifeState()
    {
        if (this.m_livingGameObject != null)
        {
            this.m_livingGameObject.SetActive(!this.IsDead);
        }

        if (this.m_deadGameObject != null)
        {
            this.m_deadGameObject.SetActive(this.IsDead);
        }
    }
}
