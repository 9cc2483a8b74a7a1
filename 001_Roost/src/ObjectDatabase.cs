using Roost;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Base class for every lookup asset: a list of entries plus a fallback default.
/// </summary>
public abstract class ObjectDatabase<T> : ScriptableObject where T : DatabaseScriptableObject
{
    [SerializeField] T m_default;

	[SerializeField] List<T> m_data = new List<T>();

	public T GetDefault()
	{
		return m_default;
	}

	/// <summary>
	/// Returns the live list, not a copy.
	/// </summary>
	public IEnumerable<T> GetData()
	{
		return m_data;
	}

	/// <summary>
	/// Replaces the list with a copy of data.
	/// </summary>
	public void SetData(IEnumerable<T> data)
	{
		m_data = new List<T>(data);
	}

	/// <summary>
	/// Attempts to find an object by ID. If the ID is not found, return the default value.
	/// </summary>
	public T FindOrGetDefault(string ID)
	{
		// Null when the ID is missing and also when no default is assigned.
		T result = Find(ID);

		if(result == null)
		{
			result = GetDefault();
		}

		return result;
	}

	/// <summary>
	/// Attempts to find an object by ID, or return null if / when no result is found.
	/// </summary>
	public T Find(string ID)
	{
		T result = null;

		// IDs should be unique; with duplicates the first in the list wins.
		result = m_data.FirstOrDefault(item => item.ID == ID);
		return result;
	}
}
