using System;

#pragma warning disable 1591

namespace OSGeo.MapGuide.Schema.LayerDefinition {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TextFrame {
        
        private string lineColorField;
        
        private string fillColorField;
        
        private string offsetXField;
        
        private string offsetYField;
        
        private ExtendedDataType extendedData1Field;
        
        public TextFrame() {
            this.offsetXField = "0.0";
            this.offsetYField = "0.0";
        }
        
        public string LineColor {
            get {
                return this.lineColorField;
            }
            set {
                this.lineColorField = value;
            }
        }
        
        public string FillColor {
            get {
                return this.fillColorField;
            }
            set {
                this.fillColorField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute("0.0")]
        public string OffsetX {
            get {
                return this.offsetXField;
            }
            set {
                this.offsetXField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute("0.0")]
        public string OffsetY {
            get {
                return this.offsetYField;
            }
            set {
                this.offsetYField = value;
            }
        }
        
        public ExtendedDataType ExtendedData1 {
            get {
                return this.extendedData1Field;
            }
            set {
                this.extendedData1Field = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class PointUsage {
        
        private string angleControlField;

        private string angleField;

        private string originOffsetXField;
        
        private string originOffsetYField;
        
        private ExtendedDataType extendedData1Field;
        
        public PointUsage() {
            this.angleControlField = "\'FromAngle\'";
            this.angleField = "0.0";
            this.originOffsetXField = "0.0";
            this.originOffsetYField = "0.0";
        }
        
        [System.ComponentModel.DefaultValueAttribute("\'FromAngle\'")]
        public string AngleControl {
            get {
                return this.angleControlField;
            }
            set {
                this.angleControlField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute("0.0")]
        public string Angle {
            get {
                return this.angleField;
            }
            set {
                this.angleField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute("0.0")]
        public string OriginOffsetX {
            get {
                return this.originOffsetXField;
            }
            set {
                this.originOffsetXField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute("0.0")]
        public string OriginOffsetY {
            get {
                return this.originOffsetYField;
            }
            set {
                this.originOffsetYField = value;
            }
        }
        
        public ExtendedDataType ExtendedData1 {
            get {
                return this.extendedData1Field;
            }
            set {
                this.extendedData1Field = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ResizeBox {
        
        private string sizeXField;
        
        private string sizeYField;
        
        private string positionXField;
        
        private string positionYField;
        
        private string growControlField;
        
        private ExtendedDataType extendedData1Field;
        
        public ResizeBox() {
            this.sizeXField = "1.0";
            this.sizeYField = "1.0";
            this.positionXField = "0.0";
            this.positionYField = "0.0";
            this.growControlField = "\'GrowInXYMaintainAspect\'";
        }
        
        public string SizeX {
            get {
                return this.sizeXField;
            }
            set {
                this.sizeXField = value;
            }
        }
        
        public string SizeY {
            get {
                return this.sizeYField;
            }
            set {
                this.sizeYField = value;
            }
        }
        
        public string PositionX {
            get {
                return this.positionXField;
            }
            set {
                this.positionXField = value;
            }
        }
        
        public string PositionY {
            get {
                return this.positionYField;
            }
            set {
                this.positionYField = value;
            }
        }
        
        public string GrowControl {
            get {
                return this.growControlField;
            }
            set {
                this.growControlField = value;
            }
        }
        
        public ExtendedDataType ExtendedData1 {
            get {
                return this.extendedData1Field;
            }
            set {
                this.extendedData1Field = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("CompoundSymbolDefinition", Namespace="", IsNullable=false)]
    public partial class CompoundSymbolDefinition1 : CompoundSymbolDefinition {
        
        private string versionField;
        
        public CompoundSymbolDefinition1() {
            this.versionField = "2.4.0";
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class WatermarkDefinition : WatermarkDefinitionType {
        
        private string versionField;
        
        public WatermarkDefinition() {
            this.versionField = "2.4.0";
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class LayerDefinition : LayerDefinitionType {
        
        private string versionField;
        
        public LayerDefinition() {
            this.versionField = "2.4.0";
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }
}
