namespace BrireNex
{
    /// <summary>
    /// Relay board interface.
    /// Indicates the state of all available relays and change a relay state.
    /// </summary>
    public interface IRelayBoard
    {
        void SetState(int iRelay, bool bState);

        bool GetState(int iRelay);

        /// <summary>
        /// Returns all relay states in one array.
        /// </summary>
        bool[] GetStates();
    }
}
