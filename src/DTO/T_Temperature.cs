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
    [XmlRootAttribute("tempSensor", Namespace = "", IsNullable = false)]
    public partial class T_Temperature
    {
        private string tempSensorIdField;// Temperature Sensor Reference (unique Id in the sign panel)

        private string tempvalueField;// Measured value

        private string temperrorField;// Error or warning of measure (limit for high/low values)

        public string TempSensorId
        {
            get
            {
                return this.tempSensorIdField;
            }
            set
            {
                this.tempSensorIdField = value;
            }
        }

        public string value
        {
            get
            {
                return this.tempvalueField;
            }
            set
            {
                this.tempvalueField = value;
            }
        }

        public string error
        {
            get
            {
                return this.temperrorField;
            }
            set
            {
                this.temperrorField = value;
            }
        }    
    }
}
