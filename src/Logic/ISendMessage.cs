/*
 * Takes a batch of OperativeStatus items to send and returns nothing.
 */
using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Logic
{
    public interface ISendMessage
    {
        void ProcessMessages(System.Collections.Generic.List<OperativeStatus> messagesToSend);
    }
}
