/*
 * Key and value pair that XmlSerializer maps to attributes named key and value.
 */
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO
{
    public partial class ParamInfo
    {
        [XmlAttribute()]
        public string key;

        [XmlAttribute()]
        public string value;
    }
}
