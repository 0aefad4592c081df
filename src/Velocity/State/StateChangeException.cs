/*
 * Exception whose message holds a state name; StateMachine catches it during Enter and continues
 * with that name as the next state.
 */
using System;

namespace Velocity.State
{
	public class StateChangeException : Exception
	{
		public StateChangeException ()
			: base ()
		{
		}

		public StateChangeException (string nextState)
			: base (nextState)
		{
		}
	}
}
