using UnityEngine;

/// <summary>
/// Base of every asset kept in an ObjectDatabase, which finds it by ID.
/// </summary>
public abstract class DatabaseScriptableObject : ScriptableObject
{
    public string ID = string.Empty;
}
