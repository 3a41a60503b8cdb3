/*
 * Publishes a LorraLin project to a MapGuide site, placing every resource under the project folder
 * built from g_libraryName and m_projectName. SetupConnection must succeed first, because every
 * later method except SetExportLocation goes through siteConnection. SetExportLocation sets the
 * project name, which every resource id depends on; CreateMap refuses to run without it.
 * CreateResourceConnection saves the shared SQL Server data connection, and CreateMap calls
 * CreateLayer for each publishable layer, pointing it at that connection, before saving the map.
 * CreateBasicLayout or CreateFlexibleLayout then save a layout that refers to maps by getMapId.
 * Errors appear in a message box and are returned as false or an empty string.
 */
using System;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.Xml;
using System.Collections.Generic;

// this one is to communicate with the MapGuide site
using OSGeo.MapGuide;
using Autodesk.MapGuide.Studio.Site;

namespace FDO_Com
{
    /**	Classe che implementa il ponte
    *	tra LorraLin e lo standard FDO
    */
    public class Exporter
    {
        /// <summary>
        /// Comments the LorraLin side of publishing: builds feature source, layer, map and web layout
        /// resources in the site library and writes progress to the active AutoCAD editor.
        /// </summary>
        private SiteManager siteManager = SiteManager.GetInstance();

        //F In sostituzione della finestra di output di Autocad.
        private static Autodesk.AutoCAD.EditorInput.Editor ed
        {
            // Looks up the active document's editor on every access, so messages go to whichever
            // drawing is active at that moment; an open document is needed.
            get { return Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor; }
        }

        private const string g_libraryName = "Library";
        /// <summary>
        /// Stays null until SetExportLocation is called; m_exporterInited tests only this field.
        /// </summary>
        private string m_projectName = null;
        /// <summary>
        /// Becomes true only after CreateMap has saved a map; nothing in this class resets it.
        /// </summary>
        public bool m_mapExported = false;

        /// <summary>
        /// Null until SetupConnection succeeds. Where a method uses it inside a try block, the
        /// resulting exception ends in that method's catch; GetCoordSys has no try block, so the
        /// exception reaches its caller.
        /// </summary>
        private SiteConnection siteConnection = null;

        private bool m_exporterInited
        {
            get
            {
                // Readiness depends only on the project name; the connection is not checked here,
                // and an empty name still counts as set.
                return (m_projectName != null);
            }
        }

        private string m_projectFolder
        {
            get
            {
                return String.Format("{0}://{1}", g_libraryName, m_projectName);
            }
        }

        private string m_resConnName
        {
            get
            {
                return String.Format("{0}/Data/{1}", m_projectFolder, "DataConnection");
            }
        }

        private string m_layerPath
        {
            get
            {
                // Besides building layer ids, CreateMap uses this string as a substring test to
                // decide which old layer resources it may delete.
                return String.Format("{0}/Layers", m_projectFolder);
            }
        }

        private string getLayerName(LorraLinLayer layer)
        {
            // The name contains a slash. With sMap "M1", sCode "ROADS" and iPrCode 3 it is
            // "M1/ROADS_3". CreateMap uses it as MapLayer name, legend label and key when matching
            // old layers.
            return String.Format("{0}/{1}_{2}", layer.sMap, layer.Source.sCode, layer.iPrCode);
        }

        private string getLayerId(LorraLinLayer layer)
        {
            return String.Format("{0}/{1}/{2}", m_layerPath, layer.Source.sGroup, getLayerName(layer));
        }

        //F Ritorna il riferimento (path e nome) a una Map
        private string getMapId(string mapName)
        {
            return String.Format("{0}/Maps/{1}", m_projectFolder, mapName);
        }


        public string GetCoordSys(string refSystem)
        {
            // The site converts the code to WKT; siteConnection must already be set.
            return siteConnection.CsConvertCoordinateSystemCodeToWkt(refSystem);
        }

        //F Effettua la connessione con il MapGuide con i parametri ricevuti da LorraLin
        public bool SetupConnection(string url, string usr, string pwrd)
        {
            ConnectionStatus status;
            // status is filled on both outcomes and written to the editor either way.
            siteConnection = siteManager.CreateConnection(url, usr, pwrd, out status);

            if (siteConnection == null)
            {
                ed.WriteMessage("Unable to connect: {0}\n", status.ToString());
                // A false result lets the caller stop before the export methods, which all need
                // siteConnection.
                return false;
            }
            else
            {
                ed.WriteMessage("Successfully connected!\n");
                ed.WriteMessage("Status = {0}\n", status.ToString());
                return true;
            }
        }

