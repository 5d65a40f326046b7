/*
 * Base for game states. StateController sets Controller when a state is registered, calls Enter
 * with an optional property bag, calls Update every frame, and calls Exit before the next state is
 * entered.
 */
using System.Collections.Generic;

public abstract class IState
{
	public StateController Controller { get; set; }

	public abstract void Enter(IDictionary<string, string> propertyBag);
	public abstract void Update();
	public abstract void Exit();
}
