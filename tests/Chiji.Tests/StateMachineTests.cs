/*
 * Checks the order of the StateMachine's calls into its states: each test clears the shared Log,
 * drives a machine built from the given state types, then compares Log with the expected sequence
 * of Enter, Exit, Pause and Resume entries.
 */
using System.Collections.Generic;
using Xunit;

namespace Chiji.Tests
{
    // StateMachine as the start uses it: states are entered, left, paused and resumed in order.
    public class StateMachineTests
    {
        /// <summary>
        /// Static and shared by every test, so each test clears it first; the assembly runs its
        /// tests one at a time, so the clears don't overlap.
        /// </summary>
        public static readonly List<string> Log = new List<string>();

        /// <summary>
        /// Each hook logs its runtime type's name, so A, B and C log as "A.Enter" and so on without
        /// overrides of their own.
        /// </summary>
        public class RecordingState : State
        {
            public override void OnEnter() { Log.Add(GetType().Name + ".Enter"); }
            public override void OnExit() { Log.Add(GetType().Name + ".Exit"); }
            public override void OnPause() { Log.Add(GetType().Name + ".Pause"); }
            public override void OnResume() { Log.Add(GetType().Name + ".Resume"); }
        }
        public class A : RecordingState { }
        public class B : RecordingState { }
        public class C : RecordingState { }

        [Fact]
        public void ChangeState_LeavesOldEntersNew_AndClearsPushedStates()
        {
            Log.Clear();
            var machine = new StateMachine(new[] { typeof(A), typeof(B), typeof(C) });
            machine.ChangeState(typeof(A));
            machine.PushState(typeof(B));
            machine.ChangeState(typeof(C));
            // Pushing B pauses A; changing to C exits B, enters C and only then exits A, the
            // paused state beneath.
            Assert.Equal(new[] { "A.Enter", "A.Pause", "B.Enter", "B.Exit", "C.Enter", "A.Exit" }, Log);
            Assert.IsType<C>(machine.currentState);

            Log.Clear();
            // Nothing is pushed after the change, so popping keeps C current and logs nothing.
            machine.PopState();
            Assert.Empty(Log);
            Assert.IsType<C>(machine.currentState);
        }

        [Fact]
        public void PushAndPop_PauseAndResume()
        {
            Log.Clear();
            var machine = new StateMachine(new[] { typeof(A), typeof(B) });
            machine.ChangeState(typeof(A));
            machine.PushState(typeof(B));
            machine.PopState();
            Assert.Equal(new[] { "A.Enter", "A.Pause", "B.Enter", "B.Exit", "A.Resume" }, Log);
            Assert.IsType<A>(machine.currentState);
        }

        [Fact]
        public void ReenteringCurrentState_DoesNothing()
        {
            Log.Clear();
            var machine = new StateMachine(new[] { typeof(A) });
            machine.ChangeState(typeof(A));
            machine.ChangeState(typeof(A));
            machine.PushState(typeof(A));
            Assert.Equal(new[] { "A.Enter" }, Log);
        }
    }
}
