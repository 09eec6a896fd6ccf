namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO
{
    /// <summary>
    /// concordanza SRU su VMS Options
    /// </summary>
    public enum ModuleType : byte
    {
        /// <summary>
        /// Byte-backed. Values must stay in step with the SRU VMS Options codes.
        /// </summary>
        Text = 84,  // T        = 84
        Graphic = 71 // G     = 71
    }
}
