using System;

/// <summary>
/// An owner of timed tasks.
/// </summary>
[Serializable]
public abstract class AbstractEntity
{
	public abstract int GetMaxActivesTasks();

	public abstract string GetId();
}
