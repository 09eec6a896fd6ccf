// Stand-in for Braroro.Elvovia.TC.Libs.DataModels (the maker's chassis, not to be had here): the data models that
// the adapter reads from the status map and the queues and builds and sends.
using System;
using System.Collections;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.Abstractions.Mapping;
using Newtonsoft.Json;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public enum AssetType
    {
        Sign
    }

    /// <summary>
    /// Numbered by severity: a status replaces a lower one.
    /// </summary>
    public enum WellKnownVariableMessageSignStatusType
    {
        Unknown = 0,
        Normal = 1,
        Warning = 2,
        Expired = 3
    }

    public class Parameter
    {
        public Parameter(string key, object value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }

        public object Value { get; set; }
    }

    public class Asset
    {
        public int Id { get; set; }
        public string Uid { get; set; }
        public string Description { get; set; }
        public List<Parameter> Parameters { get; set; }
    }

    public class OperativeStatus
    {
        public string AssociatedAsset { get; set; }
        public DateTime StatusTime { get; set; }
        public List<Parameter> Parameters { get; set; }
    }

    [JsonObject]
    public class OperativeStatusCollection : IEnumerable<OperativeStatus>
    {
        public OperativeStatusCollection(List<OperativeStatus> Items)
        {
            this.Items = Items;
        }

        public List<OperativeStatus> Items { get; }

        public IEnumerator<OperativeStatus> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DiagnosticStatus
    {
        public string AssociatedAsset { get; set; }
        public DateTime StatusTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public int Status { get; set; }
    }

    public class DiagnosticStatusCollection
    {
        public DiagnosticStatusCollection(params DiagnosticStatus[] items)
        {
            Items = items;
        }

        public DiagnosticStatus[] Items { get; }
    }

    public class Alarm
    {
        public string AssociatedAsset { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public DateTime StartTime { get; set; }
        public List<Parameter> Parameters { get; set; } = new List<Parameter>();

        public void AddOrUpdateParameter(string key, object value)
        {
            Parameters.RemoveAll(p => p.Key == key);
            Parameters.Add(new Parameter(key, value));
        }
    }

    public class AssetAlarms
    {
        public string AssetUid { get; set; }
        public Alarm[] Alarms { get; set; }
    }
}

namespace Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest.Mapping
{
    public class ServiceRequestMapper : IMapperConfig
    {
    }
}
