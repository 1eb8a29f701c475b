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
    public class WeChatPayConfig {
        private string appId;
        
        private string mchId;
        
        private string key;
        
        private string appSecret;
        
        private string notifyUrl;

        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string APPID {
            get {
                return this.appId;
            }
            set {
                this.appId = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MCHID {
            get {
                return this.mchId;
            }
            set {
                this.mchId = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string KEY {
            get {
                return this.key;
            }
            set {
                this.key = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string APPSECRET {
            get {
                return this.appSecret;
            }
            set {
                this.appSecret = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string NOTIFY_URL {
            get {
                return this.notifyUrl;
            }
            set {
                this.notifyUrl = value;
            }
        }
    }
}
