/*
 * Builds MapGuide layer definition documents as XML strings: either a vector layer styled for a
 * feature class's geometry type, or a raster grid layer that colors pixels from band 1. For vector
 * layers, CreateLayerDefinitionXml first draws a color from GetColor, which advances a static
 * counter for that geometry group. MakeDefaultStyle then picks a point, curve, surface or combined
 * builder, and these place that color in a parameter override of a composite symbol. The resulting
 * object tree of schema classes is filled in with the feature source, feature name and geometry
 * property, then serialized with XmlSerializer. The color counters are static and shared by all
 * callers, so the color a layer gets depends on how many layers of its group were built before it.
 */
using OSGeo.MapGuide;
using System.IO;
using System.Xml.Serialization;

namespace FDO_Com
{
    /// <summary>
    /// Every member is static; the color fields act as process-wide counters that GetColor reads
    /// and then advances.
    /// </summary>
    class GraphicUtilities
    {
        /// <summary>
        /// Next ARGB value for surfaces and for every type that is not a point or curve; these two
        /// groups share this one sequence.
        /// </summary>
        static uint _polygonColor = 0xFFFBAF5A;
        /// <summary>
        /// Next ARGB value handed out for point layers, advanced after each use.
        /// </summary>
        static uint _pointColor = 0xFFFFF467;
        /// <summary>
        /// Next value for curve layers; its top byte differs from the others, but GetColor forces
        /// the returned alpha to A0 anyway, so only the low three bytes matter.
        /// </summary>
        static uint _curveColor = 0x0FFF8000;
        /// <summary>
        /// Added to a counter after each use as one 32-bit addition, so a carry out of one byte
        /// spills into the byte above, and a carry out of the top byte is lost when the uint wraps
        /// in an unchecked context.
        /// </summary>
        static uint _delta = 0x00208040;

        /// <summary>
        /// Returns the serialized XML of a vector layer definition for one feature class. The style
        /// comes from MakeDefaultStyle with a freshly drawn color, so each call advances one of the
        /// static counters even if the result is discarded.
        /// </summary>
        public static string CreateLayerDefinitionXml(MgFeatureService FeatureService, string layerDefName,
                                MgResourceIdentifier featureSourceId, string schemaName,
                                string className, int geometricType, string geometryName)
        {
            // GetColor runs before the style builders; its hex string becomes the MgColor whose
            // Color value lands in the fill or line override of the chosen style.
            OSGeo.MapGuide.Schema.LayerDefinition.VectorLayerDefinitionType v =
                            MakeDefaultStyle(geometricType,
                                                 new MgColor(GetColor(geometricType)));
            // The feature source identifier is stored in its string form.
            v.ResourceId = featureSourceId.ToString();
            // Qualified as schema:class; for example, schema Default and class Parcels give
            // Default:Parcels.
            v.FeatureName = schemaName + ":" + className;
            // Name of the geometry property the layer reads from each feature.
            v.Geometry = geometryName;

            // Root object; its Item holds either the vector layer type here or the grid type in
            // the raster builder.
            OSGeo.MapGuide.Schema.LayerDefinition.LayerDefinition ldf = new OSGeo.MapGuide.Schema.LayerDefinition.LayerDefinition();
            ldf.Item = v;
            // Written to the root; the raster builder below writes 1.0.0 instead.
            ldf.version = "1.3.0";

            // XmlSerializer over the runtime type of ldf turns the tree into text; because it
            // writes through a StringWriter, the XML declaration names UTF-16, which is that
            // writer's encoding.
            using (StringWriter w = new StringWriter())
            {
                XmlSerializer ser = new XmlSerializer(ldf.GetType());
                ser.Serialize(w, ldf);
                return w.ToString();
            }
        }

