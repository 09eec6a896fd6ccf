/*
 * Getter-only view of the message, LED threshold and timeout settings; NTCIP1203Config implements
 * it and adds public setters.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config
{
    public interface INTCIP1203Config
    {
        int MessageDuration { get; }
        string MessageOwner { get; }
        int MessagePriority { get; }
        int LedProblemThreshold_1 { get; }
        int LedProblemThreshold_2 { get; }
        int TimeoutToFlushVisStatusWhenDownInMinutes { get; }
    }    
}
