/*
 * Maps a module diagnostic XML document, whose root element is module with no namespace, onto an
 * extended logical status string and a nested T_Status for XmlSerializer.
 */
using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Schema;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO
{
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("module", Namespace = "", IsNullable = false)]
    public partial class T_Diagno_Module
    {
        private T_Status ModuleStatusField;
       
        private string ExtendedLogicalStatusField;

        public string ExtendedLogicalStatus
        {
            get
            {
                return this.ExtendedLogicalStatusField;
            }
            set
            {
                this.ExtendedLogicalStatusField = value;
            }
        }

        /// <summary>
        /// XmlSerializer writes this as a child element named after the property, status;
        /// T_Status's own XmlRoot name applies only when a T_Status is itself the document root.
        /// </summary>
        public T_Status status
        {
            get
            {
                return this.ModuleStatusField;
            }
            set
            {
                this.ModuleStatusField = value;
            }
        }
    }
}