        /// <summary>
        /// Returns the XML of a grid layer that draws the property named Image of featureName,
        /// coloring pixels from band 1. Unlike the vector path, it takes no color and leaves the
        /// static counters unchanged.
        /// </summary>
        public static string CreateRasterLayerDefinitionXml(MgResourceIdentifier featureSourceId, string featureName)
        {
            OSGeo.MapGuide.Schema.LayerDefinition.LayerDefinition ldf = new OSGeo.MapGuide.Schema.LayerDefinition.LayerDefinition();
            OSGeo.MapGuide.Schema.LayerDefinition.GridLayerDefinitionType gridType = new OSGeo.MapGuide.Schema.LayerDefinition.GridLayerDefinitionType();
            ldf.Item = gridType;
            ldf.version = "1.0.0";

            gridType.ResourceId = featureSourceId.ToString();
            gridType.FeatureName = featureName;
            gridType.Geometry = "Image";

            // Exactly one scale range with no scale bounds set, holding one color style that has
            // one rule.
            gridType.GridScaleRange = new OSGeo.MapGuide.Schema.LayerDefinition.GridScaleRangeType[1];
            gridType.GridScaleRange[0] = new OSGeo.MapGuide.Schema.LayerDefinition.GridScaleRangeType();
            gridType.GridScaleRange[0].ColorStyle = new OSGeo.MapGuide.Schema.LayerDefinition.GridColorStyleType();
            gridType.GridScaleRange[0].ColorStyle.ColorRule = new OSGeo.MapGuide.Schema.LayerDefinition.GridColorRuleType[1];
            gridType.GridScaleRange[0].ColorStyle.ColorRule[0] = new OSGeo.MapGuide.Schema.LayerDefinition.GridColorRuleType();
            // The single rule gets an empty legend label.
            gridType.GridScaleRange[0].ColorStyle.ColorRule[0].LegendLabel = "";
            gridType.GridScaleRange[0].ColorStyle.ColorRule[0].Color = new OSGeo.MapGuide.Schema.LayerDefinition.GridColorType();
            // ItemElementName tells XmlSerializer which choice element the Item string is written
            // as; with Band, the value 1 below is serialized as a band element rather than as an
            // explicit color.
            gridType.GridScaleRange[0].ColorStyle.ColorRule[0].Color.ItemElementName = OSGeo.MapGuide.Schema.LayerDefinition.ItemChoiceType.Band;

            gridType.GridScaleRange[0].ColorStyle.ColorRule[0].Color.Item = "1";
            // Rebuild factor of 1.0 for the only range.
            gridType.GridScaleRange[0].RebuildFactor = 1.0;

            using (StringWriter w = new StringWriter())
            {
                XmlSerializer ser = new XmlSerializer(ldf.GetType());
                ser.Serialize(w, ldf);
                return w.ToString();
            }
        }

        /// <summary>
        /// Returns the current color for the geometry group as a hex string and advances that
        /// group's counter. Surfaces and any unrecognized type both read _polygonColor. Example for
        /// the first point layer: num is FFFFF467, and the counter becomes FFFFF467 + 00208040 =
        /// 1002074A7, which wraps to 002074A7 and becomes FF2074A7 after the OR. The returned
        /// string is A0FFF467.
        /// </summary>
        private static string GetColor(int geometricType)
        {
            uint num = 0;
            switch (geometricType)
            {
                case OSGeo.MapGuide.MgFeatureGeometricType.Point:
                    num = _pointColor;
                    // The addition can carry into or out of the top byte; the OR resets that byte
                    // to FF, so only the low three bytes carry the sequence.
                    _pointColor += _delta;
                    _pointColor |= 0xFF000000;
                    break;
                case OSGeo.MapGuide.MgFeatureGeometricType.Curve:
                    num = _curveColor;
                    _curveColor += _delta;
                    // The first curve call returns A0FF8000; the counter then becomes 0FFF8000 +
                    // 00208040 = 10200040, and the OR turns it into FF200040.
                    _curveColor |= 0xFF000000;

                    break;
                case OSGeo.MapGuide.MgFeatureGeometricType.Surface:
                    // The first call returns A0FBAF5A. Adding the delta to FFFBAF5A carries twice:
                    // AF+80 gives 2F with a carry, and FB+20+1 gives 1C with another. After the
                    // wrap and the OR, the counter is FF1C2F9A.
                    num = _polygonColor;
                    _polygonColor += _delta;
                    _polygonColor |= 0xFF000000;
                    break;
                default:
                    // Multi-geometry and other types use the same counter as surfaces, so their
                    // layers interleave with surface layers in one color sequence.
                    num = _polygonColor;
                    _polygonColor += _delta;
                    _polygonColor |= 0xFF000000;
                    break;
            }

            // Together, the OR and the AND set the top byte to exactly A0 whatever it held before,
            // and keep the low 24 bits. Because that byte is nonzero, ToString("X") always yields
            // 8 uppercase hex digits.
            num |= 0xa0000000;
            num &= 0xa0FFFFFF;
            return num.ToString("X");
        }

