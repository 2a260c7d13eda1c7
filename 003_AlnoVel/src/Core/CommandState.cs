namespace AlnoVel.Core
{
    /// <summary>
    ///     State of the command runner.
    /// </summary>
    public enum CommandState
    {
        /// <summary>
        ///     Not in use.
        /// </summary>
        Off,

        /// <summary>
        /// Ready for use with no request in progress.
        /// </summary>
        Idle,

        /// <summary>
        ///     Request sent to server.
        /// </summary>
        Requesting,

        /// <summary>
        ///     Server reply received.
        /// </summary>
        Done,

        /// <summary>
        ///     Request failed.
        /// </summary>
        Error
    }
}
