#pragma warning disable 1591

namespace OSGeo.MapGuide.Schema.LayerDefinition
{
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CompositeTypeStyle {
        
        private CompositeRule[] compositeRuleField;
        
        private bool showInLegendField;
        
        public CompositeTypeStyle() {
            this.showInLegendField = true;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CompositeRule")]
        public CompositeRule[] CompositeRule {
            get {
                return this.compositeRuleField;
            }
            set {
                this.compositeRuleField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool ShowInLegend {
            get {
                return this.showInLegendField;
            }
            set {
                this.showInLegendField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CompositeRule {
        
        private string legendLabelField;
        
        private string filterField;
        
        private CompositeSymbolization compositeSymbolizationField;
        
        public string LegendLabel {
            get {
                return this.legendLabelField;
            }
            set {
                this.legendLabelField = value;
            }
        }
        
        public string Filter {
            get {
                return this.filterField;
            }
            set {
                this.filterField = value;
            }
        }
        
        public CompositeSymbolization CompositeSymbolization {
            get {
                return this.compositeSymbolizationField;
            }
            set {
                this.compositeSymbolizationField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CompositeSymbolization {
        
        private SymbolInstance[] symbolInstanceField;
        
        [System.Xml.Serialization.XmlElementAttribute("SymbolInstance")]
        public SymbolInstance[] SymbolInstance {
            get {
                return this.symbolInstanceField;
            }
            set {
                this.symbolInstanceField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SymbolInstance {
        
        private object itemField;
        
        private ParameterOverrides parameterOverridesField;
        
        private string scaleXField;
        
        private string scaleYField;
        
        private string addToExclusionRegionField;
        
        private SizeContextType sizeContextField;
        
        private GeometryContextType geometryContextField;
        
        private UsageContextType usageContextField;
        
        public SymbolInstance() {
            this.scaleXField = "1.0";
            this.scaleYField = "1.0";
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CompoundSymbolDefinition", typeof(CompoundSymbolDefinition))]
        [System.Xml.Serialization.XmlElementAttribute("SimpleSymbolDefinition", typeof(SimpleSymbolDefinition))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        public ParameterOverrides ParameterOverrides {
            get {
                return this.parameterOverridesField;
            }
            set {
                this.parameterOverridesField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute("1.0")]
        public string ScaleX {
            get {
                return this.scaleXField;
            }
            set {
                this.scaleXField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute("1.0")]
        public string ScaleY {
            get {
                return this.scaleYField;
            }
            set {
                this.scaleYField = value;
            }
        }
        
        public string AddToExclusionRegion {
            get {
                return this.addToExclusionRegionField;
            }
            set {
                this.addToExclusionRegionField = value;
            }
        }
        
        public SizeContextType SizeContext {
            get {
                return this.sizeContextField;
            }
            set {
                this.sizeContextField = value;
            }
        }
        
        public GeometryContextType GeometryContext {
            get {
                return this.geometryContextField;
            }
            set {
                this.geometryContextField = value;
            }
        }
        
        public UsageContextType UsageContext {
            get {
                return this.usageContextField;
            }
            set {
                this.usageContextField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ParameterOverrides {
        
        private Override[] overrideField;
        
        [System.Xml.Serialization.XmlElementAttribute("Override")]
        public Override[] Override {
            get {
                return this.overrideField;
            }
            set {
                this.overrideField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Override {
        
        private string symbolNameField;
        
        private string parameterIdentifierField;
        
        private string parameterValueField;
        
        public string SymbolName {
            get {
                return this.symbolNameField;
            }
            set {
                this.symbolNameField = value;
            }
        }
        
        public string ParameterIdentifier {
            get {
                return this.parameterIdentifierField;
            }
            set {
                this.parameterIdentifierField = value;
            }
        }
        
        public string ParameterValue {
            get {
                return this.parameterValueField;
            }
            set {
                this.parameterValueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CompoundSymbolDefinition : SymbolDefinitionBase {
        
        private SimpleSymbol[] simpleSymbolField;
        
        [System.Xml.Serialization.XmlElementAttribute("SimpleSymbol")]
        public SimpleSymbol[] SimpleSymbol {
            get {
                return this.simpleSymbolField;
            }
            set {
                this.simpleSymbolField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SimpleSymbol {
        
        private object itemField;
        
        [System.Xml.Serialization.XmlElementAttribute("SimpleSymbolDefinition", typeof(SimpleSymbolDefinition))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Text : GraphicBase {
        
        private string contentField;
        
        private string fontNameField;
        
        private string heightField;
        
        private string textColorField;
        
        public string Content {
            get {
                return this.contentField;
            }
            set {
                this.contentField = value;
            }
        }
        
        public string FontName {
            get {
                return this.fontNameField;
            }
            set {
                this.fontNameField = value;
            }
        }
        
        public string Height {
            get {
                return this.heightField;
            }
            set {
                this.heightField = value;
            }
        }
        
        public string TextColor {
            get {
                return this.textColorField;
            }
            set {
                this.textColorField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GridColorType {
        
        private string itemField;
        
        private ItemChoiceType itemElementNameField;
        
        [System.Xml.Serialization.XmlElementAttribute("Band", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("ExplicitColor", typeof(string))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public string Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
            }
        }
    }
    
    // Types the schema classes name but whose members nothing reads or writes.
    [System.SerializableAttribute()]
    public class AreaRuleType {
    }
    
    [System.SerializableAttribute()]
    public class LineTypeStyleType {
    }
    
    [System.SerializableAttribute()]
    public class PointTypeStyleType {
    }
    
    [System.SerializableAttribute()]
    public class ElevationSettingsType {
    }
    
    [System.SerializableAttribute()]
    public class MarkSymbolType : SymbolType {
    }
    
    [System.SerializableAttribute()]
    public class ImageSymbolType : SymbolType {
    }
    
    [System.SerializableAttribute()]
    public class FontSymbolType : SymbolType {
    }
    
    // The first member of each enum is the value an unset property is written with.
    [System.SerializableAttribute()]
    public enum FeatureNameType {
        FeatureClass,
    }
    
    [System.SerializableAttribute()]
    public enum LengthUnitType {
        Points,
    }
    
    [System.SerializableAttribute()]
    public enum BackgroundStyleType {
        Transparent,
    }
    
    [System.SerializableAttribute()]
    public enum GeometryContextType {
        Unspecified,
        Point,
        LineString,
        Polygon,
    }
    
    [System.SerializableAttribute()]
    public enum SizeContextType {
        DeviceUnits,
        MappingUnits,
    }
    
    [System.SerializableAttribute()]
    public enum UsageContextType {
        Unspecified,
        Line,
        Area,
    }
    
    [System.SerializableAttribute()]
    public enum DataType {
        String,
        FillColor,
        LineColor,
        LineWeight,
        Angle,
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema=false)]
    public enum ItemChoiceType {
        ExplicitColor,
        Band,
    }
    
    [System.SerializableAttribute()]
    public enum UsageType {
        All,
    }
    
    [System.SerializableAttribute()]
    public enum UnitType {
        Points,
    }
    
    [System.SerializableAttribute()]
    public enum HorizontalAlignmentType {
        Center,
    }
    
    [System.SerializableAttribute()]
    public enum VerticalAlignmentType {
        Center,
    }
}