        /// <summary>
        /// Chooses the style by geometric type: Point, Curve and Surface each get a single-style
        /// builder, and any other value gets the combined builder, which puts all three styles in
        /// one range.
        /// </summary>
        private static OSGeo.MapGuide.Schema.LayerDefinition.VectorLayerDefinitionType MakeDefaultStyle(int geometricType,
            MgColor defaultColor)
        {
            OSGeo.MapGuide.Schema.LayerDefinition.VectorLayerDefinitionType result = null;
            switch (geometricType)
            {
                case OSGeo.MapGuide.MgFeatureGeometricType.Point:
                    result = MakeDefaultStyleForPoint(defaultColor);
                    break;
                case OSGeo.MapGuide.MgFeatureGeometricType.Curve:
                    result = MakeDefaultStyleForCurve(defaultColor);
                    break;
                case OSGeo.MapGuide.MgFeatureGeometricType.Surface:
                    result = MakeDefaultStyleForSurface(defaultColor);
                    break;
                default:
                    result = MakeDefaultStyleForMultiGeometry(defaultColor);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Builds the point style: a parameterized circle symbol whose fill color is overridden
        /// with defaultColor.Color, with a black outline, zero line weight and zero rotation.
        /// </summary>
        private static OSGeo.MapGuide.Schema.LayerDefinition.CompositeTypeStyle DefaultRuleForPoint(MgColor defaultColor)
        {

            OSGeo.MapGuide.Schema.LayerDefinition.SimpleSymbolDefinition symbol = new OSGeo.MapGuide.Schema.LayerDefinition.SimpleSymbolDefinition();

            // The overrides below refer to this symbol by this name, so the name and each
            // SymbolName must change together.
            symbol.Name = "Circle";
            OSGeo.MapGuide.Schema.LayerDefinition.PointUsage pointUsage = new OSGeo.MapGuide.Schema.LayerDefinition.PointUsage();
            // The angle comes from the ROTATION parameter through the percent-sign placeholder,
            // and the override below sets that parameter to 0.
            pointUsage.Angle = "%ROTATION%";
            symbol.PointUsage = pointUsage;

            // Each Parameter declares an identifier that the graphics reference inside percent
            // signs, together with a default value, display labels and a data type.
            OSGeo.MapGuide.Schema.LayerDefinition.Parameter fillColor = new OSGeo.MapGuide.Schema.LayerDefinition.Parameter();
            fillColor.Identifier = "FILLCOLOR";
            fillColor.DefaultValue = "0xFFFFFFFF";
            fillColor.DisplayName = "C&olore riempimento";
            fillColor.Description = "Colore riempimento";
            fillColor.DataType = OSGeo.MapGuide.Schema.LayerDefinition.DataType.FillColor;

            OSGeo.MapGuide.Schema.LayerDefinition.Parameter lineColor = new OSGeo.MapGuide.Schema.LayerDefinition.Parameter();
            lineColor.Identifier = "LINECOLOR";
            lineColor.DefaultValue = "0xFF000000";
            lineColor.DisplayName = "&Colore linea";
            lineColor.Description = "Colore linea";
            lineColor.DataType = OSGeo.MapGuide.Schema.LayerDefinition.DataType.LineColor;

            OSGeo.MapGuide.Schema.LayerDefinition.Parameter lineWeight = new OSGeo.MapGuide.Schema.LayerDefinition.Parameter();
            lineWeight.Identifier = "LINEWEIGHT";
            lineWeight.DefaultValue = "0.0";
            lineWeight.DisplayName = "&Spessore linea";
            lineWeight.Description = "Spessore linea";
            lineWeight.DataType = OSGeo.MapGuide.Schema.LayerDefinition.DataType.LineWeight;

            OSGeo.MapGuide.Schema.LayerDefinition.Parameter rotation = new OSGeo.MapGuide.Schema.LayerDefinition.Parameter();
            rotation.Identifier = "ROTATION";
            rotation.DefaultValue = "0.0";
            rotation.DisplayName = "&Rotazione";
            rotation.Description = "Rotazione";
            rotation.DataType = OSGeo.MapGuide.Schema.LayerDefinition.DataType.Angle;

            // Four parameters are declared, and each has a matching override below.
            symbol.ParameterDefinition = new OSGeo.MapGuide.Schema.LayerDefinition.ParameterDefinition();
            symbol.ParameterDefinition.Parameter = new OSGeo.MapGuide.Schema.LayerDefinition.Parameter[4] { 
                fillColor, 
                lineColor, 
                lineWeight, 
                rotation 
                };

            OSGeo.MapGuide.Schema.LayerDefinition.Override fillColor2 = new OSGeo.MapGuide.Schema.LayerDefinition.Override();
            fillColor2.SymbolName = "Circle";
            fillColor2.ParameterIdentifier = "FILLCOLOR";
            // This is the only value that varies between layers; the other overrides are
            // constants.
            fillColor2.ParameterValue = defaultColor.Color;

            OSGeo.MapGuide.Schema.LayerDefinition.Override lineWidth2 = new OSGeo.MapGuide.Schema.LayerDefinition.Override();
            lineWidth2.SymbolName = "Circle";
            lineWidth2.ParameterIdentifier = "LINEWEIGHT";
            lineWidth2.ParameterValue = "0.0";

            OSGeo.MapGuide.Schema.LayerDefinition.Override lineColor2 = new OSGeo.MapGuide.Schema.LayerDefinition.Override();
            lineColor2.SymbolName = "Circle";
            lineColor2.ParameterIdentifier = "LINECOLOR";
            lineColor2.ParameterValue = "0xFF000000";

            OSGeo.MapGuide.Schema.LayerDefinition.Override rotation2 = new OSGeo.MapGuide.Schema.LayerDefinition.Override();
            rotation2.SymbolName = "Circle";
            rotation2.ParameterIdentifier = "ROTATION";
            rotation2.ParameterValue = "0";

            OSGeo.MapGuide.Schema.LayerDefinition.ParameterOverrides paramOver = new OSGeo.MapGuide.Schema.LayerDefinition.ParameterOverrides();
            // Each override names its parameter through ParameterIdentifier.
            paramOver.Override = new OSGeo.MapGuide.Schema.LayerDefinition.Override[4] { fillColor2, lineWidth2, lineColor2, rotation2 };

            OSGeo.MapGuide.Schema.LayerDefinition.Path path = new OSGeo.MapGuide.Schema.LayerDefinition.Path();
            // A unit circle centred on the origin, drawn as two half arcs of radius 1 from (-1,0)
            // to (1,0) and back.
            path.Geometry = "M -1,0 A 1,1 0 1 1 1,0 A 1,1 0 1 1 -1,0";
            // The placeholders tie the path to the parameters, so the override values above reach
            // the drawing.
            path.FillColor = "%FILLCOLOR%";
            path.LineColor = "%LINECOLOR%";
            path.LineWeight = "%LINEWEIGHT%";

            symbol.Graphics = new OSGeo.MapGuide.Schema.LayerDefinition.Path[1] { path };

            OSGeo.MapGuide.Schema.LayerDefinition.SymbolInstance fillInstance = new OSGeo.MapGuide.Schema.LayerDefinition.SymbolInstance();
            fillInstance.Item = symbol;
            fillInstance.ParameterOverrides = paramOver;
            fillInstance.AddToExclusionRegion = "true";
            // The instance applies to point geometry.
            fillInstance.GeometryContext = OSGeo.MapGuide.Schema.LayerDefinition.GeometryContextType.Point;

            OSGeo.MapGuide.Schema.LayerDefinition.CompositeSymbolization cs = new OSGeo.MapGuide.Schema.LayerDefinition.CompositeSymbolization();
            cs.SymbolInstance = new OSGeo.MapGuide.Schema.LayerDefinition.SymbolInstance[1] { fillInstance };

            OSGeo.MapGuide.Schema.LayerDefinition.CompositeRule cr = new OSGeo.MapGuide.Schema.LayerDefinition.CompositeRule();
            cr.CompositeSymbolization = cs;


            // The rule has no filter or legend label set; the type style is shown in the legend.
            OSGeo.MapGuide.Schema.LayerDefinition.CompositeTypeStyle cts = new OSGeo.MapGuide.Schema.LayerDefinition.CompositeTypeStyle();
            cts.ShowInLegend = true;
            cts.CompositeRule = new OSGeo.MapGuide.Schema.LayerDefinition.CompositeRule[1] { cr };

            return cts;
        }

        /// <summary>
        /// Builds the curve style: one line symbol whose color override is defaultColor.Color and
        /// whose weight is 0.0.
        /// </summary>
        private static OSGeo.MapGuide.Schema.LayerDefinition.CompositeTypeStyle DefaultRuleForCurve(MgColor defaultColor)
        {
            OSGeo.MapGuide.Schema.LayerDefinition.SimpleSymbolDefinition symbol = new OSGeo.MapGuide.Schema.LayerDefinition.SimpleSymbolDefinition();
            symbol.Name = "SOLID";
            symbol.Description = "SOLID";
            OSGeo.MapGuide.Schema.LayerDefinition.LineUsage line = new OSGeo.MapGuide.Schema.LayerDefinition.LineUsage();
            // The repeat of 4.0 equals the 4-unit length of the path drawn below, so consecutive
            // copies meet end to end and the line appears continuous.
            line.Repeat = "4.0";
            symbol.LineUsage = line;

            OSGeo.MapGuide.Schema.LayerDefinition.Parameter lineColor = new OSGeo.MapGuide.Schema.LayerDefinition.Parameter();
            lineColor.Identifier = "LINECOLOR";
            lineColor.DefaultValue = "0xFF000000";
            lineColor.DisplayName = "&Colore linea";
            lineColor.Description = "Colore linea";
            lineColor.DataType = OSGeo.MapGuide.Schema.LayerDefinition.DataType.LineColor;

            OSGeo.MapGuide.Schema.LayerDefinition.Parameter lineWidth = new OSGeo.MapGuide.Schema.LayerDefinition.Parameter();
            lineWidth.Identifier = "LINEWEIGHT";
            lineWidth.DefaultValue = "0.0";
            lineWidth.DisplayName = "&Spessore linea";
            lineWidth.Description = "Spessore linea";
            lineWidth.DataType = OSGeo.MapGuide.Schema.LayerDefinition.DataType.LineWeight;

            symbol.ParameterDefinition = new OSGeo.MapGuide.Schema.LayerDefinition.ParameterDefinition();
            symbol.ParameterDefinition.Parameter = new OSGeo.MapGuide.Schema.LayerDefinition.Parameter[2] { 
                lineColor, 
                lineWidth };

            OSGeo.MapGuide.Schema.LayerDefinition.Override lineWeight2 = new OSGeo.MapGuide.Schema.LayerDefinition.Override();
            lineWeight2.SymbolName = "SOLID";
            lineWeight2.ParameterIdentifier = "LINEWEIGHT";
            lineWeight2.ParameterValue = "0.0";

            OSGeo.MapGuide.Schema.LayerDefinition.Override lineColor2 = new OSGeo.MapGuide.Schema.LayerDefinition.Override();
            lineColor2.SymbolName = "SOLID";
            lineColor2.ParameterIdentifier = "LINECOLOR";
            // For curves, the generated color goes into the line color rather than a fill.
            lineColor2.ParameterValue = defaultColor.Color;

            OSGeo.MapGuide.Schema.LayerDefinition.ParameterOverrides paramOver = new OSGeo.MapGuide.Schema.LayerDefinition.ParameterOverrides();
            paramOver.Override = new OSGeo.MapGuide.Schema.LayerDefinition.Override[2] { lineColor2, lineWeight2 };

            OSGeo.MapGuide.Schema.LayerDefinition.Path path1 = new OSGeo.MapGuide.Schema.LayerDefinition.Path();
            path1.Geometry = "M 0.0,0.0 h 4.0";
            path1.LineColor = "%LINECOLOR%";
            path1.LineWeight = "%LINEWEIGHT%";
            // Line weight does not scale with the map; the flag is a string.
            path1.LineWeightScalable = "false";

            symbol.Graphics = new OSGeo.MapGuide.Schema.LayerDefinition.Path[1] { path1 };

            OSGeo.MapGuide.Schema.LayerDefinition.SymbolInstance fillInstance = new OSGeo.MapGuide.Schema.LayerDefinition.SymbolInstance();
            fillInstance.Item = symbol;
            fillInstance.ParameterOverrides = paramOver;
            // The instance applies along line strings.
            fillInstance.GeometryContext = OSGeo.MapGuide.Schema.LayerDefinition.GeometryContextType.LineString;

            OSGeo.MapGuide.Schema.LayerDefinition.CompositeSymbolization cs = new OSGeo.MapGuide.Schema.LayerDefinition.CompositeSymbolization();
            cs.SymbolInstance = new OSGeo.MapGuide.Schema.LayerDefinition.SymbolInstance[1] { fillInstance };

            OSGeo.MapGuide.Schema.LayerDefinition.CompositeRule cr = new OSGeo.MapGuide.Schema.LayerDefinition.CompositeRule();
            cr.CompositeSymbolization = cs;

            OSGeo.MapGuide.Schema.LayerDefinition.CompositeTypeStyle cts = new OSGeo.MapGuide.Schema.LayerDefinition.CompositeTypeStyle();
            cts.ShowInLegend = true;
            cts.CompositeRule = new OSGeo.MapGuide.Schema.LayerDefinition.CompositeRule[1] { cr };

            return cts;
        }

        /// <summary>
        /// Builds the surface style from two symbol instances on polygons: a fill tile colored with
        /// defaultColor.Color and a black outline along the edges.
        /// </summary>
        private static OSGeo.MapGuide.Schema.LayerDefinition.CompositeTypeStyle DefaultRuleForSurface(MgColor defaultColor)
        {
            OSGeo.MapGuide.Schema.LayerDefinition.SimpleSymbolDefinition symbol = new OSGeo.MapGuide.Schema.LayerDefinition.SimpleSymbolDefinition();
            symbol.Name = "SOLID";
            OSGeo.MapGuide.Schema.LayerDefinition.AreaUsage area = new OSGeo.MapGuide.Schema.LayerDefinition.AreaUsage();
            // The 100 by 100 repeat matches the square path below, so the tiles cover the area
            // with neither gaps nor overlap.
            area.RepeatX = "100.0";
            area.RepeatY = "100.0";
            symbol.AreaUsage = area;

            OSGeo.MapGuide.Schema.LayerDefinition.Parameter fillColor = new OSGeo.MapGuide.Schema.LayerDefinition.Parameter();
            fillColor.Identifier = "FILLCOLOR";
            // The default fill is opaque black; the override below replaces it with the generated
            // color.
            fillColor.DefaultValue = "0xff000000";
            fillColor.DisplayName = "C&olore riempimento";
            fillColor.Description = "Colore riempimento";
            fillColor.DataType = OSGeo.MapGuide.Schema.LayerDefinition.DataType.FillColor;

            symbol.ParameterDefinition = new OSGeo.MapGuide.Schema.LayerDefinition.ParameterDefinition();
            symbol.ParameterDefinition.Parameter = new OSGeo.MapGuide.Schema.LayerDefinition.Parameter[1] { fillColor, };

            OSGeo.MapGuide.Schema.LayerDefinition.Override fillColor2 = new OSGeo.MapGuide.Schema.LayerDefinition.Override();
            fillColor2.SymbolName = "SOLID";
            fillColor2.ParameterIdentifier = "FILLCOLOR";
            fillColor2.ParameterValue = defaultColor.Color;

            OSGeo.MapGuide.Schema.LayerDefinition.ParameterOverrides paramOver = new OSGeo.MapGuide.Schema.LayerDefinition.ParameterOverrides();
            paramOver.Override = new OSGeo.MapGuide.Schema.LayerDefinition.Override[1] { fillColor2, };

            OSGeo.MapGuide.Schema.LayerDefinition.Path path = new OSGeo.MapGuide.Schema.LayerDefinition.Path();
            path.Geometry = "M 0.0,0.0 h 100.0 v 100.0 h -100.0 z";
            path.FillColor = "%FILLCOLOR%";

            symbol.Graphics = new OSGeo.MapGuide.Schema.LayerDefinition.Path[1] { path };

            OSGeo.MapGuide.Schema.LayerDefinition.SymbolInstance fillInstance = new OSGeo.MapGuide.Schema.LayerDefinition.SymbolInstance();
            fillInstance.Item = symbol;
            fillInstance.ParameterOverrides = paramOver;
            fillInstance.GeometryContext = OSGeo.MapGuide.Schema.LayerDefinition.GeometryContextType.Polygon;

            // The second instance draws the polygon edges with its own symbol, parameters and
            // overrides, separate from the fill.
            OSGeo.MapGuide.Schema.LayerDefinition.SymbolInstance edgeInstance = new OSGeo.MapGuide.Schema.LayerDefinition.SymbolInstance();
            OSGeo.MapGuide.Schema.LayerDefinition.SimpleSymbolDefinition edgeSymbol = new OSGeo.MapGuide.Schema.LayerDefinition.SimpleSymbolDefinition();
            edgeSymbol.Name = "SOLID";
            edgeSymbol.Description = "SOLID";

            OSGeo.MapGuide.Schema.LayerDefinition.Path edgePath = new OSGeo.MapGuide.Schema.LayerDefinition.Path();
            edgePath.Geometry = "M 0.0,0.0 h 4.0";
            edgePath.LineColor = "%LINECOLOR%";
            edgePath.LineWeight = "%LINEWEIGHT%";
            edgePath.LineWeightScalable = "false";
            edgeSymbol.Graphics = new OSGeo.MapGuide.Schema.LayerDefinition.Path[1] { edgePath };

            OSGeo.MapGuide.Schema.LayerDefinition.LineUsage edgeLine = new OSGeo.MapGuide.Schema.LayerDefinition.LineUsage();
            // The same 4-unit segment is repeated every 4 units, as in the curve style, giving a
            // continuous outline.
            edgeLine.Repeat = "4.0";
            edgeSymbol.LineUsage = edgeLine;

            OSGeo.MapGuide.Schema.LayerDefinition.Parameter lineColor = new OSGeo.MapGuide.Schema.LayerDefinition.Parameter();
            lineColor.Identifier = "LINECOLOR";
            lineColor.DefaultValue = "0xff000000";
            lineColor.DisplayName = "&Colore linea";
            lineColor.Description = "Colore";
            lineColor.DataType = OSGeo.MapGuide.Schema.LayerDefinition.DataType.LineColor;

            OSGeo.MapGuide.Schema.LayerDefinition.Parameter lineWeight = new OSGeo.MapGuide.Schema.LayerDefinition.Parameter();
            lineWeight.Identifier = "LINEWEIGHT";
            lineWeight.DefaultValue = "0.0";
            lineWeight.DisplayName = "&Spessore linea";
            lineWeight.Description = "Spessore linea";
            lineWeight.DataType = OSGeo.MapGuide.Schema.LayerDefinition.DataType.LineWeight;

            edgeSymbol.ParameterDefinition = new OSGeo.MapGuide.Schema.LayerDefinition.ParameterDefinition();
            edgeSymbol.ParameterDefinition.Parameter = new OSGeo.MapGuide.Schema.LayerDefinition.Parameter[2] { lineColor, lineWeight };

            edgeInstance.Item = edgeSymbol;

            OSGeo.MapGuide.Schema.LayerDefinition.Override lineWeight2 = new OSGeo.MapGuide.Schema.LayerDefinition.Override();
            lineWeight2.SymbolName = "SOLID";
            lineWeight2.ParameterIdentifier = "LINEWEIGHT";
            lineWeight2.ParameterValue = "0";

            OSGeo.MapGuide.Schema.LayerDefinition.Override lineColor2 = new OSGeo.MapGuide.Schema.LayerDefinition.Override();
            lineColor2.SymbolName = "SOLID";
            lineColor2.ParameterIdentifier = "LINECOLOR";
            lineColor2.ParameterValue = "FF000000";

            // This must be a new ParameterOverrides object rather than a change to the existing
            // one, because fillInstance still holds the earlier object; mutating that would
            // replace the fill's overrides with the edge's.
            paramOver = new OSGeo.MapGuide.Schema.LayerDefinition.ParameterOverrides();
            paramOver.Override = new OSGeo.MapGuide.Schema.LayerDefinition.Override[2] { lineWeight2, lineColor2 };

            edgeInstance.ParameterOverrides = paramOver;
            edgeInstance.GeometryContext = OSGeo.MapGuide.Schema.LayerDefinition.GeometryContextType.Polygon;
            // Only the edge instance sets a size context; the fill instance leaves it unset.
            edgeInstance.SizeContext = OSGeo.MapGuide.Schema.LayerDefinition.SizeContextType.MappingUnits;

            OSGeo.MapGuide.Schema.LayerDefinition.CompositeSymbolization cs = new OSGeo.MapGuide.Schema.LayerDefinition.CompositeSymbolization();
            // The fill instance is listed before the edge instance.
            cs.SymbolInstance = new OSGeo.MapGuide.Schema.LayerDefinition.SymbolInstance[2] { fillInstance, edgeInstance };

            OSGeo.MapGuide.Schema.LayerDefinition.CompositeRule cr = new OSGeo.MapGuide.Schema.LayerDefinition.CompositeRule();
            cr.CompositeSymbolization = cs;

            OSGeo.MapGuide.Schema.LayerDefinition.CompositeTypeStyle cts = new OSGeo.MapGuide.Schema.LayerDefinition.CompositeTypeStyle();
            cts.ShowInLegend = true;
            cts.CompositeRule = new OSGeo.MapGuide.Schema.LayerDefinition.CompositeRule[1] { cr };

            return cts;
        }

        /// <summary>
        /// Point layer with one scale range that ends at 10000 and has no minimum set.
        /// </summary>
        private static OSGeo.MapGuide.Schema.LayerDefinition.VectorLayerDefinitionType MakeDefaultStyleForPoint(
                                                                                MgColor defaultColor)
        {
            OSGeo.MapGuide.Schema.LayerDefinition.VectorScaleRangeType scaleRange =
                                new OSGeo.MapGuide.Schema.LayerDefinition.VectorScaleRangeType();
            scaleRange.MaxScale = 10000;
            // XmlSerializer writes MaxScale only when MaxScaleSpecified is true, so without this
            // line the range would carry no upper bound.
            scaleRange.MaxScaleSpecified = true;

            scaleRange.Items = new OSGeo.MapGuide.Schema.LayerDefinition.CompositeTypeStyle[1] { 
                DefaultRuleForPoint(defaultColor)
                };

            OSGeo.MapGuide.Schema.LayerDefinition.VectorLayerDefinitionType vectorLayer =
                                            new OSGeo.MapGuide.Schema.LayerDefinition.VectorLayerDefinitionType();
            vectorLayer.VectorScaleRange = new OSGeo.MapGuide.Schema.LayerDefinition.VectorScaleRangeType[1] { scaleRange };

            return vectorLayer;
        }

        /// <summary>
        /// Same single range as for points, holding the curve style instead.
        /// </summary>
        private static OSGeo.MapGuide.Schema.LayerDefinition.VectorLayerDefinitionType MakeDefaultStyleForCurve(
                                                                            MgColor defaultColor)
        {
            OSGeo.MapGuide.Schema.LayerDefinition.VectorScaleRangeType scaleRange = 
                                new OSGeo.MapGuide.Schema.LayerDefinition.VectorScaleRangeType();
            scaleRange.MaxScale = 10000;
            scaleRange.MaxScaleSpecified = true;

            scaleRange.Items = new OSGeo.MapGuide.Schema.LayerDefinition.CompositeTypeStyle[1] { 
                DefaultRuleForCurve(defaultColor)
                };

            OSGeo.MapGuide.Schema.LayerDefinition.VectorLayerDefinitionType vectorLayer =
                                            new OSGeo.MapGuide.Schema.LayerDefinition.VectorLayerDefinitionType();
            vectorLayer.VectorScaleRange = new OSGeo.MapGuide.Schema.LayerDefinition.VectorScaleRangeType[1] { scaleRange };

            return vectorLayer;
        }

        private static OSGeo.MapGuide.Schema.LayerDefinition.VectorLayerDefinitionType MakeDefaultStyleForSurface(
            MgColor defaultColor)
        {
            OSGeo.MapGuide.Schema.LayerDefinition.VectorScaleRangeType scaleRange =
                                new OSGeo.MapGuide.Schema.LayerDefinition.VectorScaleRangeType();
            // Surfaces use the opposite range: it starts at 10000, and MaxScaleSpecified stays
            // false, so no maximum is written. Points and curves are therefore styled only below
            // 10000, and surfaces only from 10000 on.
            scaleRange.MinScale = 10000;
            scaleRange.Items = new OSGeo.MapGuide.Schema.LayerDefinition.CompositeTypeStyle[1] { 
                DefaultRuleForSurface(defaultColor)
                };

            OSGeo.MapGuide.Schema.LayerDefinition.VectorLayerDefinitionType vectorLayer =
                                            new OSGeo.MapGuide.Schema.LayerDefinition.VectorLayerDefinitionType();
            vectorLayer.VectorScaleRange = new OSGeo.MapGuide.Schema.LayerDefinition.VectorScaleRangeType[1] { scaleRange };

            return vectorLayer;
        }

        /// <summary>
        /// Style for types other than point, curve or surface: all three default styles, each built
        /// with the same color, share one range from 0 to 10000.
        /// </summary>
        private static OSGeo.MapGuide.Schema.LayerDefinition.VectorLayerDefinitionType MakeDefaultStyleForMultiGeometry(
            MgColor defaultColor)
        {
            OSGeo.MapGuide.Schema.LayerDefinition.CompositeTypeStyle csPoint = DefaultRuleForPoint(defaultColor);
            OSGeo.MapGuide.Schema.LayerDefinition.CompositeTypeStyle csLine = DefaultRuleForCurve(defaultColor);
            OSGeo.MapGuide.Schema.LayerDefinition.CompositeTypeStyle csPoly = DefaultRuleForSurface(defaultColor);

            OSGeo.MapGuide.Schema.LayerDefinition.VectorScaleRangeType scaleRange =
                                new OSGeo.MapGuide.Schema.LayerDefinition.VectorScaleRangeType();
            scaleRange.MinScale = 0.0;
            scaleRange.MaxScale = 10000;
            scaleRange.MaxScaleSpecified = true;
            // The type styles are listed in line, polygon, point order.
            scaleRange.Items = new OSGeo.MapGuide.Schema.LayerDefinition.CompositeTypeStyle[3] { 
                csLine, csPoly, csPoint 
                };

            OSGeo.MapGuide.Schema.LayerDefinition.VectorLayerDefinitionType vectorLayer =
                                            new OSGeo.MapGuide.Schema.LayerDefinition.VectorLayerDefinitionType();
            vectorLayer.VectorScaleRange = new OSGeo.MapGuide.Schema.LayerDefinition.VectorScaleRangeType[1] { scaleRange };

            return vectorLayer;
        }
    }
}