        public void SetExportLocation(string projectName)
        {
            // No check is made; any non-null value, even "", enables CreateMap.
            m_projectName = projectName;
        }

        public void CreateResourceConnection(string a_sService, string a_sDataStore, string a_sUser,
                                                                                    string a_sPassword)
        {
            try
            {
                // The id is the same on every call, so each call saves over the project's previous
                // data connection.
                FeatureSourceInfo fsInfo = siteConnection.NewFeatureSourceInfo(m_resConnName);

                XmlDocument xdoc = new XmlDocument();
                // Starts from an empty root; the Provider element and four Name/Value Parameter
                // elements are appended in the order below.
                xdoc.LoadXml("<FeatureSource xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xsi:noNamespaceSchemaLocation=\"FeatureSource-1.0.0.xsd\"></FeatureSource>");

                XmlNode nwFS = xdoc.GetElementsByTagName("FeatureSource")[0];

                XmlNode nwPar = xdoc.CreateNode(XmlNodeType.Element, "Provider", null);
                // The provider is fixed; only the four parameter values come from the arguments.
                nwPar.InnerText = "OSGeo.SQLServerSpatial";
                nwFS.AppendChild(nwPar);

                nwPar = xdoc.CreateNode(XmlNodeType.Element, "Parameter", null);
                XmlNode nwDNode = xdoc.CreateNode(XmlNodeType.Element, "Name", null);
                nwDNode.InnerText = "Username";
                nwPar.AppendChild(nwDNode);
                nwDNode = xdoc.CreateNode(XmlNodeType.Element, "Value", null);
                nwDNode.InnerText = a_sUser;
                nwPar.AppendChild(nwDNode);
                nwFS.AppendChild(nwPar);

                nwPar = xdoc.CreateNode(XmlNodeType.Element, "Parameter", null);
                nwDNode = xdoc.CreateNode(XmlNodeType.Element, "Name", null);
                nwDNode.InnerText = "Password";
                nwPar.AppendChild(nwDNode);
                nwDNode = xdoc.CreateNode(XmlNodeType.Element, "Value", null);
                nwDNode.InnerText = a_sPassword;
                nwPar.AppendChild(nwDNode);
                nwFS.AppendChild(nwPar);

                nwPar = xdoc.CreateNode(XmlNodeType.Element, "Parameter", null);
                nwDNode = xdoc.CreateNode(XmlNodeType.Element, "Name", null);
                nwDNode.InnerText = "Service";
                nwPar.AppendChild(nwDNode);
                nwDNode = xdoc.CreateNode(XmlNodeType.Element, "Value", null);
                nwDNode.InnerText = a_sService;
                nwPar.AppendChild(nwDNode);
                nwFS.AppendChild(nwPar);

                nwPar = xdoc.CreateNode(XmlNodeType.Element, "Parameter", null);
                nwDNode = xdoc.CreateNode(XmlNodeType.Element, "Name", null);
                nwDNode.InnerText = "DataStore";
                nwPar.AppendChild(nwDNode);
                nwDNode = xdoc.CreateNode(XmlNodeType.Element, "Value", null);
                nwDNode.InnerText = a_sDataStore;
                nwPar.AppendChild(nwDNode);
                nwFS.AppendChild(nwPar);

                // The document is serialized as UTF-8 into a memory stream, which the feature
                // source info saves to the site.
                byte[] byteArray = Encoding.UTF8.GetBytes(xdoc.OuterXml);
                Stream strXMLDefinition = new MemoryStream(byteArray, 0, byteArray.Length);
                fsInfo.Save(strXMLDefinition);
                strXMLDefinition.Close();

                ed.WriteMessage(" [] Connessione a server MapGuide creata.\n");
            }
            catch (Exception e)
            {
                // The method returns nothing, so a failure is visible only through this message
                // box.
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Publishes one layer definition. An existing layer at its id is reused so that edits made
        /// on the server keep; otherwise the layer is copied from the one the local map uses.
        /// Returns false when the layer could not be read or saved.
        /// </summary>
        private bool CreateLayer(MgResourceService rs, LorraLinLayer layer)
        {
            try
            {
                XmlDocument xdoc = new XmlDocument();
                var layerId = getLayerId(layer);

                // li writes the definition, while layerResource is used only to test whether it
                // exists and to read it.
                LayerInfo li = siteConnection.NewLayerInfo(layerId);

                ResourceInfo layerResource = siteConnection.NewResourceInfo(layerId, ResourceType.Layer);
                if (layerResource.Exists)
                {
                    Stream mStream = new MemoryStream();
                    layerResource.Open(mStream);
                    StreamReader sReader = new StreamReader(mStream);

                    xdoc.LoadXml(sReader.ReadToEnd());

                    sReader.Close();
                }
                else
                {
                    // On first publish, the definition held by the local map's layer, which
                    // Utility.ObtainLayerIdentifier resolves, serves as the template.
                    string content = rs.GetResourceContent(Utility.ObtainLayerIdentifier(layer)).ToString();
                    xdoc.LoadXml(content);
                }

                // Only the first ResourceId element is rewritten, so the layer reads from the
                // project data connection whatever source the template used.
                XmlNode resource = xdoc.GetElementsByTagName("ResourceId")[0];
                resource.InnerText = m_resConnName + '.' + "FeatureSource";

                //Modifica TOOLTIP
                if (layer.Source.sTooltipField.Length > 0)
                {
                    XmlNodeList vectorLayer = xdoc.GetElementsByTagName("VectorLayerDefinition");
                    if (vectorLayer.Count > 0)
                    {
                        // A relative name with no prefix, so it matches only a direct, unqualified
                        // ToolTip child of the first VectorLayerDefinition.
                        resource = vectorLayer[0].SelectSingleNode("ToolTip");
                        if (resource == null)
                        {
                            resource = xdoc.CreateNode(XmlNodeType.Element, "ToolTip", null);
                            resource.InnerText = layer.Source.sTooltipField;

                            XmlNode resource2 = vectorLayer[0].SelectSingleNode("VectorScaleRange");
                            // Placed ahead of VectorScaleRange; if that element is missing,
                            // InsertBefore receives null and appends ToolTip as the last child.
                            vectorLayer[0].InsertBefore(resource, resource2);
                        }
                        else
                        {
                            resource.InnerText = layer.Source.sTooltipField;
                        }
                    }
                }
                byte[] byteArray = Encoding.UTF8.GetBytes(xdoc.OuterXml);
                Stream mInStream = new MemoryStream(byteArray, 0, byteArray.Length);
                // Saving at layerId replaces any definition already stored there.
                li.Save(mInStream);
                mInStream.Close();

                ed.WriteMessage(" [] Layer {0} pubblicato.\n", getLayerName(layer));
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                // CreateMap treats false as a reason to leave this layer out of the map.
                return false;
            }
            return true;
        }

        private XmlNode GetNode(XmlDocument doc, XmlNode father, string childName)
        {
            // Returns the first child with this name, or appends a new empty one, so running
            // CreateMap again updates elements instead of duplicating them; new children go at the
            // end, in creation order.
            XmlNode node = father.SelectSingleNode(childName);
            if (node == null)
            {
                node = doc.CreateNode(XmlNodeType.Element, childName, null);
                father.AppendChild(node);
            }
            return node;
        }

        //F Crea ed aggiornal la Map con cui verranno visualizzati i template nella WebLayout
        public bool CreateMap(string mapName,
                                string coordSys,
                                double minX, double maxX,
                                double minY, double maxY,
                                string bgColor,
                                FeatureData a_featureData,
                                MgResourceService rs)
        {
            // Without SetExportLocation the method returns false and shows no message.
            if (!m_exporterInited)
                return false;

            try
            {
                string mapDefId = getMapId(mapName);

                ResourceInfo mapResource = siteConnection.NewResourceInfo(mapDefId, ResourceType.Map);
                MapInfo mapInfo = siteConnection.NewMapInfo(mapDefId);

                XmlDocument xdoc = new XmlDocument();
                // Kept because it also decides later whether old MapLayer entries are collected
                // for cleanup.
                bool exists = mapResource.Exists;
                if (exists)
                {
                    Stream mStream = new MemoryStream();
                    mapResource.Open(mStream);
                    StreamReader sReader = new StreamReader(mStream);

                    xdoc.LoadXml(sReader.ReadToEnd());

                    sReader.Close();
                }
                else
                {
                    // A fresh definition; GetNode then appends Name, CoordinateSystem, Extents and
                    // BackgroundColor in that order.
                    xdoc.LoadXml("<MapDefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"MapDefinition-2.3.0.xsd\" version=\"2.3.0\"></MapDefinition>");
                }

                XmlNode xmlApply = xdoc.GetElementsByTagName("MapDefinition")[0];
                XmlNode xmlChild = GetNode(xdoc, xmlApply, "Name");
                xmlChild.InnerText = mapName;
                xmlChild = GetNode(xdoc, xmlApply, "CoordinateSystem");
                xmlChild.InnerText = coordSys;

                xmlChild = GetNode(xdoc, xmlApply, "Extents");
                XmlNode nwNodeExt = GetNode(xdoc, xmlChild, "MinX");
                // The invariant culture always writes a decimal point, so 12.5 becomes "12.5" and
                // not "12,5" under a comma culture.
                nwNodeExt.InnerText = minX.ToString(CultureInfo.InvariantCulture);
                nwNodeExt = GetNode(xdoc, xmlChild, "MaxX");
                nwNodeExt.InnerText = maxX.ToString(CultureInfo.InvariantCulture);
                nwNodeExt = GetNode(xdoc, xmlChild, "MinY");
                nwNodeExt.InnerText = minY.ToString(CultureInfo.InvariantCulture);
                nwNodeExt = GetNode(xdoc, xmlChild, "MaxY");
                nwNodeExt.InnerText = maxY.ToString(CultureInfo.InvariantCulture);

                xmlChild = GetNode(xdoc, xmlApply, "BackgroundColor");
                xmlChild.InnerText = bgColor;

                // Holds each distinct group name in the order its first saved layer appears.
                List<string> layerGroups = new List<string>();

                // retrieve not-current layers and remove them from the XML
                Hashtable node_hash = new Hashtable();
                // node_hash maps the name of each old MapLayer to its node. Every MapLayer and
                // MapLayerGroup is then removed, so the map is rebuilt only from the current data.
                if (exists)
                {
                    XmlNodeList list = xdoc.SelectNodes("//MapLayer");
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Hashtable.Add throws on a repeated layer name, and that aborts the whole
                        // CreateMap through the catch below.
                        node_hash.Add(list.Item(i).SelectSingleNode("Name").InnerText, list.Item(i));
                        list.Item(i).ParentNode.RemoveChild(list.Item(i));
                    }
                    // do the same for layergroup
                    list = xdoc.SelectNodes("//MapLayerGroup");
                    for (int i = 0; i < list.Count; i++)
                    {
                        list.Item(i).ParentNode.RemoveChild(list.Item(i));
                    }
                }

                // add current association layers
                for (int i = 0; i < a_featureData.GetLength(); i++)
                {
                    LorraLinLayer layer = a_featureData.GetLayer(i);


                    // The publish filter needs iVisible of at least 2, a non-empty source code and
                    // bIsPublishable. A layer with iVisible 1 is skipped, stays in node_hash, and
                    // its old resource is deleted below.
                    if (layer.iVisible >= 2 && layer.Source.sCode.Length != 0 && layer.Source.bIsPublishable)
                    {
                        // The name is dropped from the cleanup set before CreateLayer runs, so a
                        // failed save does not cause the existing resource to be deleted.
                        node_hash.Remove(getLayerName(layer));
                        // The layer definition is saved before the map refers to it; a failure
                        // there shows a message, and the map gets no MapLayer for it.
                        if (!CreateLayer(rs, layer))
                            continue;

                        // A group is recorded only when at least one of its layers was saved.
                        if (!layerGroups.Contains(layer.Source.sGroup))
                        {
                            layerGroups.Add(layer.Source.sGroup);
                        }

                        xmlChild = xdoc.CreateNode(XmlNodeType.Element, "MapLayer", null);

                        XmlNode nwDNode = xdoc.CreateNode(XmlNodeType.Element, "Name", null);
                        nwDNode.InnerText = getLayerName(layer);
                        xmlChild.AppendChild(nwDNode);

                        nwDNode = xdoc.CreateNode(XmlNodeType.Element, "ResourceId", null);
                        // Points at the definition CreateLayer has just saved, with the type
                        // suffix that getLayerId leaves out.
                        nwDNode.InnerText = getLayerId(layer) + '.' + "LayerDefinition";
                        xmlChild.AppendChild(nwDNode);

                        nwDNode = xdoc.CreateNode(XmlNodeType.Element, "Selectable", null);
                        nwDNode.InnerText = "true";
                        xmlChild.AppendChild(nwDNode);

                        nwDNode = xdoc.CreateNode(XmlNodeType.Element, "ShowInLegend", null);
                        nwDNode.InnerText = "true";
                        xmlChild.AppendChild(nwDNode);

                        nwDNode = xdoc.CreateNode(XmlNodeType.Element, "LegendLabel", null);
                        nwDNode.InnerText = getLayerName(layer);
                        xmlChild.AppendChild(nwDNode);

                        nwDNode = xdoc.CreateNode(XmlNodeType.Element, "ExpandInLegend", null);
                        nwDNode.InnerText = "true";
                        xmlChild.AppendChild(nwDNode);

                        nwDNode = xdoc.CreateNode(XmlNodeType.Element, "Visible", null);
                        nwDNode.InnerText = "true";
                        xmlChild.AppendChild(nwDNode);

                        nwDNode = xdoc.CreateNode(XmlNodeType.Element, "Group", null);
                        nwDNode.InnerText = layer.Source.sGroup;
                        xmlChild.AppendChild(nwDNode);

                        // Appended to the root after the settings elements and after any earlier
                        // layers.
                        xmlApply.AppendChild(xmlChild);

                    }
                }

                // What remains are layers of the previous map that were not published this time.
                foreach (DictionaryEntry item in node_hash)
                {
                    var nd = (XmlNode)item.Value;
                    var ids = nd.SelectSingleNode("ResourceId").InnerText;
                    // Only resources under this project's Layers folder are deleted; other
                    // resources are just dropped from the map.
                    if (ids.Contains(m_layerPath))
                    {
                        var tid = siteConnection.NewResourceInfo(ids);
                        if (tid.Exists)
                        {
                            tid.Delete();
                            ed.WriteMessage(" [] Risorsa {0} rimossa.\n", ids);
                        }
                    }
                }

                // add layergroups 
                for (int i = 0; i < layerGroups.Count; i++)
                {
                    // Groups are appended after every MapLayer, one per name in layerGroups.
                    xmlChild = xdoc.CreateNode(XmlNodeType.Element, "MapLayerGroup", null);

                    XmlNode nwDNode = xdoc.CreateNode(XmlNodeType.Element, "Name", null);
                    nwDNode.InnerText = layerGroups[i];
                    xmlChild.AppendChild(nwDNode);

                    nwDNode = xdoc.CreateNode(XmlNodeType.Element, "Visible", null);
                    nwDNode.InnerText = "true";
                    xmlChild.AppendChild(nwDNode);

                    nwDNode = xdoc.CreateNode(XmlNodeType.Element, "ShowInLegend", null);
                    nwDNode.InnerText = "true";
                    xmlChild.AppendChild(nwDNode);

                    nwDNode = xdoc.CreateNode(XmlNodeType.Element, "ExpandInLegend", null);
                    nwDNode.InnerText = "true";
                    xmlChild.AppendChild(nwDNode);

                    nwDNode = xdoc.CreateNode(XmlNodeType.Element, "LegendLabel", null);
                    nwDNode.InnerText = layerGroups[i];
                    xmlChild.AppendChild(nwDNode);

                    nwDNode = xdoc.CreateNode(XmlNodeType.Element, "Group", null);
                    // The empty Group element puts each group at the top level of the legend.
                    xmlChild.AppendChild(nwDNode);

                    xmlApply.AppendChild(xmlChild);
                }

                byte[] byteArray = Encoding.UTF8.GetBytes(xdoc.OuterXml);
                Stream mInStream = new MemoryStream(byteArray, 0, byteArray.Length);
                mapInfo.Save(mInStream);
                mInStream.Close();

                // Reached only when the map was saved without an exception.
                m_mapExported = true;
                ed.WriteMessage(" [] Mappa creata.\n");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return false;
            }

            return true;
        }

        //F Crea un semplice layout
        public String CreateBasicLayout()
        {
            String urlmap = "";
            String mapName = Autodesk.Gis.Map.Platform.AcMapMap.GetCurrentMap().Name;
            String layoutId = String.Format("{0}/{1}", m_projectFolder, mapName);
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();

                //Caricamento del modello di layout
                StreamReader sr = new StreamReader(assembly.GetManifestResourceStream("LorraLin.Exporter.resources.WebLayout.xml"));
                // The embedded template is used as a format string. {0} receives the project name
                // and {1} the map id; any other braces in it would raise a FormatException, which
                // the catch turns into "".
                string data = sr.ReadToEnd();
                sr.Close();

                string layout = String.Format(data, m_projectName, getMapId(mapName));
                byte[] byteArray = Encoding.UTF8.GetBytes(layout);
                Stream mInStream = new MemoryStream(byteArray, 0, byteArray.Length);
                WebLayoutInfo webLayoutInfo = siteConnection.NewWebLayoutInfo(layoutId);
                webLayoutInfo.Save(mInStream);
                mInStream.Close();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                // An empty string tells the caller that no layout was saved.
                return "";
            }

            // The viewer URL names the layout with its ".WebLayout" suffix and the Italian locale;
            // the returned string ends with a newline.
            urlmap += String.Format("{0}/mapviewerajax/?WEBLAYOUT={1}.WebLayout&LOCALE=it\n", siteConnection.SiteUrl, layoutId);

            return urlmap;
        }


