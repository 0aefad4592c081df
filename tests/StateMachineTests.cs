using System.Collections.Generic;
using System.Threading;
using Velocity.State;
using Xunit;

namespace Tests
{
    public class StateMachineTests
    {
        private readonly List<string> log = new List<string>();

        /// <summary>A state that logs its Enter and Leave and answers next, or throws a jump to it.</summary>
        private class Step : IState
        {
            public readonly string Name;
            private readonly string next;
            private readonly bool jump;
            private readonly List<string> log;

            public Step(List<string> log, string name, string next, bool jump = false)
            {
                this.log = log;
                Name = name;
                this.next = next;
                this.jump = jump;
            }

            public string Enter(CancellationToken token, object presistent)
            {
                log.Add("enter " + Name);
                if (jump)
                    throw new StateChangeException(next);
                return next;
            }

            public void Leave(object presistent)
            {
                log.Add("leave " + Name);
            }
        }

        /// <summary>A state that stays in Enter until the machine is cancelled.</summary>
        private class Waiting : IState
        {
            private readonly List<string> log;
            public readonly ManualResetEventSlim Entered = new ManualResetEventSlim();

            public Waiting(List<string> log)
            {
                this.log = log;
            }

            public string Enter(CancellationToken token, object presistent)
            {
                log.Add("enter wait");
                Entered.Set();
                token.WaitHandle.WaitOne();
                return null;
            }

            public void Leave(object presistent)
            {
                log.Add("leave wait");
            }
        }

        private StateMachine Machine(params Step[] steps)
        {
            var machine = new StateMachine();
            foreach (var step in steps)
                machine.Add(step.Name, step);
            return machine;
        }

        [Fact]
        public void ChainRunsUntilNullOrAnUnknownName()
        {
            var machine = Machine(new Step(log, "a", "b"), new Step(log, "b", null), new Step(log, "c", "nowhere"));

            Assert.Null(machine.Begin("a"));
            Assert.Equal(new[] { "enter a", "leave a", "enter b" }, log);

            Assert.Equal("nowhere", machine.Begin("c"));
            Assert.Equal(new[] { "enter a", "leave a", "enter b", "leave b", "enter c", "leave c" }, log);
        }

        [Fact]
        public void StateChangeExceptionJumpsToTheNamedState()
        {
            var machine = Machine(new Step(log, "a", "c", jump: true), new Step(log, "b", null), new Step(log, "c", null));

            Assert.Null(machine.Begin("a"));
            Assert.Equal(new[] { "enter a", "leave a", "enter c" }, log);
        }

        [Fact]
        public void CancelFromAnotherThreadWaitsForTheRunningStateAndEndsQueuedBegins()
        {
            var waiting = new Waiting(log);
            var machine = Machine(new Step(log, "b", null));
            machine.Add("wait", waiting);
            new Thread(() => machine.Begin("wait")) { IsBackground = true }.Start();
            Assert.True(waiting.Entered.Wait(5000));
            string queued = "not returned";
            var second = new Thread(() => queued = machine.Begin("b")) { IsBackground = true };
            second.Start();
            Assert.True(SpinWait.SpinUntil(() => (second.ThreadState & ThreadState.WaitSleepJoin) != 0, 5000));

            machine.Cancel();

            Assert.Equal(new[] { "enter wait", "leave wait" }, log);
            Assert.True(second.Join(5000));
            Assert.Null(queued);
            Assert.Equal(new[] { "enter wait", "leave wait" }, log);
        }

        [Fact]
        public void CancelLeavesTheRestingStateAndForceBeginsAgain()
        {
            var machine = Machine(new Step(log, "a", null), new Step(log, "b", null));
            machine.Begin("a");

            machine.Cancel();
            Assert.Equal(new[] { "enter a", "leave a" }, log);

            machine.Begin("a");
            Assert.Null(machine.Force("b"));
            Assert.Equal(new[] { "enter a", "leave a", "enter a", "leave a", "enter b" }, log);
        }
    }
}
