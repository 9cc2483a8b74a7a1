using Roost;
using UnityEngine;

/// <summary>
/// A player profile statistic (kills, revives, ...) that achievements count.
/// </summary>
[CreateAssetMenu]
public class Stat : DatabaseScriptableObject
{
    /// <summary>
    /// The stat database of the gameplay database the ApplicationManager holds.
    /// </summary>
    public static StatDatabase Database
    {
        get { return ApplicationManager.Instance.GameplayDatabase.StatDatabase; }
    }
}
