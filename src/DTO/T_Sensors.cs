using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Schema;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO
{
    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlRootAttribute("sensorsStatus", Namespace = "", IsNullable = false)]
    public partial class T_Sensors
    {
        private T_Light[] lightField;
        private T_Temperature[] tempField;

        [XmlArrayItemAttribute("lightSensor", Namespace = "", IsNullable = false)]
        public T_Light[] light
        {
            get
            {
                return this.lightField;
            }
            set
            {
                this.lightField = value;
            }
        }

        [XmlArrayItemAttribute("tempSensor", Namespace = "", IsNullable = false)]
        public T_Temperature[] Temperature
        {
            get
            {
                return this.tempField;
            }
            set
            {
                this.tempField = value;
            }
        }   
    }
}
