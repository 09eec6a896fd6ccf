namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO
{
    /// <summary>
    /// ENUM LATO SRU NEL PROGETTO OMONIMO
    /// </summary>
    public enum ControllerErrorFlags
    {
        /// <summary>
        /// Each member is a separate bit, so values can be combined with OR. Zero means no error.
        /// </summary>
        None = 0,

        otherControllerError = 0x0001,

        PROMError = 0x0002,

        ProgramProcessorError = 0x0004,

        RAMError = 0x0008,

        ControllerToDisplayInterfaceError = 0x0010
    }
}
