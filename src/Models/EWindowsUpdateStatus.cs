namespace ObvoFen.Models
{
    /// <summary>
    /// Whether Windows has updates pending. The order is fixed: the result page's texts are indexed by it.
    /// </summary>
    public enum EWindowsUpdateStatus
    {
        Updated,
        NotUpdated,
        NotDetected
    }
}
