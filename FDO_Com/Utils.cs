using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Runtime.InteropServices;
using System.IO;

using OSGeo.FDO;
using OSGeo.FDO.Geometry;
using OSGeo.FDO.Common.Io;
using OSGeo.FDO.Common.Xml;

using OSGeo.FDO.Xml;

using OSGeo.FDO.ClientServices;
using OSGeo.MapGuide;

using Autodesk.Gis.Map.Platform;
using Autodesk.AutoCAD.DatabaseServices;
using System.Xml;
using System.Windows.Forms;
using System.Xml.Serialization;
using OSGeo.FDO.Schema;
using OSGeo.MapGuide.Schema.FeatureSource;
using OSGeo.FDO.Connections;
using System.ComponentModel;
using System.Diagnostics;

namespace FDO_Com
{
    class Utility
    {
        public const string m_FDODefSchema = "dbo",
                    m_DefaultLibrary = "Library",
                    m_DefaultPrefix = "IES",
                    m_MDBVPolygon = "POL",
                    m_MDBVMPolygon = "MPG",
                    m_MDBVPolygonTop = "PG",
                    m_MDBVPolyline = "PL",
                    m_MDBVPoint = "BLK";

        public static int GetGeomType(string geomType)
        {
            switch (geomType)
            {
                case Utility.m_MDBVPoint: 
                    return MgFeatureGeometricType.Point;
                case Utility.m_MDBVPolyline: 
                    return MgFeatureGeometricType.Curve;
                case Utility.m_MDBVPolygon: 
                case Utility.m_MDBVMPolygon: 
                case Utility.m_MDBVPolygonTop:
                    return MgFeatureGeometricType.Surface;
                default: 
                    return 0;
            }
        }

        public static string GetProvider(string providerType)
        {
            IProviderRegistry reg = FeatureAccessManager.GetProviderRegistry();
            ProviderCollection prl = reg.GetProviders() as ProviderCollection;
            foreach (Provider pr in prl)
            {
                ProviderNameTokens nm = new ProviderNameTokens(pr.Name);
                if (nm.GetLocalName() == providerType)
                {
                    return pr.Name;
                }
            }
            return null;
        }

        public static MgResourceIdentifier GetSourceID(string name)
        {
            string resName = String.Format("{0}://{1}.{2}", Utility.m_DefaultLibrary, name.ToLower(),
                "FeatureSource");
            return new MgResourceIdentifier(resName);
        }

        public static bool IsInternalID(string featureSourceId)
        {
            return featureSourceId.StartsWith(String.Format("{0}://{1}", Utility.m_DefaultLibrary, Utility.m_DefaultPrefix));
        }

        public static string[] RetrieveCodePr(string featureSourceId)
        {
            if (!Utility.IsInternalID(featureSourceId))
            {
                return null;
            }
            else
            {
                if (featureSourceId.Contains('_'))
                {
                    string[] resId = featureSourceId.Split(new char[3] { '/', '_', '.' });
                    return new string[3] { resId[3], resId[4], resId[5] };
                }
                else
                {
                    string[] resId = featureSourceId.Split(new char[2] { '/', '.' });
                    return new string[3] { resId[3], resId[4], "" };
                }
            }
        }

        public static MgResourceIdentifier ObtainLayerIdentifier(LorraLinLayer layer)
        {
            string layerIdStr;
            if (layer.Source.sCode.Length > 0)
            {
                layerIdStr = string.Format("{0}://{1}_{2}_{3}_{4}.{5}", Utility.m_DefaultLibrary,
                    Utility.m_DefaultPrefix, layer.sMap, layer.Source.sCode, layer.iPrCode,
                    "LayerDefinition");
            }
            else
            {
                string[] path = layer.Source.sSource.Split('\\', '/');
                string source = path.Last<string>();
                string name = source.Split('.')[0];
                layerIdStr = string.Format("{0}://{1}_{2}_{3}.{4}", Utility.m_DefaultLibrary,
                    Utility.m_DefaultPrefix, layer.sMap, name,
                    "LayerDefinition");
            }
            return new MgResourceIdentifier(layerIdStr);
        }

        public static bool IsLayerDefined(MgResourceService rs, LorraLinLayer layer)
        {
            return rs.ResourceExists(ObtainLayerIdentifier(layer));
        }

        public static AcMapLayer GetLayerById(LorraLinLayer layer)
        {
            AcMapMap amap = GetMap(layer);
            if (amap == null)
                return null;
            MgLayerCollection lcol = amap.GetLayers();
            MgResourceIdentifier layerId = ObtainLayerIdentifier(layer);
            return GetLayerById(lcol, layerId);
        }

