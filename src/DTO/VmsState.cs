namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO
{
    /// <summary>
    /// ENUM LATO SRU NEL PROGETTO OMONIMO
    /// </summary>
    public enum VmsState
    {
        /// <summary>
        /// Unknown is zero, so an unset value reads as Unknown.
        /// </summary>
        Unknown = 0,
        Disconnected = 1,
        Connected = 2
    }
}
