/*
 * Runs one state at a time, chosen from instances registered by type. ChangeState exits the
 * current state, looks up the registered instance and enters it with the property bag; Update
 * forwards to whichever state is current.
 */
using System;
using System.Collections.Generic;

public class StateController
{
	private IState _currentState;

	private readonly Dictionary<Type, IState> _instantiatedStates = new Dictionary<Type, IState>();

	public PlayerData Player { get; set; }

	public StateController()
	{
		Player = new PlayerData();
	}

	public void Update()
	{
		if (_currentState == null)
			return;

		_currentState.Update();
	}

	public void ChangeState<T>(IDictionary<string, string> propertyBag = null) where T : IState
	{
		if (_currentState != null)
		{
			_currentState.Exit();
		}

		// An unregistered type throws KeyNotFoundException, and by then the old state's Exit has
		// already run.
		_currentState = _instantiatedStates[typeof (T)];
		_currentState.Enter(propertyBag);
	}

	public void RegisterState(IState state)
	{
		// Registering a second state of the same type throws in Add.
		_instantiatedStates.Add(state.GetType(), state);
		state.Controller = this;
	}
}
