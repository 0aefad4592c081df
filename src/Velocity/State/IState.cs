using System.Threading;

namespace Velocity.State
{
    /// <summary>
    /// The interface for the VelocityStateMAchine.
    /// </summary>
    public interface IState
    {
        /// <summary>
        /// Called when the state is transitioned to. 
        /// Should not block.
        /// </summary>
        string Enter(CancellationToken token, object presistent);

        /// <summary>
        /// Called when the state is transitioned away. Should be quick.
        /// </summary>
        void Leave(object presistent);
    }
}
