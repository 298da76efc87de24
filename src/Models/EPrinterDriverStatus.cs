namespace ObvoFen.Models
{
    /// <summary>
    /// Whether the printer's driver is up to date. The order is fixed: the result page's texts are indexed
    /// by it.
    /// </summary>
    public enum EPrinterDriverStatus
    {
        Updated,
        NotUpdated,
        NotDetected
    }
}
