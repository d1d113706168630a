namespace Network
{
    /// <summary>
    /// A panel shown over the screens, with its own layout; it handles its input every frame.
    /// </summary>
    public class PanelBase : State
    {
        public virtual void HandleInput()
        {
        }

        /// <summary>
        /// HandleInput runs after the base update, once per frame.
        /// </summary>
        public override void OnUpdate2()
        {
            base.OnUpdate2();
            HandleInput();
        }
    }
}
