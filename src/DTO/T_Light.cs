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
    [XmlRootAttribute("lightSensor", Namespace = "", IsNullable = false)]
    public partial class T_Light
    {
        // Light Sensor Reference (ex FRONT, BACK, EXT-ID)
        private string lightSensorIdField;

        // Measured value in milliamperes
        private string valueField;

        // Error or warning of measure, some limit for high/low values: foreseen, but see on hardware ...
        private string errorField;

        public string lightSensorId
        {
            get
            {
                return this.lightSensorIdField;
            }
            set
            {
                this.lightSensorIdField = value;
            }
        }

        public string value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }

        public string error
        {
            get
            {
                return this.errorField;
            }
            set
            {
                this.errorField = value;
            }
        }
    }
}
