using System;
using System.Xml.Serialization;
using System.Collections.Generic;
namespace Evmeria.Framework.Encryption
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://evmeria-medical.com/services", TypeName="apfEncryption")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://evmeria-medical.com/services", IsNullable=false, ElementName="apfEncryption")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class apfEncryption {
        
        private System.Collections.Generic.List<encryptType> itemsField;

        public apfEncryption() {
        }

        public apfEncryption(System.Collections.Generic.List<encryptType> items) {
            this.itemsField = items;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("encryptAqd", typeof(encryptAqdType))]
        [System.Xml.Serialization.XmlElementAttribute("encryptCsv", typeof(encryptCsvType))]
        public System.Collections.Generic.List<encryptType> Items {
            get {
                return this.itemsField;
            }
            set {
                if (this.itemsField != value) {
                    this.itemsField = value;
                }
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://evmeria-medical.com/services", TypeName="encryptCsvTypeEncryptFieldsByName")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class encryptCsvTypeEncryptFieldsByName {
        
        private List<string> fieldField;
        
        public encryptCsvTypeEncryptFieldsByName() {
        }

        public encryptCsvTypeEncryptFieldsByName(List<string> field) {
            this.fieldField = field;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("field")]
        public System.Collections.Generic.List<string> Field {
            get {
                return this.fieldField;
            }
            set {
                this.fieldField = value;
            }
        }
    }


    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://evmeria-medical.com/services", TypeName="encryptCsvTypeEncryptFieldsByIndex")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class encryptCsvTypeEncryptFieldsByIndex {
        
        private List<int> fieldField;
        
        public encryptCsvTypeEncryptFieldsByIndex() {
        }

        public encryptCsvTypeEncryptFieldsByIndex(List<int> field) {
            this.fieldField = field;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("field")]
        public System.Collections.Generic.List<int> Field {
            get {
                return this.fieldField;
            }
            set {
                this.fieldField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(encryptAqdType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(encryptCsvType))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://evmeria-medical.com/services", TypeName="encryptType")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://evmeria-medical.com/services", IsNullable=true, ElementName="encryptType")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class encryptType {
        private string keyField;

        private string ivField;

        private string checkStringField;
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "key")]
        public string Key {
            get {
                return this.keyField;
            }
            set {
                if (this.keyField != value) {
                    this.keyField = value;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="salt")]
        public string IV {
            get {
                return this.ivField;
            }
            set {
                if (this.ivField != value) {
                    this.ivField = value;
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "checkString")]
        public string CheckString { 
            get {
                return this.checkStringField;
            }
            set {
                if (this.checkStringField != value) {
                    this.checkStringField = value;
                }
            }
        }
        
        private string mapFilenameField;
        public encryptType() {
            this.mapFilenameField = "";
        }
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        [System.Xml.Serialization.XmlElementAttribute(ElementName ="mapFilename")]
        public string MapFilename {
            get {
                return this.mapFilenameField;
            }
            set {
                if (this.mapFilenameField != value) {
                    this.mapFilenameField = value;
                }
            }
        }
        
        private string fileNameField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "fileName")]
        public string FileName
        {
            get
            {
                return this.fileNameField;
            }
            set
            {
                if (this.fileNameField != value)
                {
                    this.fileNameField = value;
                }
            }
        }
        private string formatField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="format")]
        public string Format {
            get {
                if ((this.formatField == null)) {
                    this.formatField = "X";
                }
                return this.formatField;
            }
            set {
                if (this.formatField != value) {
                    this.formatField = value;
                }
            }
        }
        
        private string seperatorField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="seperator")]
        public string Seperator {
            get {
                if ((this.seperatorField == null)) {
                    this.seperatorField = "\",\"";
                }
                return this.seperatorField;
            }
            set {
                if (this.seperatorField != value) {
                    this.seperatorField = value;
                }
            }
        }
        
        private bool deleteSourceFileField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "deleteSourceFile")]
        public bool DeleteSourceFile {
            get {
                return this.deleteSourceFileField;
            }
            set {
                if (this.deleteSourceFileField != value) {
                    this.deleteSourceFileField = value;
                }
            }
        }

    }

    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://evmeria-medical.com/services", TypeName="encryptCsvType")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://evmeria-medical.com/services", IsNullable=true, ElementName="encryptCsvType")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class encryptCsvType : encryptType {
        
        private int firstRowField;

        private object itemField;

        public encryptCsvType() {
            this.firstRowField = 0;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "firstRow")]
        public int FirstRow {
            get {
                return this.firstRowField;
            }
            set {
                if (this.firstRowField != value) {
                    this.firstRowField = value;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("encryptFieldsByIndex", typeof(encryptCsvTypeEncryptFieldsByIndex))]
        [System.Xml.Serialization.XmlElementAttribute("encryptFieldsByName", typeof(encryptCsvTypeEncryptFieldsByName))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                if (this.itemField != value) {
                    this.itemField = value;
                }
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://evmeria-medical.com/services", TypeName="encryptAqdType")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://evmeria-medical.com/services", IsNullable=true, ElementName="encryptAqdType")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class encryptAqdType : encryptType {
        
        private List<string> 
            encryptFieldsField;

        public encryptAqdType() {
        }

        public encryptAqdType(List<string> encryptFields) {
            this.encryptFieldsField = encryptFields;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("field", IsNullable=false)]
        [System.Xml.Serialization.XmlArray(ElementName = "encryptFields")]
        public List<string> EncryptFields {
            get {
                return this.encryptFieldsField;
            }
            set {
                if (this.encryptFieldsField != value) {
                    this.encryptFieldsField = value;
                }
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://evmeria-medical.com/services", TypeName="fileType")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://evmeria-medical.com/services", IsNullable=false, ElementName="fileType")]
    public enum fileType {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("csv")]
        csv,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("aqd")]
        aqd,
    }
}
