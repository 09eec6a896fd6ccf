/*
 * Per-sign record that IStatusCache stores by sign id: SNMP version and community strings, the
 * module list, and current versus desired message ids with the time of the last confirmed
 * activation.
 */
using System;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO
{
    public class SignDTO
    {
        public int SignId { get; set; }
        public string Uid { get; set; }
        public SnmpVersion SnmpVersion { get; set; }
        public string ReadCommunity { get; set; }
        public string WriteCommunity { get; set; }

        public List<ModuleMultiDTO> Modules { get; set; }

        public int CurrentMessageId { get; set; }
        public int DesideredMessageId { get; set; }
        public DateTime LastConfirmedActivateMsg { get; set; }
    }
}
