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
    public class UploadConfig {
        private bool isRename;
        
        private string upLoadType;
        
        private string saveFileNameType;
        
        private string directoryType;
        
        private string allowPicType;
        
        private int maxPicSize;
        
        private string allowFileType;
        
        private int maxFileSize;
        
        private string ftpAddress;
        
        private string ftpUserName;
        
        private string ftpPassword;

        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool IsRename {
            get {
                return this.isRename;
            }
            set {
                this.isRename = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string UpLoadType {
            get {
                return this.upLoadType;
            }
            set {
                this.upLoadType = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SaveFileNameType {
            get {
                return this.saveFileNameType;
            }
            set {
                this.saveFileNameType = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DirectoryType {
            get {
                return this.directoryType;
            }
            set {
                this.directoryType = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string AllowPicType {
            get {
                return this.allowPicType;
            }
            set {
                this.allowPicType = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int MaxPicSize {
            get {
                return this.maxPicSize;
            }
            set {
                this.maxPicSize = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string AllowFileType {
            get {
                return this.allowFileType;
            }
            set {
                this.allowFileType = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int MaxFileSize {
            get {
                return this.maxFileSize;
            }
            set {
                this.maxFileSize = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FtpAddress {
            get {
                return this.ftpAddress;
            }
            set {
                this.ftpAddress = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FtpUserName {
            get {
                return this.ftpUserName;
            }
            set {
                this.ftpUserName = value;
            }
        }
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FtpPassword {
            get {
                return this.ftpPassword;
            }
            set {
                this.ftpPassword = value;
            }
        }
    }
}
