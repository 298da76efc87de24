namespace ObvoFen.Models
{
    /// <summary>
    /// The printer's automatic firmware update setting. The order is fixed: the result page's texts are
    /// indexed by it.
    /// </summary>
    public enum EAutoFirmwareUpdateStatus
    {
        Enabled,
        Disabled,
        NotDetected
    }
}
