namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO
{
    /// <summary>
    /// concordanza SRU su VMS Options
    /// </summary>
    public enum EffectType : byte
    {
        /// <summary>
        /// Byte-backed. Changing a value breaks the agreement with the SRU VMS Options codes.
        /// </summary>
        Fisso = 70,    // Fisso = 70
        Lampeggio = 76, // Lampeggio = 76
        Alternato = 65  //Alternato = 65
    }
}
