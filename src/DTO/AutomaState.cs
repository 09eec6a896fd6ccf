namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO
{
    /// <summary>
    /// Numbered 0 to 5 in declared order, so inserting or reordering members changes their values.
    /// The default value is READY.
    /// </summary>
    public enum AutomaState
    {
        /// <summary>
        /// Uninizialized state of pannel
        /// </summary>
        READY,

        /// <summary>
        /// Get Diagnositc of pannel
        /// </summary>
        GETVMSDIAGNO,

        /// <summary>
        /// Set Time Out
        /// </summary>
        SETTIMEOUT,

        /// <summary>
        /// Wait for complete of setTimeout
        /// </summary>
        WAITFORCOMPLETEMSG,

        /// <summary>
        /// Set Message
        /// </summary>
        SETMESSAGE,

        /// <summary>
        /// Wait for complete of sendMessage
        /// </summary>
        WAITFORSENDMSGISFINISHED
    }
}
