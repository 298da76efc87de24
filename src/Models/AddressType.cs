namespace ObvoFen.Models
{
    /// <summary>
    /// Type of an address in the ARP table.
    /// </summary>
    public enum AddressType
    {
        Dynamic,
        Invalid,
        Static,
        Unknown
    }
}
