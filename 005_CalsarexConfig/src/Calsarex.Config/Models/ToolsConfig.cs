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
    public class ToolsConfig {
        private bool onLineServiceEnable;
        
        private string onLineServicContent;
        
        private bool flowEnable;
        
        private string flowContent;

        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool OnLineServiceEnable {
            get {
                return this.onLineServiceEnable;
            }
            set {
                this.onLineServiceEnable = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string OnLineServicContent {
            get {
                return this.onLineServicContent;
            }
            set {
                this.onLineServicContent = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool FlowEnable {
            get {
                return this.flowEnable;
            }
            set {
                this.flowEnable = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FlowContent {
            get {
                return this.flowContent;
            }
            set {
                this.flowContent = value;
            }
        }
    }
}