        public static AcMapLayer GetLayerById(MgLayerCollection layers, MgResourceIdentifier layerId)
        {
            if (layerId == null)
                return null;
            for (int i = 0; i < layers.Count; i++)
            {
                if (layers.GetItem(i).GetLayerDefinition().ToString() == layerId.ToString())
                {
                    return layers.GetItem(i) as AcMapLayer;
                }
            }
            return null;
        }

        public static string GetSQLSpatialResourceDefinition(string service, string user, string password, string table)
        {
            FeatureSourceType sqlxl = new FeatureSourceType();
            sqlxl.Provider = GetProvider("SQLServerSpatial");
            List<NameValuePairType> nmval = new List<NameValuePairType>();
            NameValuePairType nvpair;
            nvpair = new NameValuePairType();
            nvpair.Name = "Password";
            nvpair.Value = password;
            nmval.Add(nvpair);
            nvpair = new NameValuePairType();
            nvpair.Name = "Service";
            nvpair.Value = service;
            nmval.Add(nvpair);
            nvpair = new NameValuePairType();
            nvpair.Name = "Username";
            nvpair.Value = user;
            nmval.Add(nvpair);
            nvpair = new NameValuePairType();
            nvpair.Name = "DataStore";
            nvpair.Value = table;
            nmval.Add(nvpair);
            sqlxl.Parameter = nmval.ToArray();
            string srcXml = "";
            try
            {
                using (StringWriter sw = new StringWriter())
                {
                    XmlSerializer writer = new XmlSerializer(sqlxl.GetType());
                    writer.Serialize(sw, sqlxl);
                    srcXml = sw.ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return srcXml;
        }

        public static string GetResourceDefinition(string type, string name, bool readOnly)
        {
            string xml;
            string provider;
            FeatureSourceType srcXml = new FeatureSourceType();
            if (type == "SHP")
            {
                provider = GetProvider(type);
                if (provider == null)
                    return null;
                srcXml.Provider = provider;
                NameValuePairType nvpair;
                List<NameValuePairType> nmval = new List<NameValuePairType>();
                nvpair = new NameValuePairType();
                nvpair.Name = "DefaultFileLocation";
                nvpair.Value = name;
                nmval.Add(nvpair);
                srcXml.Parameter = nmval.ToArray();
            }
            else if (type == "SDF")
            {
                provider = GetProvider(type);
                if (provider == null)
                    return null;
                srcXml.Provider = provider;
                NameValuePairType nvpair;
                List<NameValuePairType> nmval = new List<NameValuePairType>();
                nvpair = new NameValuePairType();
                nvpair.Name = "File";
                nvpair.Value = name;
                nmval.Add(nvpair);
                nvpair = new NameValuePairType();
                nvpair.Name = "ReadOnly";
                nvpair.Value = readOnly.ToString();
                nmval.Add(nvpair);
                srcXml.Parameter = nmval.ToArray();
            }
            using (StringWriter sw = new StringWriter())
            {
                XmlSerializer writer = new XmlSerializer(srcXml.GetType());
                writer.Serialize(sw, srcXml);
                xml = sw.ToString();
            }
            return xml;
        }
        public static string GetRasterDefinition(string fullName, string name)
        {
            FeatureSourceType raster = new FeatureSourceType();
            raster.Provider = GetProvider("Raster");
            NameValuePairType rasterfile = new NameValuePairType
            {
                Name = "DefaultRasterFileLocation",
                Value = fullName
            };

            raster.Parameter = new NameValuePairType[] { rasterfile };
            raster.ConfigurationDocument = "config://" + name;
            raster.LongTransaction = "";
            using (StringWriter srcXmlWriter = new StringWriter())
            {
                XmlSerializer writer = new XmlSerializer(raster.GetType());
                writer.Serialize(srcXmlWriter, raster);
                return srcXmlWriter.ToString();
            }
        }

        private static ClassDefinition CreateRasterClass(string className, string spatialContextAssociation)
        {
            ClassDefinition tmpClass = new FeatureClass()
            {
                Name = className
            };
            DataPropertyDefinition idProp = new DataPropertyDefinition("Id", "");
            idProp.DataType = DataType.DataType_String;
            idProp.Length = 256;
            idProp.Nullable = false;
            RasterPropertyDefinition rasterprop = new RasterPropertyDefinition()
            {
                Name = "Image",
                DefaultImageXSize = 256,
                DefaultImageYSize = 256,
                Nullable = false,
                SpatialContextAssociation = spatialContextAssociation
            };
            DataPropertyDefinitionCollection tmpIDs = tmpClass.IdentityProperties;
            PropertyDefinitionCollection tmpProperties =  tmpClass.Properties;
            tmpProperties.Add(idProp);
            tmpIDs.Add(idProp);
            tmpProperties.Add(rasterprop);
            return tmpClass;
        }        

        public static byte[] CreateRasterConfig(string FileName)
        {
            string csCode = "LL";
            /* Create spatial context */
            MgCoordinateSystemFactory csFactory = new MgCoordinateSystemFactory();
            MgCoordinateSystem cs = csFactory.CreateFromCode(csCode);
            IoMemoryStream inStream = new IoMemoryStream();
            OSGeo.FDO.Common.Xml.XmlWriter writer = new OSGeo.FDO.Common.Xml.XmlWriter(inStream);
            XmlSpatialContextWriter tmpWriter = new XmlSpatialContextWriter(writer);
            tmpWriter.Name = cs.CsCode;
            MgEnvelope tmpEnvelope = new MgEnvelope(cs.MinX, cs.MinY, cs.MaxX, cs.MaxY);
            FgfGeometryFactory tmpFactory = new FgfGeometryFactory();
            IEnvelope tmpExtent = tmpFactory.CreateEnvelopeXY(tmpEnvelope.LowerLeftCoordinate.X,
                tmpEnvelope.LowerLeftCoordinate.Y, tmpEnvelope.UpperRightCoordinate.X,
                tmpEnvelope.UpperRightCoordinate.Y);
            IGeometry tmpGeometry = tmpFactory.CreateGeometry(tmpExtent);
            byte[] tmpGeom = tmpFactory.GetFgf(tmpGeometry);
            tmpWriter.Extent = tmpGeom;
            tmpWriter.WriteSpatialContext();
            FeatureSchema tmpSchema;
            ClassDefinition tmpClass;
            try
            {
                tmpSchema = new FeatureSchema("Raster", "");
                tmpClass = CreateRasterClass(FileName, csCode);
                tmpSchema.Classes.Add(tmpClass);
                tmpSchema.WriteXml(writer);
            }
            catch (Exception)
            {
                writer.Close();
                inStream.Close();
                return null;
            }
            writer.Close();
            inStream.Reset();
            byte[] configFile = new byte[inStream.Length];
            inStream.Read(configFile, (uint)configFile.Length);
            inStream.Reset();           
            inStream.Close();
            return configFile;
        }

        public static byte[] StringToBytes(string buffer)
        {
            UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
            byte[] utf16String = unicodeEncoding.GetBytes(buffer);
            return Encoding.Convert(Encoding.Unicode, Encoding.UTF8, utf16String);
        }

        public static MgByteReader setResourceProperty(MgByteReader source, string property, List<string> values)
        {
            MgByteReader prBytes = source;
            XmlDocument engXML = new XmlDocument();
            engXML.XmlResolver = null;
            engXML.LoadXml(source.ToString());
            XmlNodeList tmpXML = engXML.GetElementsByTagName(property);
            for (int i = 0; i < values.Count; i++)
            {
                XmlNode tmpNode = tmpXML[i];                
                if (tmpNode == null)
                {
                    tmpNode = engXML.CreateNode(XmlNodeType.Element, property, null);
                    tmpNode.InnerText = values[i];
                    XmlNode root;
                    try
                    {
                        root = engXML.SelectSingleNode("descendant::*[name(.) ='VectorLayerDefinition']");
                        root.AppendChild(tmpNode);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return prBytes;
                    }
                }
                else
                {
                    tmpNode.InnerText = values[i];
                }
            }
            byte[] eng = Utility.StringToBytes(engXML.OuterXml);
            prBytes = (new MgByteSource(eng, eng.Length)).GetReader();
            return prBytes;
        }

        public static string GetNormalizedLayerXML(string layerXML, string bBox)
        {
            if (bBox.Length == 0)
                return layerXML;
            XmlDocument engXML = new XmlDocument();
            engXML.XmlResolver = null;
            engXML.LoadXml(layerXML);
            XmlNodeList filtXML = engXML.GetElementsByTagName("Filter");
            for (int i = 0; i < filtXML.Count; i++)
            {
                string txt = filtXML[i].InnerText;
                if (!txt.Contains(bBox))
                {
                    MessageBox.Show(txt);
                    continue;
                }
                try
                {
                    txt = txt.Remove(txt.Length - bBox.Length);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
                int _i = txt.LastIndexOf(' ');
                if (_i == -1)
                {
                    try
                    {
                        filtXML[i].ParentNode.RemoveChild(filtXML[i]);
                        // The node list is live: the next filter now stands at this index.
                        i--;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                }
                else
                {
                    txt = txt.Remove(_i);
                    if (txt.EndsWith(" AND"))
                        txt = txt.Remove(txt.Length - 4);
                    filtXML[i].InnerText = txt;
                }
            }
            return engXML.OuterXml;
        }
        public static AcMapMap GetMap(LorraLinLayer layer)
        {
            AcMapMapManagementService mmgs = AcMapMapManagementService.GetInstance(HostApplicationServices.WorkingDatabase);
            return mmgs.Maps.GetItem(layer.sMap) as AcMapMap;
        }
        public static bool IsGeomPolyg(LorraLinSource src)
        {
            return (src.sGeomType == m_MDBVPolygon || src.sGeomType == m_MDBVMPolygon || src.sGeomType == m_MDBVPolygonTop);
        }
        public static bool IsConnClosed(AcMapFeatureService fs, MgResourceIdentifier resId)
        {
            return (fs.GetFdoConnection(resId).ConnectionState == OSGeo.FDO.Connections.ConnectionState.ConnectionState_Closed);
        }
        public static bool IsConnClosed(AcMapFeatureService fs, string resId)
        {
            return Utility.IsConnClosed(fs, new MgResourceIdentifier(resId));
        }
    }
}

namespace OSGeo.MapGuide.Schema.FeatureSource
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("FeatureSource", Namespace = "", IsNullable = false)]
    public class FeatureSourceType
    {

        private string providerField;

        private NameValuePairType[] parameterField;

        private OSGeo.MapGuide.Schema.FeatureSource.SpatialContextType[] supplementalSpatialContextInfoField;

        private string configurationDocumentField;

        private string longTransactionField;

        private OSGeo.MapGuide.Schema.FeatureSource.FeatureSourceTypeExtension[] extensionField;

        private ExtendedDataType extendedData1Field;

        private string versionField;

        public string Provider
        {
            get
            {
                return this.providerField;
            }
            set
            {
                this.providerField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Parameter")]
        public NameValuePairType[] Parameter
        {
            get
            {
                return this.parameterField;
            }
            set
            {
                this.parameterField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("SupplementalSpatialContextInfo")]
        public OSGeo.MapGuide.Schema.FeatureSource.SpatialContextType[] SupplementalSpatialContextInfo
        {
            get
            {
                return this.supplementalSpatialContextInfoField;
            }
            set
            {
                this.supplementalSpatialContextInfoField = value;
            }
        }

        public string ConfigurationDocument
        {
            get
            {
                return this.configurationDocumentField;
            }
            set
            {
                this.configurationDocumentField = value;
            }
        }

        public string LongTransaction
        {
            get
            {
                return this.longTransactionField;
            }
            set
            {
                this.longTransactionField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Extension")]
        public OSGeo.MapGuide.Schema.FeatureSource.FeatureSourceTypeExtension[] Extension
        {
            get
            {
                return this.extensionField;
            }
            set
            {
                this.extensionField = value;
            }
        }

        public ExtendedDataType ExtendedData1
        {
            get
            {
                return this.extendedData1Field;
            }
            set
            {
                this.extendedData1Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class NameValuePairType
    {

        private string nameField;

        private string valueField;

        private ExtendedDataType extendedData1Field;

        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }

        public ExtendedDataType ExtendedData1
        {
            get
            {
                return this.extendedData1Field;
            }
            set
            {
                this.extendedData1Field = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ExtendedDataType
    {

        private System.Xml.XmlElement[] anyField;

        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return this.anyField;
            }
            set
            {
                this.anyField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class RelatePropertyType
    {

        private string featureClassPropertyField;

        private string attributeClassPropertyField;

        private ExtendedDataType extendedData1Field;

        public string FeatureClassProperty
        {
            get
            {
                return this.featureClassPropertyField;
            }
            set
            {
                this.featureClassPropertyField = value;
            }
        }

        public string AttributeClassProperty
        {
            get
            {
                return this.attributeClassPropertyField;
            }
            set
            {
                this.attributeClassPropertyField = value;
            }
        }

        public ExtendedDataType ExtendedData1
        {
            get
            {
                return this.extendedData1Field;
            }
            set
            {
                this.extendedData1Field = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class AttributeRelateType
    {

        private RelatePropertyType[] relatePropertyField;

        private string attributeClassField;

        private string resourceIdField;

        private string nameField;

        private string attributeNameDelimiterField;

        private RelateTypeEnum relateTypeField;

        private bool relateTypeFieldSpecified;

        private bool forceOneToOneField;

        private bool forceOneToOneFieldSpecified;

        private ExtendedDataType extendedData1Field;

        [System.Xml.Serialization.XmlElementAttribute("RelateProperty")]
        public RelatePropertyType[] RelateProperty
        {
            get
            {
                return this.relatePropertyField;
            }
            set
            {
                this.relatePropertyField = value;
            }
        }

        public string AttributeClass
        {
            get
            {
                return this.attributeClassField;
            }
            set
            {
                this.attributeClassField = value;
            }
        }

        public string ResourceId
        {
            get
            {
                return this.resourceIdField;
            }
            set
            {
                this.resourceIdField = value;
            }
        }

        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        public string AttributeNameDelimiter
        {
            get
            {
                return this.attributeNameDelimiterField;
            }
            set
            {
                this.attributeNameDelimiterField = value;
            }
        }

        public RelateTypeEnum RelateType
        {
            get
            {
                return this.relateTypeField;
            }
            set
            {
                this.relateTypeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RelateTypeSpecified
        {
            get
            {
                return this.relateTypeFieldSpecified;
            }
            set
            {
                this.relateTypeFieldSpecified = value;
            }
        }

        public bool ForceOneToOne
        {
            get
            {
                return this.forceOneToOneField;
            }
            set
            {
                this.forceOneToOneField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ForceOneToOneSpecified
        {
            get
            {
                return this.forceOneToOneFieldSpecified;
            }
            set
            {
                this.forceOneToOneFieldSpecified = value;
            }
        }

        public ExtendedDataType ExtendedData1
        {
            get
            {
                return this.extendedData1Field;
            }
            set
            {
                this.extendedData1Field = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CalculatedPropertyType
    {

        private string nameField;

        private string expressionField;

        private ExtendedDataType extendedData1Field;

        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        public string Expression
        {
            get
            {
                return this.expressionField;
            }
            set
            {
                this.expressionField = value;
            }
        }

        public ExtendedDataType ExtendedData1
        {
            get
            {
                return this.extendedData1Field;
            }
            set
            {
                this.extendedData1Field = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SpatialContextType
    {

        private string nameField;

        private string coordinateSystemField;

        private ExtendedDataType extendedData1Field;

        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        public string CoordinateSystem
        {
            get
            {
                return this.coordinateSystemField;
            }
            set
            {
                this.coordinateSystemField = value;
            }
        }

        public ExtendedDataType ExtendedData1
        {
            get
            {
                return this.extendedData1Field;
            }
            set
            {
                this.extendedData1Field = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class FeatureSourceTypeExtension
    {

        private OSGeo.MapGuide.Schema.FeatureSource.CalculatedPropertyType[] calculatedPropertyField;

        private OSGeo.MapGuide.Schema.FeatureSource.AttributeRelateType[] attributeRelateField;

        private string nameField;

        private string featureClassField;

        private OSGeo.MapGuide.Schema.FeatureSource.ExtendedDataType extendedData1Field;


        [System.Xml.Serialization.XmlElementAttribute("CalculatedProperty")]
        public OSGeo.MapGuide.Schema.FeatureSource.CalculatedPropertyType[] CalculatedProperty
        {
            get
            {
                return this.calculatedPropertyField;
            }
            set
            {
                this.calculatedPropertyField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("AttributeRelate")]
        public OSGeo.MapGuide.Schema.FeatureSource.AttributeRelateType[] AttributeRelate
        {
            get
            {
                return this.attributeRelateField;
            }
            set
            {
                this.attributeRelateField = value;
            }
        }

        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        public string FeatureClass
        {
            get
            {
                return this.featureClassField;
            }
            set
            {
                this.featureClassField = value;
            }
        }

        public OSGeo.MapGuide.Schema.FeatureSource.ExtendedDataType ExtendedData1
        {
            get
            {
                return this.extendedData1Field;
            }
            set
            {
                this.extendedData1Field = value;
            }
        }
    }

    [System.SerializableAttribute()]
    public enum RelateTypeEnum
    {
        Inner
    }
}
