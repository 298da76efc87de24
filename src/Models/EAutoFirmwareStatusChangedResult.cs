namespace ObvoFen.Models
{
    /// <summary>
    /// Outcome of switching the printer's automatic firmware update. The order is fixed: the error texts
    /// are indexed by it.
    /// </summary>
    public enum EAutoFirmwareStatusChangedResult
    {
        Success,
        Error,
        NotIdle,
        Timeout,

        /// <summary>
        /// The printer took the new setting: the same value as Success.
        /// </summary>
        Changed = Success
    }
}
