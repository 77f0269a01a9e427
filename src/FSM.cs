using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// State machine component, added to its owner's GameObject by CreateFSM. Disabling it pauses the
/// current state's Update. The first registered state is entered on the FSM's first Update, unless
/// a ChangeState came before, so owners may finish their setup after AddFSMState.
/// </summary>
public class FSM : MonoBehaviour
{
	[Serializable]
	public class FSMState
	{
		[NonSerialized] public MonoBehaviour owner;
		[NonSerialized] public FSM fsm;
		[NonSerialized] public bool initialState;

		public virtual void Init() {}

		// _parameters may be null.
		public virtual void Enter(Hashtable _parameters) {}

		public virtual void Exit(FSM.FSMState _nextState) {}

		public virtual void Update() {}

		public void ChangeState(FSMState _nextState, Hashtable _parameters = null)
		{
			fsm.ChangeState(_nextState, _parameters);
		}

		public override string ToString()
		{
			return GetType().Name;
		}
	}

	public delegate void StateChangeHandler(FSMState _oldState, FSMState _newState);
	public event StateChangeHandler OnStateChange;

	private MonoBehaviour owner;
	private readonly List<FSMState> states = new List<FSMState>();
	// The states visited, oldest first, ending with the current one. Going back to a state that
	// is already in it drops what came after it, so the record never loops.
	private readonly List<FSMState> record = new List<FSMState>();
	private FSMState currentState;
	private FSMState previousState;
	private float enterTime;

	public static FSM CreateFSM(MonoBehaviour _owner)
	{
		FSM fsm = _owner.gameObject.AddComponent<FSM>();
		fsm.owner = _owner;
		return fsm;
	}

	/// <summary>
	/// Later calls add states and keep the current one.
	/// </summary>
	public void AddFSMState(params FSMState[] _states)
	{
		foreach (FSMState state in _states)
		{
			state.owner = owner;
			state.fsm = this;
			state.initialState = states.Count == 0;
			states.Add(state);
			state.Init();
		}
	}

	/// <summary>
	/// The machine is already in the new state when OnStateChange is raised and when Enter runs,
	/// and GetPreviousState gives the state left. An Enter may change state again.
	/// </summary>
	public void ChangeState(FSMState _nextState, Hashtable _parameters = null)
	{
		FSMState oldState = currentState;
		if (oldState != null)
		{
			oldState.Exit(_nextState);
		}
		previousState = oldState;
		currentState = _nextState;
		enterTime = Time.time;

		int index = record.IndexOf(_nextState);
		if (index >= 0)
		{
			record.RemoveRange(index + 1, record.Count - index - 1);
		}
		else
		{
			record.Add(_nextState);
		}

		if (OnStateChange != null)
		{
			OnStateChange(oldState, _nextState);
		}
		_nextState.Enter(_parameters);
	}

	/// <summary>
	/// Goes back to the state visited before the current one; does nothing at the first one.
	/// </summary>
	public void ChangeToPreviousStateInRecord()
	{
		if (record.Count < 2)
		{
			return;
		}
		ChangeState(record[record.Count - 2]);
	}

	public FSMState GetCurrentState()
	{
		return currentState;
	}

	public FSMState GetPreviousState()
	{
		return previousState;
	}

	// Seconds of scaled time since the current state was entered.
	public float GetTimeInCurrentState()
	{
		return currentState == null ? 0f : Time.time - enterTime;
	}

	private void Update()
	{
		if (currentState == null && states.Count > 0)
		{
			ChangeState(states[0], new Hashtable() { { "isFirstTime", true } });
		}
		if (currentState != null)
		{
			currentState.Update();
		}
	}
}
