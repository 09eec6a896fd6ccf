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
    [XmlRoot("status", Namespace = "", IsNullable = false)]
    public partial class T_Status
    {
        private string dateField;
        private string brightnessField;
        private string brightnessAutoModeField;
        private string heatingSystemField;
        private string doorField;
        private string fanField;
        private T_Sensors SensorsField;

        public string dateTime
        {
            get
            {
                return this.dateField;
            }
            set
            {
                this.dateField = value;
            }
        }
          
        public string brightness
        {
            get
            {
                return this.brightnessField;
            }
            set
            {
                this.brightnessField = value;
            }
        }

        /// <summary>
        /// Heating system for the displaying panel.
        /// </summary>
        public string heatingSystem
        {
            get
            {
                return this.heatingSystemField;
            }
            set
            {
                this.heatingSystemField = value;
            }
        }

        /// <summary>
        /// Automatic mode to control sign brightness. 
        /// </summary>
        public string brightnessAutoMode
        {
            get
            {
                return this.brightnessAutoModeField;
            }
            set
            {
                this.brightnessAutoModeField = value;
            }
        }

        /// <summary>
        /// Door status (near sign control panel).
        /// </summary>
        public string doorStatus
        {
            get
            {
                return this.doorField;
            }
            set
            {
                this.doorField = value;
            }
        }

        /// <summary>
        /// Fan status (help for cooling the panel control board).
        /// </summary>
        public string fanStatus
        {
            get
            {
                return this.fanField;
            }
            set
            {
                this.fanField = value;
            }
        }

        /// <summary>
        /// Sensors status (light and temperature).
        /// </summary>
        public T_Sensors sensorsStatus
        {
            get
            {
                return this.SensorsField;
            }
            set
            {
                this.SensorsField = value;
            }
        }
    }
}
