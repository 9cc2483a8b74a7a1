/*
 * Base class for application modes. The constructor creates a coroutine keeper, and the game
 * manager's database, level and game data are exposed to subclasses. Update is left to each
 * subclass. CleanUp releases the keeper and clears the field, so an override that skips the base
 * call leaves the keeper alive.
 */
using Roost;
using UnityEngine;

public abstract class ApplicationMode
{
    protected CoroutineKeeper m_coroutineKeeper;

    #region Attributes

    public GameplayDatabase GameplayDatabase { get { return GameManager.Instance.GameplayDatabase; } }
    public LevelData LevelData { get { return GameManager.Instance.LevelData; } }
    public GameData GameData { get { return GameManager.Instance.GameData; } }

    #endregion

    public ApplicationMode()
    {
        m_coroutineKeeper = CoroutineKeeper.Create();
    }

    public virtual void Initialize(bool hostMigration)
    {
    }

    public virtual void CleanUp()
    {
        m_coroutineKeeper.Release();
        m_coroutineKeeper = null;
    }

    public abstract void Update();
}