        //F Crea il layout con template
        public String CreateFlexibleLayout(string template)
        {
            try
            {
                List<string> mapNames = new List<string> {};

                // The resource service comes from the AutoCAD Map platform, not from
                // siteConnection, so the folder list is read there.
                MgResourceService rs = Autodesk.Gis.Map.Platform.AcMapServiceFactory.GetService(MgServiceType.ResourceService) as MgResourceService;

                MgByteReader MapList = rs.EnumerateResources(
                  new MgResourceIdentifier("Library://"),   // resourceId
                  1,                                        // depth: recursion depth to retrieve, use -1 for unlimited recursion
                  "Folder");                                // resourceType:  use null or empty string if you want to disable this filter

                //OF.: leggo risorse
                XmlDocument liballXml = new XmlDocument();
                liballXml.LoadXml(MapList.ToString());
                XmlNodeList liballXml_Children = liballXml.SelectNodes("//ResourceId");
                for (int i = 0; i < liballXml_Children.Count; i++)
                {
                    var node = liballXml_Children[i].InnerText;
                    node = node.Replace("Library://", "");
                    if (node.EndsWith("/")) node = node.Remove(node.Length - 1);
                    if (node.Length > 0) mapNames.Add(node);
                }

                //NF.: inserisco in ApplicationDefinition le risorse
                Assembly assembly = Assembly.GetExecutingAssembly();

                //Caricamento del file di setup
                StreamReader sr = new StreamReader(assembly.GetManifestResourceStream("LorraLin.Exporter.resources.ApplicationDefinition.xml"));
                string data = sr.ReadToEnd();
                sr.Close();

                XmlDocument xdoc = new XmlDocument();
                xdoc.LoadXml(data);
                xdoc.GetElementsByTagName("TemplateUrl")[0].InnerXml = "fusion/templates/mapguide/" + template.ToString() + "/index.html";

                XmlAttribute id = xdoc.CreateAttribute("id");

                XmlNode cdocnode = xdoc.GetElementsByTagName("MapSet")[0];
                XmlNode fc = cdocnode.SelectSingleNode("MapGroup");
                // With no folders, mapNames[0] throws, and the catch returns "".
                id.Value = mapNames[0];
                fc.Attributes.Append(id);
                //Modifica nodo MapDefinition
                fc.SelectSingleNode("//ResourceId").InnerXml = getMapId(mapNames[0]) + ".MapDefinition";
                // Each further folder gets a copy of the first MapGroup, already edited, with its
                // own id and map id, appended to MapSet.
                for (int i = 1; i < mapNames.Count; i++)
                {
                    XmlNode nwCDNode = fc.Clone();
                    nwCDNode.Attributes[0].Value = mapNames[i];
                    nwCDNode.SelectSingleNode("//ResourceId").InnerXml = getMapId(mapNames[i]) + ".MapDefinition";
                    cdocnode.AppendChild(nwCDNode);
                }

                //Modifica nodo MapId
                xdoc.SelectSingleNode("//WidgetSet/MapWidget/MapId").InnerXml = Autodesk.Gis.Map.Platform.AcMapMap.GetCurrentMap().Name;

                byte[] byteArray = Encoding.UTF8.GetBytes(xdoc.OuterXml);
                Stream mInStrRes = new MemoryStream(byteArray, 0, byteArray.Length);
                // The definition is saved at the project folder id itself, the same id that the
                // returned URL points to.
                ApplicationDefinitionInfo ApplDefInfo = siteConnection.NewApplicationDefinitionInfo(m_projectFolder);

                ApplDefInfo.Save(mInStrRes);
                mInStrRes.Close();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return "";
            }

            return string.Format("{0}/fusion/templates/mapguide/{1}/index.html?ApplicationDefinition={2}%3a%2f%2f{3}.ApplicationDefinition", siteConnection.SiteUrl, template.ToString(), g_libraryName, m_projectName);
        }

    }

}
