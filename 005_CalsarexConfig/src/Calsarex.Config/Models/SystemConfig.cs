using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Calsarex.Config.Models {
    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    [XmlRootAttribute(Namespace="", IsNullable=false)]
    public class SystemConfig {
        private int timeOut;
        
        private string pageSetting;
        
        private string editor;
        
        private int listTextLength;
        
        private string removeColorStyle;

        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int TimeOut {
            get {
                return this.timeOut;
            }
            set {
                this.timeOut = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string PageSetting {
            get {
                return this.pageSetting;
            }
            set {
                this.pageSetting = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Editor {
            get {
                return this.editor;
            }
            set {
                this.editor = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int ListTextLength {
            get {
                return this.listTextLength;
            }
            set {
                this.listTextLength = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RemoveColorStyle {
            get {
                return this.removeColorStyle;
            }
            set {
                this.removeColorStyle = value;
            }
        }
    }
}
