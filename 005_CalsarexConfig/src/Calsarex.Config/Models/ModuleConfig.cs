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
    public class ModuleConfig {
        private string moduleName;
        
        private string moduleFolder;
        
        private string moduleVersion;
        
        private string isRoot;

        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ModuleName {
            get {
                return this.moduleName;
            }
            set {
                this.moduleName = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ModuleFolder {
            get {
                return this.moduleFolder;
            }
            set {
                this.moduleFolder = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ModuleVersion {
            get {
                return this.moduleVersion;
            }
            set {
                this.moduleVersion = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string IsRoot {
            get {
                return this.isRoot;
            }
            set {
                this.isRoot = value;
            }
        }
    }
}
