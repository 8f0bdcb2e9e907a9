namespace CallAccountingSystem
{
    /// <summary>
    /// sound control
    /// </summary>
    interface ISoundControl
    {
        /// <summary>
        /// This runs one step of sound processing. The interface sets no contract for when it is
        /// called.
        /// </summary>
        void DoProcess();

        bool Enable { get; }
    }
}
