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
    public class PictureConfig {
        private bool isAutoMakeWatermark;
        
        private string waterMarkStyle;
        
        private string waterMarkWhere;
        
        private string waterMarkFontText;
        
        private string waterMarkFont;
        
        private string waterMarkFontColor;
        
        private string waterMarkPic;
        
        private string waterMarkTransparent;
        
        private int proportion;

        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool IsAutoMakeWatermark {
            get {
                return this.isAutoMakeWatermark;
            }
            set {
                this.isAutoMakeWatermark = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string WaterMarkStyle {
            get {
                return this.waterMarkStyle;
            }
            set {
                this.waterMarkStyle = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string WaterMarkWhere {
            get {
                return this.waterMarkWhere;
            }
            set {
                this.waterMarkWhere = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string WaterMarkFontText {
            get {
                return this.waterMarkFontText;
            }
            set {
                this.waterMarkFontText = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string WaterMarkFont {
            get {
                return this.waterMarkFont;
            }
            set {
                this.waterMarkFont = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string WaterMarkFontColor {
            get {
                return this.waterMarkFontColor;
            }
            set {
                this.waterMarkFontColor = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string WaterMarkPic {
            get {
                return this.waterMarkPic;
            }
            set {
                this.waterMarkPic = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string WaterMarkTransparent {
            get {
                return this.waterMarkTransparent;
            }
            set {
                this.waterMarkTransparent = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int Proportion {
            get {
                return this.proportion;
            }
            set {
                this.proportion = value;
            }
        }
    }
}
