using System.Collections.Generic;
using System;

public class StateMachine
{
	private State curState = null;

	/// <summary>
	/// Paused states in push order; the last entry is the one PopState resumes.
	/// </summary>
	private List<State> stateStack = new List<State>();

	/// <summary>
	/// One cached instance per state type, so re-entering a type reuses the same object.
	/// </summary>
	private Dictionary<Type, State> stateDic = new Dictionary<Type, State>();

	public State currentState { get { return curState; } }
	
	public StateMachine( Type[] stateTypes )
	{
		for(int i = 0; i<stateTypes.Length; ++i){
			Type stateType = stateTypes[i];
			// Needs a parameterless constructor; a type that is not a State is stored as null, and
			// ChangeState or PushState then does nothing.
			State state = Activator.CreateInstance(stateType) as State;
			stateDic.Add(stateType, state);
		}
	}

	~StateMachine()
	{
		foreach (var items in stateDic)
			items.Value.OnClear();
		
		stateStack.Clear();
		stateDic.Clear();
		curState = null;
	}

	public State GetState(Type stateType)
	{
		State state = null;
		// Unregistered types are created on first request and cached like constructor-supplied
		// ones.
		if (!stateDic.TryGetValue(stateType, out state))
		{
			state = Activator.CreateInstance(stateType) as State;
			stateDic.Add(stateType, state);
		}
		return state;
	}

	public void ChangeState(Type stateType)
	{
		State state = GetState(stateType);
		ChangeState(state);
	}

	private void ChangeState(State state)
	{
		if (state == null || curState == state)
			return;

		if (curState != null)
			curState.OnExit();

		curState = state;
		curState.OnEnter();

		// Replacing the state also exits every paused state and discards the stack, so PopState
		// afterwards does nothing.
		for (int i = 0; i < stateStack.Count; ++i)
			if (stateStack[i] != curState)
				stateStack[i].OnExit();
		stateStack.Clear();
	}

	public void Update(float deltaTime)
	{
		if (curState != null)
			curState.OnUpdate(deltaTime);
	}

	public void FixedUpdate(float deltaTime)
	{
		if (curState != null)
			curState.OnFixedUpdate(deltaTime);
	}

	public void PushState(Type stateType)
	{
		State state = GetState(stateType);
		PushState(state);
	}

	private void PushState(State state)
	{
		if (state == null || curState == state)
			return;

		if (curState != null)
		{
			curState.OnPause();
			stateStack.Add(curState);
		}

		curState = state;

		// Pushing a state that is already paused resumes it. Example: A current, push B gives
		// stack [A]; push A gives stack [B] and A resumes.
		if (stateStack.Contains(curState))
		{
			stateStack.Remove(curState);
			curState.OnResume();
		}
		else
		{
			curState.OnEnter();
		}
	}

	public void PopState()
	{
		int idx = stateStack.Count - 1;
		// With nothing paused, the current state stays active and receives no exit.
		if (stateStack.Count <= 0)
			return;

		if (curState != null)
			curState.OnExit();

		curState = stateStack[idx];
		stateStack.RemoveAt(idx);

		curState.OnResume();
	}
}
