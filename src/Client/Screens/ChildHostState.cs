/*
 * Opens a LoadingState child only when the shared LoadingState is not already open, and then
 * invokes ChildAddedCallback after adding it.
 */
using System;

namespace Client.Screens {
    public class ChildHostState : State {
        public Action ChildAddedCallback;

        public ChildHostState() {
        }

        public virtual void EnsureChildOpen() {
            if (!State.GetState<LoadingState>().IsOpen()) {
                this.AddChild<LoadingState>();
                this.ChildAddedCallback.Invoke();
            }
        }
    }
}
