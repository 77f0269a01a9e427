using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The timed tasks of every owner, one manager per task type enum. It runs nothing by itself: the
/// game calls Update every frame, which completes the tasks whose time is up, and Freeze while a
/// race runs. Tasks are stored by the game: Restore hands the manager a saved list, which then is
/// its live list, so saving that list object saves the tasks.
/// </summary>
public class TaskManager<T>
{
	private static TaskManager<T> instance;
	public static TaskManager<T> Instance
	{
		get
		{
			if (instance == null)
				instance = new TaskManager<T>();
			return instance;
		}
	}

	/// <summary>
	/// Raised after a task is added, and after a completed one is removed (its status is then
	/// COMPLETED or QUICK_COMPLETED). Cancelled tasks raise nothing.
	/// </summary>
	public event Action<Task<T>> OnTaskCreated;
	public event Action<Task<T>> OnTaskCompleted;

	private List<Task<T>> tasks = new List<Task<T>>();
	private bool frozen;

	/// <summary>
	/// Starts a task of the given seconds for the owner, unless the owner already has its maximum
	/// of active tasks (then null). The data is kept with the task; a paused task waits for
	/// ChangeStatus(PROGRESS).
	/// </summary>
	public Task<T> CreateTask(AbstractEntity _owner, int _seconds, T _type, string _data, bool _paused)
	{
		string id = _owner.GetId();
		if (tasks.FindAll(t => t.ownerId == id).Count >= _owner.GetMaxActivesTasks())
		{
			Debug.LogWarning("Task " + _type + " not created: " + id + " has its maximum of active tasks");
			return null;
		}

		Task<T> task = new Task<T>(id, Mathf.Max(0, _seconds), _type, _data);
		task.onFinished = OnTaskFinished;
		tasks.Add(task);
		if (_paused)
			task.ChangeStatus(Status.PAUSED);
		else if (frozen)
			task.ChangeStatus(Status.FREEZED);

		if (OnTaskCreated != null)
			OnTaskCreated(task);
		return task;
	}

	public Task<T> GetFirstActiveTask(AbstractEntity _owner, T _type)
	{
		if (_owner == null)
			return null;
		string id = _owner.GetId();
		return tasks.Find(t => t.ownerId == id && EqualityComparer<T>.Default.Equals(t.type, _type));
	}

	public List<Task<T>> GetActiveTasks(T _type)
	{
		return tasks.FindAll(t => EqualityComparer<T>.Default.Equals(t.type, _type));
	}

	/// <summary>
	/// Completes, earliest first, the running tasks whose time is up. Does nothing while frozen.
	/// </summary>
	public void Update()
	{
		if (frozen)
			return;
		long now = DateTime.UtcNow.Ticks;
		List<Task<T>> due = tasks.FindAll(t => t.status == Status.PROGRESS && t.endTime <= now);
		due.Sort((a, b) => a.endTime.CompareTo(b.endTime));
		foreach (Task<T> task in due)
		{
			task.ChangeStatus(Status.COMPLETED);
		}
	}

	/// <summary>
	/// Freezing marks the running tasks FREEZED: their time runs on, but none completes until
	/// unfrozen. Paused tasks stay paused.
	/// </summary>
	public void Freeze(bool _freeze)
	{
		frozen = _freeze;
		foreach (Task<T> task in tasks)
		{
			FitFreeze(task);
		}
	}

	/// <summary>
	/// Takes a saved list as the live task list. Finished tasks are dropped; the tasks whose time
	/// ran out while the game was closed complete at the next Update.
	/// </summary>
	public void Restore(List<Task<T>> _tasks)
	{
		// A restored list is a new start of the game, which runs unfrozen.
		frozen = false;
		tasks = _tasks ?? new List<Task<T>>();
		tasks.RemoveAll(t => !t.IsActive());
		foreach (Task<T> task in tasks)
		{
			task.onFinished = OnTaskFinished;
			FitFreeze(task);
		}
	}

	private void FitFreeze(Task<T> _task)
	{
		if (frozen && _task.status == Status.PROGRESS)
			_task.ChangeStatus(Status.FREEZED);
		else if (!frozen && _task.status == Status.FREEZED)
			_task.ChangeStatus(Status.PROGRESS);
	}

	private void OnTaskFinished(Task<T> _task)
	{
		tasks.Remove(_task);
		if (_task.status != Status.CANCELLED && OnTaskCompleted != null)
			OnTaskCompleted(_task);
	}
}
