namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
    /// <summary>
    /// Starts at 2. Values 0 and 1 have no member.
    /// </summary>
    public enum EnumDmsMessageMemoryType
    {
        permanent = 2,
        changeable = 3,
        Volatile = 4,   // volatile occupa la memoria permanente per scambo dei messaggi -> clean up, max 5 minuti dopo l'izilizzo
        currentBuffer = 5, // here we need to put the message to be displayed (current immediate message...)
        schedule = 6,
        blank = 7
    }
}
