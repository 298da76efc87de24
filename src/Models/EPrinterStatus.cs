namespace ObvoFen.Models
{
    /// <summary>
    /// State of the printer's queue. The order is fixed: the result page's texts are indexed by it.
    /// </summary>
    public enum EPrinterStatus
    {
        Online,
        Offline,
        NotDetected
    }
}
