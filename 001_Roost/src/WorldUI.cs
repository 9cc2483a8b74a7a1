/*
 * Persistent singleton that exposes editor-assigned prefabs and parent transforms for world-space
 * UI, such as enemy health bars, nameplates, indicators and text messages.
 */
using UnityEngine;
using Roost;
using UnityEngine.UI;

[PersistantSingleton]
public class WorldUI : Singleton_MonoBehaviour<WorldUI> 
{
    // Editor

    public EnemyHealthBar EnemyHealthBarPrefab;

    public WorldWidget PlayerNameplate;
    public WorldWidget ReviveIndicatorPrefab;
    public WorldWidget EnemyAttackIndicator;
    public WorldWidget OwnershipIndicator;
    public Text WorldSpaceMessagePrefab;
    public Transform WorldUITransform;
    public Transform EnemyBarTransform;
    // Editor


    private void Awake()
    {
        InitializeSingletonInstance();
    }
}
