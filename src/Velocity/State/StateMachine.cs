using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Velocity.State
{
	/// <summary>
	/// Runs named states one after another on a worker thread; each Enter returns the next state's
	/// name.
	/// </summary>
	public class StateMachine
	{
		private Dictionary<String, IState> m_states = new Dictionary<string, IState> ();

		private string m_currentState;

		private CancellationTokenSource m_tokenSource = new CancellationTokenSource ();

		private Queue<Task<string>> m_stateTaskQueue = new Queue<Task<string>> ();
		private Object m_queueLock = new Object ();

		private Thread m_messageThread;

		private object m_presistent;

		#region Constructors

		/// <summary>
		/// Cancelling here also leaves the current state when the machine is collected.
		/// </summary>
		~StateMachine ()
		{
			Cancel ();
		}

		public StateMachine (object presistent = null)
		{
			m_presistent = presistent;
		}

		#endregion

		#region Task Queueing

		private void ThreadRun (CancellationToken token)
		{
			try
			{
				while (true)
				{
					token.ThrowIfCancellationRequested ();

					Task<string> task;
					lock (m_queueLock)
					{
						if (m_stateTaskQueue.Count > 0)
						{
							// Tasks run in queue order on this thread, so Cancel's Join waits for
							// the running one; the thread exits once the queue is empty.
							task = m_stateTaskQueue.Dequeue ();
						}
						else
						{
							break;
						}
					}
					task.RunSynchronously ();
				}
			}
			catch (OperationCanceledException) { }
		}

		private void StartThreadIfNeeded ()
		{
			lock (m_queueLock)
			{
				if (m_messageThread != null && m_messageThread.IsAlive)
				{
					return;
				}
			}

			// A new thread is only made when none is alive.
			m_messageThread = new Thread (() =>
			{
				ThreadRun (m_tokenSource.Token);
			});

			m_messageThread.Start ();
		}

		#endregion

		#region State Running && Making

		private Task<string> BuildRunTask (string state, CancellationToken token)
		{
			return new Task<string> ( () =>
			{
				// Leaving the previous resting state first keeps at most one state entered at a
				// time.
				if (m_currentState != null)
				{
					m_states [m_currentState].Leave (m_presistent);

					m_currentState = null;
				}

				// A task that Cancel ends before it ran enters no state.
				string next = token.IsCancellationRequested ? null : state;

				while (next != null && m_states.ContainsKey (next))
				{
					// Capture State locally.
					string capture = next;

					try
					{
						next = m_states [capture].Enter (token, m_presistent);
					}
					catch (StateChangeException ex)
					{
						// The exception's Message names the state to go to next.
						next = ex.Message;
					}
					catch (OperationCanceledException)
					{
						next = null;
					}
					finally
					{
						// A state returning a next name is left; one returning null stays current
						// until the next run or Cancel.
						if (next != null)
						{
							m_states [capture].Leave (m_presistent);
						}
						else
						{
							m_currentState = capture;
						}
					}
				}

				// Orderly Shutdown? OrderlyShutdown!
				if (token.IsCancellationRequested)
				{
					next = null;
				}

				return next;
			});
		}

		#endregion

		#region PUBLIC API

		public void Add (String name, IState state)
		{
			if (name == null || state == null)
			{
				throw new ArgumentNullException ();
			}

			if (name == "")
			{
				throw new Exception ("State name cannot be empty.");
			}

			m_states.Add (name, state);
		}

		public void Cancel ()
		{
			m_tokenSource.Cancel ();
			// A fresh source lets later Begin calls run; tasks already built keep the cancelled
			// token.
			m_tokenSource = new CancellationTokenSource ();

			// Wait for thread to shut down.
			if (m_messageThread != null && m_messageThread.IsAlive)
			{
				m_messageThread.Join ();
				m_messageThread = null;
			}

			lock (m_queueLock)
			{
				// Tasks that never ran end here with their cancelled token, so their Begin returns.
				while (m_stateTaskQueue.Count > 0)
				{
					m_stateTaskQueue.Dequeue ().RunSynchronously ();
				}
			}

			if (m_currentState != null)
			{
				// After the thread has stopped, the resting state is left so no state stays
				// entered.
				m_states [m_currentState].Leave (m_presistent);

				m_currentState = null;
			}
		}

		public String Force (String state)
		{
			Cancel ();
			return Begin (state);
		}

		/// <summary>
		/// Begins technically unending chain of State execution; in practice until chain hits a non-existant or null state.
		/// </summary>
		/// <returns>The name of the non-existant state the chain stopped at. If the chain ended on a null state or was cancelled, null is returned.</returns>
		/// <param name="state">Initial State. If null, acts as a cancellation method (returns null)</param>
		public String Begin (String state)
		{
			// Blocks the caller until the chain ends, returning the unknown state name it stopped
			// at, or null.
			var task = BuildRunTask (state, m_tokenSource.Token);

			lock (m_queueLock)
			{
				m_stateTaskQueue.Enqueue (task);
			}

			StartThreadIfNeeded ();

			return task.Result;
		}

		#endregion
	}
}
