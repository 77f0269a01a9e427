using UnityEngine;
using System;

/// <summary>
/// One timed task of an owner, counted in real time (UTC), so it also runs on while the game is
/// closed. Plain public fields, so a list of tasks round-trips through LitJson. While PAUSED the
/// clock stops and the remaining seconds are kept; while FREEZED (the manager is frozen) the
/// clock runs on, but the task is not completed until the manager is unfrozen.
/// </summary>
public class Task<T>
{
	public string ownerId;
	public T type;
	public Status status = Status.PROGRESS;
	public int lengthInSeconds;
	public string data;
	/// <summary>
	/// UTC ticks at which the task ends, unless PAUSED.
	/// </summary>
	public long endTime;
	/// <summary>
	/// Seconds left when the task was paused.
	/// </summary>
	public float pausedSeconds;

	/// <summary>
	/// Set by the manager that holds the task; called when the task finishes (completed or
	/// cancelled). Not public, so LitJson leaves it out.
	/// </summary>
	internal Action<Task<T>> onFinished;

	public Task() {}

	public Task(string _ownerId, int _seconds, T _type, string _data)
	{
		ownerId = _ownerId;
		type = _type;
		data = _data;
		lengthInSeconds = _seconds;
		endTime = DateTime.UtcNow.Ticks + TimeSpan.TicksPerSecond * _seconds;
	}

	public bool IsActive()
	{
		return status == Status.PROGRESS || status == Status.PAUSED || status == Status.FREEZED;
	}

	public float GetRemainingSeconds()
	{
		if (status == Status.PAUSED)
			return pausedSeconds;
		if (!IsActive())
			return 0f;
		return Mathf.Max(0f, (float)TimeSpan.FromTicks(endTime - DateTime.UtcNow.Ticks).TotalSeconds);
	}

	/// <summary>
	/// From 0 at the start to 1 at the end; a task of no length is done.
	/// </summary>
	public float GetProgress()
	{
		if (lengthInSeconds <= 0)
			return 1f;
		return Mathf.Clamp01(1f - GetRemainingSeconds() / lengthInSeconds);
	}

	/// <summary>
	/// Halves the remaining time; the length stays, so the progress jumps forward.
	/// </summary>
	public void SplitTimeProgress()
	{
		SetRemainingSeconds(GetRemainingSeconds() * 0.5f);
	}

	/// <summary>
	/// COMPLETED or QUICK_COMPLETED finishes the task now, CANCELLED drops it, PAUSED stops its
	/// clock, PROGRESS restarts a paused clock, FREEZED holds its completion.
	/// </summary>
	public void ChangeStatus(Status _status)
	{
		if (!IsActive() || status == _status)
			return;

		switch (_status)
		{
		case Status.COMPLETED:
		case Status.QUICK_COMPLETED:
		case Status.CANCELLED:
			// A task completed on time keeps its end, so a handler can tell how late it ran out.
			if (_status != Status.COMPLETED)
				SetRemainingSeconds(0f);
			status = _status;
			if (onFinished != null)
				onFinished(this);
			break;
		case Status.PAUSED:
			pausedSeconds = GetRemainingSeconds();
			status = _status;
			break;
		case Status.PROGRESS:
		case Status.FREEZED:
			// Only a paused clock starts again from its kept seconds; between PROGRESS and FREEZED
			// the end stays, so the time a frozen task ran over still counts.
			Status old = status;
			status = _status;
			if (old == Status.PAUSED)
				SetRemainingSeconds(pausedSeconds);
			break;
		}
	}

	/// <summary>
	/// Remaining time (plus extraSeconds) in the largest units that fit: "2d 05h", "3h 07m",
	/// or "mm:ss" under an hour.
	/// </summary>
	public string GetAutoFormatedDate(float _extraSeconds = 0f)
	{
		int seconds = Mathf.CeilToInt(GetRemainingSeconds() + _extraSeconds);
		TimeSpan span = TimeSpan.FromSeconds(seconds);
		if (span.TotalDays >= 1)
			return (int)span.TotalDays + "d " + span.Hours.ToString("00") + "h";
		if (span.TotalHours >= 1)
			return span.Hours + "h " + span.Minutes.ToString("00") + "m";
		return ((float)seconds).FormatFloatToTime(BravoExtensionMethods.TIME_FORMAT.ToSeconds);
	}

	/// <summary>
	/// Remaining time (plus extraSeconds) as a running clock, "hh:mm:ss", led by the days when
	/// there are any: "2d 05:03:10".
	/// </summary>
	public string GetSpecialAutoFormatedTime(float _extraSeconds)
	{
		TimeSpan span = TimeSpan.FromSeconds(Mathf.CeilToInt(GetRemainingSeconds() + _extraSeconds));
		string clock = span.Hours.ToString("00") + ":" + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
		return span.Days > 0 ? span.Days + "d " + clock : clock;
	}

	private void SetRemainingSeconds(float _seconds)
	{
		if (status == Status.PAUSED)
			pausedSeconds = _seconds;
		else
			endTime = DateTime.UtcNow.Ticks + (long)(_seconds * TimeSpan.TicksPerSecond);
	}
}
