/*
 * Exposes AutoCAD Map 3D feature work to COM clients. It connects SQL Server Spatial, SDF, SHP and
 * raster sources as map layers, reads and measures a feature's geometry by class code and key, and
 * locks, edits, saves and removes features. It also reads and rewrites layer style, name and
 * visibility, and exports the current map through an Exporter. Init must run first: it stores the
 * FeatureData that turns class codes and layer definition ids into LorraLinLayer records, and the
 * connection fields that Connect, SetLayerXML and the export read. Map creation is split between
 * AddMap, which queues the map name, and the MapChanged handler, which shows the map's layers the
 * first time it becomes current. When Init is given a bounding box, it becomes an INSIDE filter on
 * each layer that AddToMap or SetLayerXML writes.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Gis.Map.Platform;
using Autodesk.Gis.Map.Platform.Interop;
using OSGeo.MapGuide;
using OSGeo.FDO.Geometry;
using OSGeo.FDO.Connections;
using OSGeo.FDO.Schema;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.EditorInput;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;


namespace FDO_Com
{
    /// <summary>
    /// AutoCAD COM API wrapping the AutoCAD Map 3D object model
    /// </summary>
    [Guid("387E288F-2CAD-41ad-9225-8F0ED35F3808"),
     ClassInterface(ClassInterfaceType.None),
     ComVisible(true)]
    public class FDO_Com : IFDO_Com
    {
        /// <summary>
        /// Set only by Init and read by nearly every lookup that maps a class code or layer
        /// definition id to a LorraLinLayer record; until Init runs it is null and those lookups
        /// throw.
        /// </summary>
        private FeatureData m_featureData;
        /// <summary>
        /// Name passed to Utility.GetSourceID for the shared database feature source. Init copies
        /// it from Initial Catalog, and SetACADResourceConnection replaces it with the name the
        /// server reports, so RetrieveGeometryFromRepository, SetLayerVisible and SetLayerXML
        /// follow that corrected name.
        /// </summary>
        private string m_dbName;
        /// <summary>
        /// Connection values parsed by Init from the Data Source, Initial Catalog, User ID and
        /// Password keys; a missing optional key leaves an empty string, and an empty user switches
        /// GetDBName to integrated security and makes ExportToMapGuide use the server credentials.
        /// </summary>
        private string m_cService;
        private string m_cUser;
        private string m_cPassword;
        /// <summary>
        /// Starts equal to m_dbName; both are overwritten together when the server reports a
        /// different catalog name, so the resource definition and the export connection use the
        /// reported name.
        /// </summary>
        private string m_cTable;
        /// <summary>
        /// Verbosity switch: 1 enables every gated echo, -1 only the connection and layer-creation
        /// echoes, -2 only the layer-removal echoes, and MapChanged echoes for any nonzero value.
        /// Init resets it to 0 and no other shown code sets it.
        /// </summary>
        private int m_verbose;
        /// <summary>
        /// Default box bounds from the six-argument Init. They stay 0 otherwise, which turns off
        /// both the box filter of m_defaultBoundingBox and the fixed export extent.
        /// </summary>
        public double minX;
        public double maxX;
        public double minY;
        public double maxY;
        /// <summary>
        /// Created anew by each ExportToMapGuide call and kept afterwards, even when the export
        /// fails; GetBasicLayout and GetFlexibleLayout return an empty string while it is still
        /// null.
        /// </summary>
        private Exporter m_exporter;

        /// <summary>
        /// Keys every connection string must contain; CheckParams compares them uppercased with the
        /// uppercased parsed keys, so a lowercase "data source=" also passes.
        /// </summary>
        private readonly string[] sRequiredConnParams = new string[] { "Data Source", "Initial Catalog" };
        /// <summary>
        /// Looked up again on every access, so messages go to whichever document is active at that
        /// moment rather than the one active when the object was built.
        /// </summary>
        private Editor ed
        {
            get { return Application.DocumentManager.MdiActiveDocument.Editor; }
        }

        /// <summary>
        /// Fetched from the service factory on each access; the as cast gives null rather than an
        /// exception if the returned service is not an AcMapResourceService.
        /// </summary>
        private static AcMapResourceService ResourceService
        {
            get
            {
                var sm = AcMapServiceFactory.GetService(MgServiceType.ResourceService);
                return sm as AcMapResourceService;
            }
        }

        /// <summary>
        /// Same pattern as ResourceService; used for queries by feature source identifier, class
        /// and schema lookups, transactions and FDO connection handling.
        /// </summary>
        private static AcMapFeatureService FeatureService
        {
            get
            {
                var sm = AcMapServiceFactory.GetService(MgServiceType.FeatureService);
                return sm as AcMapFeatureService;
            }
        }

        /// <summary>
        /// Subscribes to map events of the drawing that is the working database at construction
        /// time, so MapAdded and MapChanged run for maps of that drawing.
        /// </summary>
        public FDO_Com()
        {
            AcMapMapManagementService mms = AcMapMapManagementService.GetInstance(HostApplicationServices.WorkingDatabase);
            mms.MapAdded += MapAdded;
            mms.MapBecameCurrent += MapChanged;
        }

        //raddoppia gli apici per l'uso del valore in un filtro
        private static string EscapeFilterValue(string value)
        {
            // Example: the key a'b becomes a''b, so the quote stays inside the quoted literal of
            // the key filters built below; null is passed through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }

        //legge i filtri dalla definizione del layer
        private List<string> getFilter(AcMapLayer mLayer)
        {
            // Loads the layer definition XML from the resource service and collects the text of
            // every Filter element, in document order and at any depth; a definition without
            // filters gives an empty list.
            List<string> filters = new List<string>();
            MgByteReader content = ResourceService.GetResourceContent(mLayer.GetLayerDefinition());
            System.Xml.XmlDocument layerXml = new System.Xml.XmlDocument();
            layerXml.LoadXml(content.ToString());
            foreach (System.Xml.XmlNode node in layerXml.GetElementsByTagName("Filter"))
            {
                filters.Add(node.InnerText);
            }
            return filters;
        }

        public List<string> getFilterList(string FDO_Class, int FDO_PrClass)
        {
            // The layer is found by class code, current map name and FDO_PrClass; if its
            // definition is not stored in the resource service the empty list is returned without
            // reading anything.
            LorraLinLayer layer = m_featureData.GetLayerFromCode(FDO_Class, AcMapMap.GetCurrentMap().Name, FDO_PrClass);
            List<string> filters = new List<string>();
            if (Utility.IsLayerDefined(ResourceService, layer))
            {
                AcMapLayer mLayer = Utility.GetLayerById(layer);
                filters = getFilter(mLayer);
            }
            return filters;
        }

        //imposta una proprietà nella definizione del layer
        private void setProperty(LorraLinLayer layer, string property, List<string> value)
        {
            // Nothing happens when the layer definition is missing. Otherwise the definition is
            // read, rewritten from the given values by Utility.setResourceProperty, stored under
            // the same identifier and the map layer refreshed; an error is only shown in a message
            // box, so the caller cannot tell success from failure.
            if (Utility.IsLayerDefined(ResourceService, layer))
            {
                try
                {
                    MgResourceIdentifier layerId = Utility.ObtainLayerIdentifier(layer);
                    MgByteReader content = Utility.setResourceProperty(ResourceService.GetResourceContent(layerId), property, value);
                    ResourceService.SetResource(layerId, content, null);
                    AcMapLayer mLayer = Utility.GetLayerById(layer);
                    if (mLayer != null)
                    {
                        // The refresh comes after SetResource so the layer redraws from the
                        // definition just stored; a layer not found in the map is skipped.
                        mLayer.ForceRefresh();
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
        }

        //recupera la geometria dai layer della classe
        private MgGeometry RetrieveGeometry(string FDO_Class, string FDO_KEY)
        {
            // Holds a document lock and a transaction for the whole query; the transaction is not
            // committed and the method writes nothing to the drawing. Geom stays null when the
            // class has no layers, no layer holds the key, or an error occurs.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            DocumentLock docLock = doc.LockDocument();
            MgGeometry Geom = null;

            using (docLock)
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    AcMapMap map = AcMapMap.GetCurrentMap();
                    List<LorraLinLayer> lsLayers = m_featureData.GetLayersByClass(map.Name, FDO_Class);
                    if (lsLayers.Count > 0)
                    {
                        // SetFilter replaces the filter on each pass, since each layer supplies
                        // its own id field.
                        MgFeatureQueryOptions filter = new MgFeatureQueryOptions();
                        for (int k = 0; k < lsLayers.Count; k++)
                        {
                            // Each layer overwrites Geom when it finds the key, so the last layer
                            // of the class that holds the feature wins.
                            string query = lsLayers[k].Source.sIdField + " = '" + EscapeFilterValue(FDO_KEY) + "'";
                            filter.SetFilter(query);
                            AcMapLayer thisLayer = Utility.GetLayerById(lsLayers[k]);
                            // Queries through the map layer itself, unlike
                            // RetrieveGeometryFromRepository, and reads only the first matching
                            // row of each layer.
                            MgFeatureReader featureReader = thisLayer.SelectFeatures(filter);
                            if (featureReader.ReadNext())
                            {
                                string geomName = thisLayer.GetFeatureGeometryName();
                                // A null geometry in a later layer leaves any geometry already
                                // found by an earlier layer in place.
                                if (!featureReader.IsNull(geomName))
                                {
                                    MgByteReader geometry = featureReader.GetGeometry(geomName);
                                    MgAgfReaderWriter agfRdrWriter = new MgAgfReaderWriter();
                                    try
                                    {
                                        Geom = agfRdrWriter.Read(geometry);
                                    }
                                    catch (Exception e)
                                    {
                                        if (m_verbose == 1)
                                            ed.WriteMessage("Eccezione agfRdrWriter {0}\n", e.Message);
                                        // A geometry that fails to parse, by contrast, resets Geom
                                        // to null even if an earlier layer had found one.
                                        Geom = null;
                                    }
                                }
                            }
                            featureReader.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    if (m_verbose == 1)
                        ed.WriteMessage("RetrieveGeometry {0}\n", e.Message);
                }
            }
            return Geom;
        }

        //recupera la geometria direttamente dalla sorgente dati
        private MgGeometry RetrieveGeometryFromRepository(string FDO_Class, string FDO_KEY)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            DocumentLock docLock = doc.LockDocument();
            MgGeometry Geom = null;

            using (docLock)
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    AcMapMap map = AcMapMap.GetCurrentMap();
                    // Only the first layer of the class is used, for its id field, feature class
                    // name and geometry name; the feature source is always the database source
                    // named by m_dbName, whatever source that layer was built on.
                    List<LorraLinLayer> lsLayers = m_featureData.GetLayersByClass(map.Name, FDO_Class);
                    if (lsLayers.Count > 0)
                    {
                        MgFeatureQueryOptions filter = new MgFeatureQueryOptions();
                        AcMapLayer thisLayer = Utility.GetLayerById(lsLayers[0]);
                        string query = lsLayers[0].Source.sIdField + " = '" + EscapeFilterValue(FDO_KEY) + "'";
                        filter.SetFilter(query);
                        // Reads through the database feature source rather than the layer, so the
                        // geometry comes from the stored data.
                        MgFeatureReader featureReader = FeatureService.SelectFeatures(Utility.GetSourceID(m_dbName), thisLayer.GetFeatureClassName(), filter);
                        if (featureReader.ReadNext())
                        {
                            string geomName = thisLayer.GetFeatureGeometryName();
                            // Unlike RetrieveGeometry there is no IsNull test before the geometry
                            // is read; an exception from this read is outside the inner try, so it
                            // ends in the outer catch and the method returns null.
                            MgByteReader geometry = featureReader.GetGeometry(geomName);
                            MgAgfReaderWriter agfRdrWriter = new MgAgfReaderWriter();
                            try
                            {
                                Geom = agfRdrWriter.Read(geometry);
                            }
                            catch (Exception e)
                            {
                                if (m_verbose == 1)
                                    ed.WriteMessage("Eccezione agfRdrWriter {0}\n", e.Message);
                                Geom = null;
                            }
                        }
                        featureReader.Close();
                    }
                }
                catch (Exception e)
                {
                    if (m_verbose == 1)
                        ed.WriteMessage("RetrieveGeometryFromRepository {0}\n", e.Message);
                }
            }
            return Geom;
        }

        /// <summary>
        /// Builds a new FeatureData holding, in map layer order, the records of m_featureData that
        /// match the map's layer definition ids; map layers with no record are skipped, and null is
        /// returned when the map lookup gives null. ExportToMapGuide passes the result to the
        /// exporter.
        /// </summary>
        public FeatureData GetCurrentLayers(string mapName)
        {
            AcMapMapManagementService mms = AcMapMapManagementService.GetInstance(HostApplicationServices.WorkingDatabase);
            MgMapBase map = mms.GetMaps().GetItem(mapName);

            if (map == null) return null;

            FeatureData fd = new FeatureData();
            MgLayerCollection lc = map.GetLayers();
            for (int k = 0; k < lc.Count; k++)
            {
                string LayerID = lc[k].GetLayerDefinition().ToString();
                LorraLinLayer ml = m_featureData.GetLayerByResourceID(LayerID);
                if (ml != null)
                    fd.AddLayer(ml);
            }
            return fd;
        }

        /// <summary>
        /// Returns the text appended right after a geometry field name in a filter: a leading
        /// space, INSIDE and a closed five-point polygon at Z 0 running minX minY, minX maxY, maxX
        /// maxY, maxX minY and back. Example: minX -10, minY 5, maxX 10, maxY 20 give ((-10 5 0,
        /// -10 20 0, 10 20 0, 10 5 0, -10 5 0)).
        /// </summary>
        private string m_defaultBoundingBox
        {
            get
            {
                // The box filter is used only when the product of all four bounds is not zero, so
                // any bound at zero disables it. Example: minX=-10, maxX=10, minY=5, maxY=20 gives
                // a filter, minX=0 none.
                if (minX * maxX * minY * maxY != 0)
                    return string.Format(" INSIDE GeomFromText('POLYGON XYZ (({0} {1} 0, {0} {3} 0, {2} {3} 0, {2} {1} 0, {0} {1} 0))')", minX, minY, maxX, maxY);
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Names of maps that AddMap created and that have not yet become current. AddToMap keeps
        /// their layers hidden, IsMapActive reports them inactive, and MapChanged removes a name
        /// the first time its map becomes current.
        /// </summary>
        private List<string> m_lsMappeDaAttivare = new List<string>();

        /// <summary>
        /// A name already in the map collection returns true without creating or queuing anything;
        /// false comes only from an exception.
        /// </summary>
        public bool AddMap(string mapName)
        {
            try
            {
                AcMapMapManagementService mms = AcMapMapManagementService.GetInstance(HostApplicationServices.WorkingDatabase);
                AcMapMapCollection mc = mms.GetMaps();
                if (!mc.Contains(mapName))
                {
                    // The name is queued only after the map is in the collection, so a failed Add
                    // leaves the queue unchanged.
                    mc.Add(mms.CreateNewMap(mapName));
                    m_lsMappeDaAttivare.Add(mapName);
                }

            }
            catch (Exception e)
            {
                if (m_verbose == 1)
                    ed.WriteMessage("Eccezione AddMap: {0}\n", e.Message);
                return false;
            }
            return true;
        }

        public bool IsMapActive(string mapName)
        {
            // A map counts as active once it is no longer waiting in m_lsMappeDaAttivare; maps
            // never added through AddMap are always active.
            return !m_lsMappeDaAttivare.Contains(mapName);
        }

        /// <summary>
        /// True only when the layer's map is active, the map is found and one of its layers has a
        /// definition id that m_featureData resolves to a record equal to layer under ==; a record
        /// that is stored but not loaded in the map gives false.
        /// </summary>
        public bool IsLayerActive(LorraLinLayer layer)
        {
            if (!IsMapActive(layer.sMap))
                return false;

            AcMapMapManagementService mms = AcMapMapManagementService.GetInstance(HostApplicationServices.WorkingDatabase);
            MgMapBase map = mms.GetMaps().GetItem(layer.sMap);

            if (map == null) return false;

            MgLayerCollection lc = map.GetLayers();
            for (int k = 0; k < lc.Count; k++)
            {
                string LayerID = lc[k].GetLayerDefinition().ToString();
                LorraLinLayer ml = m_featureData.GetLayerByResourceID(LayerID);
                if (ml == layer)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// All coordinate system names are read with one NextName call sized to the dictionary.
        /// out_codes is replaced only when at least one name is found, so an empty dictionary
        /// returns 0 and leaves the caller's array as it was; any exception returns -1.
        /// </summary>
        public int GetReferenceSystems(ref string[] out_codes)
        {
            try
            {
                List<string> lsZone = new List<string>();
                MgCoordinateSystemFactory csFactory = new MgCoordinateSystemFactory();
                MgCoordinateSystemCatalog csCatalog = csFactory.GetCatalog();
                MgCoordinateSystemDictionary csDict = csCatalog.GetCoordinateSystemDictionary();
                MgCoordinateSystemEnum csEnum = csDict.GetEnum();
                int total = csDict.GetSize();

                MgStringCollection coll = csEnum.NextName(total);
                for (int i = 0; i < total; i++)
                {
                    lsZone.Add(coll.GetItem(i));
                }

                int count = lsZone.Count;
                if (count > 0)
                {
                    out_codes = new string[count];
                    for (int i = 0; i < count; i++)
                    {
                        out_codes[i] = lsZone[i];
                    }
                }
                return count;
            }
            catch
            {
                return -1;
            }
        }

        public int CheckFeatureExistence(string FDO_Class, string FDO_KEY)
        {
            // Only the first layer of the class is queried, through its own feature source rather
            // than the layer view. The reader is closed in finally on every exit, including the
            // early returns inside the try; the outer exception message is written even when
            // verbosity is 0, unlike the parse error below.
            MgFeatureReader featureReader = null;
            // Return codes: 0 the record exists with a readable geometry, 1 the record exists
            // without one, 2 the class has no layer, -1 not found or error.
            int retVal = -1;
            try
            {
                AcMapMap map = AcMapMap.GetCurrentMap();
                List<LorraLinLayer> lsLayers = m_featureData.GetLayersByClass(map.Name, FDO_Class);
                if (lsLayers.Count == 0)
                    return 2;

                LorraLinLayer selLayer = lsLayers[0];
                AcMapLayer thisLayer = Utility.GetLayerById(selLayer);
                MgFeatureQueryOptions filter = new MgFeatureQueryOptions();
                string query = selLayer.Source.sIdField + " = '" + EscapeFilterValue(FDO_KEY) + "'";
                filter.SetFilter(query);
                featureReader = FeatureService.SelectFeatures(new MgResourceIdentifier(thisLayer.FeatureSourceId), thisLayer.GetFeatureClassName(), filter);
                if (featureReader.ReadNext())
                {
                    //il record esiste, va controllata la geometria
                    retVal = 1;
                    string geomName = thisLayer.GetFeatureGeometryName();
                    if (featureReader.IsNull(geomName))
                        return retVal;

                    MgAgfReaderWriter agfRdrWriter = new MgAgfReaderWriter();
                    MgByteReader geometry = featureReader.GetGeometry(geomName);
                    try
                    {
                        // A parse that yields null counts the same as one that throws: the record
                        // exists without a usable geometry, so 1 is returned.
                        if (agfRdrWriter.Read(geometry) == null)
                            return retVal;
                    }
                    catch (Exception e)
                    {
                        if (m_verbose == 1)
                            ed.WriteMessage("Eccezione agfRdrWriter: {0}\n", e.Message);
                        return retVal;
                    }
                    retVal = 0;
                }
            }
            catch (Exception e)
            {
                ed.WriteMessage("Eccezione CheckFeatureExistence {0} - {1}:\n{2}\n", FDO_Class, FDO_KEY, e.Message);
            }
            finally
            {
                if (featureReader != null)
                    featureReader.Close();
            }
            return retVal;
        }

        //restituisce nelle prime posizioni di FDO_Keys le chiavi senza geometria valida
        public int CheckFeatures(string FDO_Class, int num, ref string[] FDO_Keys)
        {
            // Reports keys whose record exists but has a null or unparsable geometry; keys with no
            // record at all are not reported. Only the first layer of the class and its own
            // feature source are used, and -1 means the class has no layer. Example: num 3 with
            // keys A, B, C, where only B has a null geometry and C has no record, leaves FDO_Keys
            // as B, "", "" and returns 1.
            int count = 0;
            // A num below 1 returns -2 without a query, and with no valid keys nothing is
            // queried (the filter would be "in ()").
            if (num < 1)
                return -2;
            try
            {
                AcMapMap map = AcMapMap.GetCurrentMap();
                List<LorraLinLayer> lsLayers = m_featureData.GetLayersByClass(map.Name, FDO_Class);
                if (lsLayers.Count == 0)
                    return -1;

                LorraLinLayer selLayer = lsLayers[0];
                AcMapLayer thisLayer = Utility.GetLayerById(selLayer);
                string query = selLayer.Source.sIdField + " in (";
                bool first = true;
                // Only the first num entries of FDO_Keys are read, even if the array is longer.
                for (int i = 0; i < num; i++)
                {
                    // Empty keys are left out of the IN list, so they never reach the query.
                    if (FDO_Keys[i].Length > 0)
                    {
                        if (first)
                            first = false;
                        else
                            query += ", ";
                        query = query + "'" + EscapeFilterValue(FDO_Keys[i]) + "'";
                    }
                }
                query += ")";
                // When every key is empty the method returns 0 and leaves FDO_Keys untouched,
                // skipping the blanking below.
                if (first)
                    return count;

                MgFeatureQueryOptions filter = new MgFeatureQueryOptions();
                filter.SetFilter(query);
                MgFeatureReader featureReader = FeatureService.SelectFeatures(new MgResourceIdentifier(thisLayer.FeatureSourceId), thisLayer.GetFeatureClassName(), filter);
                while (featureReader.ReadNext())
                {
                    string geomName = thisLayer.GetFeatureGeometryName();
                    bool valid = true;
                    if (featureReader.IsNull(geomName))
                        valid = false;
                    if (valid)
                    {
                        MgAgfReaderWriter agfRdrWriter = new MgAgfReaderWriter();
                        MgByteReader geometry = featureReader.GetGeometry(geomName);
                        try
                        {
                            if (agfRdrWriter.Read(geometry) == null)
                                valid = false;
                        }
                        catch (Exception e)
                        {
                            if (m_verbose == 1)
                                ed.WriteMessage("Eccezione agfRdrWriter {0}\n", e.Message);
                            valid = false;
                        }
                    }
                    if (!valid)
                    {
                        // Invalid keys overwrite FDO_Keys from the front, so the array must hold
                        // at least num slots; the slots after count are then blanked.
                        FDO_Keys[count] = featureReader.GetString(selLayer.Source.sIdField);
                        count++;
                    }
                }
                featureReader.Close();
                for (int i = count; i < num; i++)
                    FDO_Keys[i] = "";
            }
            catch (Exception e)
            {
                // An error shows a message box and returns the count reached so far, with FDO_Keys
                // possibly partly overwritten and not blanked.
                MessageBox.Show(e.ToString());
            }
            return count;
        }

        /// <summary>
        /// Handler for the current map changing. For a map queued by AddMap it walks each layer
        /// whose connection Utility.IsConnClosed does not report closed, and shows hidden layers
        /// unless their record keeps them hidden; a layer whose handling throws has its FDO
        /// connection closed. Maps not in the queue return at once.
        /// </summary>
        private void MapChanged(object sender, AcMapMappingEventArgs args)
        {
            // Runs only once per map created by AddMap: the name is removed before the layers are
            // touched, so later switches to the same map skip this block.
            if (!m_lsMappeDaAttivare.Contains(args.Map.Name))
                return;
            m_lsMappeDaAttivare.Remove(args.Map.Name);

            MgLayerCollection lc = args.Map.GetLayers();
            foreach (AcMapLayer layer in lc)
            {
                if (!Utility.IsConnClosed(FeatureService, layer.FeatureSourceId))
                {
                    try
                    {
                        LorraLinLayer ml = m_featureData.GetLayerByResourceID(layer.GetLayerDefinition().ToString());
                        if (layer.Visible == false)
                        {
                            // A layer with no record, or with iVisible above 1, is shown; iVisible
                            // uses the same scale GetLayerVisible returns, where 2 means visible.
                            if (ml == null || ml.iVisible > 1)
                            {
                                layer.SetVisible(true);
                                layer.ForceRefresh();
                            }
                        }
                    }
                    catch
                    {
                        if (m_verbose != 0)
                            ed.WriteMessage("Chiusa connessione {0} aperta ma non funzionante.\n", layer.GetLayerDefinition().ToString());
                        // Closing the connection is the only step taken on error; the layer stays
                        // in the map with its visibility unchanged.
                        FeatureService.GetFdoConnection(new MgResourceIdentifier(layer.FeatureSourceId)).Close();
                    }
                }
            }
            // Zoom after visibility changes so the extent covers the layers just shown.
            args.Map.ZoomToExtent(args.Map.GetMapExtent());
        }

        /// <summary>
        /// Runs for every map added to the drawing, including those AddMap creates.
        /// </summary>
        private void MapAdded(object sender, AcMapMappingEventArgs args)
        {
            // Maps added to the document load layers asynchronously.
            args.Map.SetSynchronousLoading(false);
        }

        /// <summary>
        /// Prompts for a selection and, on OK, returns the object count. handleValues gets every
        /// selected entity handle, FDO_Classes the class code of each feature layer in the
        /// selection, and FDO_Keys one row of keys per such layer. A prompt that does not return OK
        /// gives 0 with the ref arrays unchanged, and any exception gives -1.
        /// </summary>
        public int SelectObjects(ref long[] handleValues, ref string[] FDO_Classes, ref string[,] FDO_Keys, string promptMessage, bool askSingle)
        {
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                DocumentLock docLock = doc.LockDocument();
                using (docLock)
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    PromptSelectionOptions opts = new PromptSelectionOptions();
                    opts.SingleOnly = askSingle;
                    opts.MessageForAdding = promptMessage;
                    PromptSelectionResult res = ed.GetSelection(opts);
                    if (res.Status == PromptStatus.OK)
                    {
                        //Converte l'ojec selection in un oggetto selection di lorralin
                        SelectionSet selSet = res.Value;
                        // AcMapFeatureEntityService.GetSelection maps the AutoCAD selection to a
                        // feature selection, which is then read layer by layer.
                        MgSelectionBase selection = AcMapFeatureEntityService.GetSelection(selSet);

                        //Ottiene la lista degli handle della selection
                        List<long> hvs = new List<long>();
                        foreach (ObjectId id in selSet.GetObjectIds())
                        {
                            hvs.Add(id.Handle.Value);
                        }
                        handleValues = hvs.ToArray();

                        // When GetLayers returns null, FDO_Classes and FDO_Keys keep the caller's
                        // values and fxLayers stays 0, so the result is just the handle count.
                        MgReadOnlyLayerCollection layers = selection.GetLayers();

                        int totalCountS = 0;
                        int fxLayers = 0;
                        if (layers != null)
                        {
                            MgFeatureReader featureReader = null;
                            List<string> lsRetVal = new List<string>();
                            Dictionary<int, List<string>> dicRecIds = new Dictionary<int, List<string>>();

                            int maxKeys = 0;
                            foreach (MgLayerBase layer in layers)
                            {
                                MgResourceIdentifier featureSourceId = new MgResourceIdentifier(layer.GetFeatureSourceId());
                                MgResourceIdentifier LayerID = layer.GetLayerDefinition();
                                // A selected layer with no record in m_featureData makes ml null;
                                // the next line then throws and the whole call returns -1.
                                LorraLinLayer ml = m_featureData.GetLayerByResourceID(LayerID.ToString());
                                string FDO_Class = ml.Source.sCode;
                                lsRetVal.Add(FDO_Class);
                                featureReader = selection.GetSelectedFeatures(layer, layer.GetFeatureClassName(), false);
                                // Each layer keeps its own row of keys, at its place in the class
                                // list, so a second layer of the same class adds a row.
                                int row = lsRetVal.Count - 1;
                                dicRecIds[row] = new List<string>();
                                while (featureReader.ReadNext())
                                {
                                  // Keys are read with GetString, so the id field must be a string
                                  // property for this to succeed.
                                  dicRecIds[row].Add(featureReader.GetString(ml.Source.sIdField));
                                  totalCountS++;
                                }
                                if (dicRecIds[row].Count > maxKeys)
                                    maxKeys = dicRecIds[row].Count;

                            } // fine foreach sui layer

                            // fxLayers counts layers, not distinct classes: two selected layers of
                            // one class list that class twice.
                            fxLayers = lsRetVal.Count;
                            FDO_Classes = lsRetVal.ToArray();
                            // Rows are layers in FDO_Classes order; columns are sized to the layer
                            // with the most keys, and shorter rows keep null in their unused
                            // cells.
                            FDO_Keys = new string[fxLayers, maxKeys];
                            for (int k = 0; k < fxLayers; k++)
                            {
                              List<String> lsKeys;
                              if (dicRecIds.TryGetValue(k, out lsKeys))
                              {
                                for (int i = 0; i < lsKeys.Count; i++)
                                  FDO_Keys[k, i] = lsKeys[i];
                              }
                            }

                            if (featureReader != null)
                                featureReader.Dispose();

                        }
                        // Handles outside feature layers are counted as objects too. Each feature
                        // layer is assumed to contribute one handle, so handles minus layers, plus
                        // the feature rows, gives the total. Example: 5 handles, 2 layers with 3
                        // and 4 keys give 7 + 3 = 10.
                        totalCountS += handleValues.Length - fxLayers;

                        return totalCountS;
                    }
                }

            }
            catch (System.Exception e)
            {
                if (m_verbose == 1)
                    ed.WriteMessage("SelectObjects {0}\n", e.Message);
                return -1;
            }
            // Reached when the prompt status is not OK, for example when the user cancels.
            return 0;
        }

        /// <summary>
        /// Locks the feature with the given key in the first layer of the class, reads it back
        /// through the layer, places it in an AutoCAD selection set and returns the handle of its
        /// first entity in selObj. Returns 0 on success, and -1 with selObj 0 when the layer is
        /// missing or any step throws; an empty layer list for the class throws at lsLayers[0] and
        /// takes the same path.
        /// </summary>
        public int FeatureCheckout(string FDO_Class, string FDO_KEY, out long selObj)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            DocumentLock docLock = doc.LockDocument();
            int retVal = 0;
            selObj = 0;

            using (docLock)
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    //Ottiene la mappa attiva
                    AcMapMap map = AcMapMap.GetCurrentMap();

                    //Prendo i layer con quella classe
                    List<LorraLinLayer> lsLayers = m_featureData.GetLayersByClass(map.Name, FDO_Class);

                    //Prepara la query su chiave primaria
                    LorraLinLayer selLayer = lsLayers[0];
                    string query = string.Format("{0} = '{1}'", selLayer.Source.sIdField, EscapeFilterValue(FDO_KEY));

                    //Fa getto alla triste routine di esposizione delle systemprops del layer
                    MgFeatureCommandCollection cmdCol = new MgFeatureCommandCollection();
                    AcMapLayer thisLayer = Utility.GetLayerById(selLayer);
                    if (thisLayer == null)
                    {
                        selObj = 0;
                        return -1;
                    }
                    string featClass = thisLayer.GetFeatureClassName();

                    //Setta il lock
                    MgLockFeatures lockFeatures = new MgLockFeatures(featClass, query);
                    cmdCol.Add(lockFeatures);
                    // No SaveFeatureChanges call follows here; saving the edited feature is left
                    // to FeatureCommit.
                    thisLayer.UpdateFeatures(cmdCol);

                    //Ottiene la selection
                    MgFeatureQueryOptions filter = new MgFeatureQueryOptions();
                    filter.SetFilter(query);

                    MgFeatureReader rd = thisLayer.SelectFeatures(filter);

                    //Crea il selection set
                    MgSelectionBase selection = new MgSelectionBase(map);
                    // The lock command runs first so the selected feature is held in the edit set
                    // before it is turned into a drawing entity.
                    selection.AddFeatures(thisLayer, rd, 0);

                    //Converte il risultato in un object selection
                    SelectionSet selSet = AcMapFeatureEntityService.AddFeaturesToSelectionSet(null, selection);
                    ObjectId[] objs = selSet.GetObjectIds();
                    // Only the first entity handle is returned; if nothing was selected the
                    // indexing throws and the catch returns -1.
                    selObj = (objs[0]).Handle.Value;
                }
                catch (System.Exception e)
                {
                    if (m_verbose == 1)
                        ed.WriteMessage("CheckoutFeature {0}\n", e.Message);
                    selObj = 0;
                    return -1;
                }

            }

            // retVal is never changed, so success always returns 0.
            return retVal;
        }

        /// <summary>
        /// Sends only an unlock command for the key through the first layer of the class; nothing
        /// here discards or saves pending edits. Returns 0, or -1 on any exception including an
        /// empty layer list, and the error echo reuses the CheckoutFeature label.
        /// </summary>
        public int FeatureUndoCheckout(string FDO_Class, string FDO_KEY)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            DocumentLock docLock = doc.LockDocument();

            using (docLock)
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    //Ottiene la mappa attiva
                    AcMapMap map = AcMapMap.GetCurrentMap();

                    //Prendo i layer con quella classe
                    List<LorraLinLayer> lsLayers = m_featureData.GetLayersByClass(map.Name, FDO_Class);

                    //Prepara la query su chiave primaria
                    LorraLinLayer selLayer = lsLayers[0];
                    string query = string.Format("{0} = '{1}'", selLayer.Source.sIdField, EscapeFilterValue(FDO_KEY));

                    //Fa getto alla triste routine di esposizione delle systemprops del layer
                    MgFeatureCommandCollection cmdCol = new MgFeatureCommandCollection();
                    AcMapLayer thisLayer = Utility.GetLayerById(selLayer);
                    string featClass = thisLayer.GetFeatureClassName();

                    //Toglie il lock
                    MgUnlockFeatures unLockFeatures = new MgUnlockFeatures(featClass, query);
                    cmdCol.Add(unLockFeatures);
                    thisLayer.UpdateFeatures(cmdCol);

                }
                catch (System.Exception e)
                {
                    if (m_verbose == 1)
                        ed.WriteMessage("CheckoutFeature {0}\n", e.Message);
                    return -1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Saves pending layer edits through SaveFeatureChanges, filtered on the same key
        /// expression the lock used, in the first layer of the class. Returns 0, or -1 on any
        /// exception.
        /// </summary>
        public int FeatureCommit(string FDO_Class, string FDO_KEY)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            DocumentLock docLock = doc.LockDocument();

            using (docLock)
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    //Ottiene la mappa attiva
                    AcMapMap map = AcMapMap.GetCurrentMap();

                    //Prendo i layer con quella classe
                    List<LorraLinLayer> lsLayers = m_featureData.GetLayersByClass(map.Name, FDO_Class);

                    //Prepara la query su chiave primaria
                    LorraLinLayer selLayer = lsLayers[0];
                    string query = string.Format("{0} = '{1}'", selLayer.Source.sIdField, EscapeFilterValue(FDO_KEY));

                    //Fa getto alla triste routine di esposizione delle systemprops del layer
                    MgFeatureCommandCollection cmdCol = new MgFeatureCommandCollection();
                    AcMapLayer thisLayer = Utility.GetLayerById(selLayer);


                    // Commit changes using an instance of the MgFeatureQueryOptions class.
                    MgFeatureQueryOptions updateOptions = new MgFeatureQueryOptions();
                    updateOptions.SetFilter(query);

                    thisLayer.SaveFeatureChanges(updateOptions);

                }
                catch (System.Exception e)
                {
                    if (m_verbose == 1)
                        ed.WriteMessage("CheckoutFeature {0}\n", e.Message);
                    return -1;
                }
            }
            return 0;
        }

        //inserisce la geometria in un layer
        //layer serve per inserire gli attributi
        public static bool InsertGeometryIntoResource(MgGeometry geom, MgResourceIdentifier resId, LorraLinLayer layer, string sId, bool update)
        {
            // Returns true after the command runs, the layer is refreshed and the transaction
            // commits. Only MgException is caught and rolled back; other exceptions reach the
            // caller, where InsertFeature turns them into 3. Layer names and fields come from
            // layer, while the write goes to resId.
            MgTransaction transaction = null;
            try
            {
                transaction = FeatureService.BeginTransaction(resId);

                MgAgfReaderWriter agfRdrWriter = new MgAgfReaderWriter();
                MgPropertyCollection properties = new MgPropertyCollection();
                AcMapLayer AClayer = Utility.GetLayerById(layer);
                string geomName = AClayer.GetFeatureGeometryName();
                string filter = string.Format("{0} = '{1}'", layer.Source.sIdField, EscapeFilterValue(sId));

                string featClass = AClayer.GetFeatureClassName();
                MgFeatureCommandCollection cmdCol = new MgFeatureCommandCollection();

                // The key is always written, and an update filters on the same key, so the row
                // keeps its identifier.
                properties.Add(new MgStringProperty(layer.Source.sIdField, sId)); //i dati degli attributi possono pure mancare, se non ci sono attributi
                properties.Add(new MgGeometryProperty(geomName, agfRdrWriter.Write(geom))); //i dati della geometria sono obbligatori
                // The same property collection serves both commands: an update changes the rows
                // that match the key filter, and an insert adds a new row.
                MgFeatureCommand cmd;
                if (update)
                    cmd = new MgUpdateFeatures(featClass, properties, filter);
                else
                    cmd = new MgInsertFeatures(featClass, properties);
                cmdCol.Add(cmd);

                // The transaction is committed only after the update and refresh succeed; on an
                // MgException it is rolled back.
                FeatureService.UpdateFeatures(resId, cmdCol, true);
                AClayer.ForceRefresh();
                transaction.Commit();
            }
            catch (MgException e)
            {
                if (transaction != null)
                    transaction.Rollback();
                Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
                ed.WriteMessage("InsertGeometryIntoResource: {0}\n", e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes a CADObject's geometry under FDO_KEY into the feature source of the class layer
        /// found with FDO_PrClass 0. Returns 0 on success, 2 when InsertGeometryIntoResource
        /// reports an MgException, and 3 for any other exception.
        /// </summary>
        public int InsertFeature(string FDO_Class, string FDO_KEY, CADObject feat, bool update)
        {
            //ricavo dalla classe l'insieme di layer che ne fanno parte
            LorraLinLayer selLayer = m_featureData.GetLayerFromCode(FDO_Class, AcMapMap.GetCurrentMap().Name, 0);

            try
            {
                //SHP gestisce linestring/polyline e polygon/multipolygon
                if (selLayer.Source.sProvider == "SHP" && feat.tipo == (int)eFeatureType.MULTIPOLYGON)
                    feat.tipo = (int)eFeatureType.POLYGON;

                // The SHP type change above is made on the caller's CADObject and remains after
                // the call; the write goes to the layer's own feature source, not to the database
                // source of m_dbName.
                if (!InsertGeometryIntoResource(feat.GetGeometry(), new MgResourceIdentifier(Utility.GetLayerById(selLayer).FeatureSourceId), selLayer, FDO_KEY, update))
                    return 2;
            }
            catch (System.Exception e)
            {
                ed.WriteMessage("InsertFeature: {0}\n", e.ToString());
                return 3;
            }

            return 0;
        }

        public int RemoveFeature(string FDO_Class, string FDO_KEY)
        {
            // Deletes the feature with the key from the first layer of the class and saves the
            // change. Returns 0, or 1 on an MgException; other exceptions, such as an empty layer
            // list failing at lsLayers[0], propagate to the caller.
            AcMapMap map = AcMapMap.GetCurrentMap();
            List<LorraLinLayer> lsLayers = m_featureData.GetLayersByClass(map.Name, FDO_Class);
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            MgAgfReaderWriter agfRdrWriter = new MgAgfReaderWriter();
            AcMapLayer selLayer = null;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            DocumentLock docLock = doc.LockDocument();

            using (docLock)
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    MgFeatureCommandCollection cmdCol = null;
                    MgDeleteFeatures cmdDel = null;
                    LorraLinLayer ml = lsLayers[0];
                    string query = string.Format("{0} = '{1}'", ml.Source.sIdField, EscapeFilterValue(FDO_KEY));

                    cmdCol = new MgFeatureCommandCollection();

                    selLayer = Utility.GetLayerById(ml);
                    string featClass = selLayer.GetFeatureClassName();
                    cmdDel = new MgDeleteFeatures(featClass, query);
                    cmdCol.Add(cmdDel);
                    // The delete is first queued in the layer edit set and then saved with a
                    // filter on the same key.
                    selLayer.UpdateFeatures(cmdCol);

                    MgFeatureQueryOptions updateOptions = new MgFeatureQueryOptions();
                    updateOptions.SetFilter(query);

                    selLayer.SaveFeatureChanges(updateOptions);

                }
                catch (MgException e)
                {
                    ed.WriteMessage("RemoveFeature (codice 1): {0}\n", e.Message);
                    return 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Appends each vertex in iterator order with the given id and parentId; only X and Y are
        /// kept.
        /// </summary>
        private void LoadLine(ref CADObject ret, MgCoordinateIterator coords, int id, int parentId)
        {
            while (coords.MoveNext())
            {
                ret.AddPoint(coords.GetCurrent().X, coords.GetCurrent().Y, id, parentId);
            }
        }

        /// <summary>
        /// The exterior ring gets id with parent -1; interior ring k gets id+1+k with parent id.
        /// The return is the last id used. Example: id 0 with 2 holes uses ids 0, 1, 2 and returns
        /// 2.
        /// </summary>
        private int LoadPolig(ref CADObject ret, MgPolygon geom, int id, int parentId)
        {
            LoadLine(ref ret, geom.GetExteriorRing().GetCoordinates(), id, -1);
            for (int k = 0; k < geom.GetInteriorRingCount(); k++)
            {
                LoadLine(ref ret, geom.GetInteriorRing(k).GetCoordinates(), id + 1 + k, id);
            }
            return id + geom.GetInteriorRingCount();
        }

        public double GetHeight(string FDO_Class, string FDO_KEY)
        {
            // -1 is the not-found and error value; a real envelope height is never negative, so
            // callers can test for it. The height is the Y extent of the envelope of the geometry
            // RetrieveGeometry returns.
            double height = -1d;
            MgGeometry Geom = RetrieveGeometry(FDO_Class, FDO_KEY);

            if (Geom != null)
            {
              try
              {
                height = Geom.Envelope().Height;
              }
              catch (System.Exception) { }
              Geom.Dispose();
            }

            return height;
        }

        public double GetWidth(string FDO_Class, string FDO_KEY)
        {
            // Same pattern as GetHeight, with the X extent of the envelope.
            double width = -1d;
            MgGeometry Geom = RetrieveGeometry(FDO_Class, FDO_KEY);

            if (Geom != null)
            {
              try
              {
                width = Geom.Envelope().Width;
              }
              catch (System.Exception) { }
              Geom.Dispose();
            }

            return width;
        }

        public double GetDepth(string FDO_Class, string FDO_KEY)
        {
            // Same pattern as GetHeight, with the Z extent of the envelope.
            double depth = -1d;
            MgGeometry Geom = RetrieveGeometry(FDO_Class, FDO_KEY);

            if (Geom != null)
            {
              try
              {
                depth = Geom.Envelope().Depth;
              }
              catch (System.Exception) { }
              Geom.Dispose();
            }

            return depth;
        }

        public double GetArea(string FDO_Class, string FDO_KEY)
        {
            // The area is computed by the MapGuide geometry itself; -1 means no geometry or a
            // failed computation.
            double area = -1d;
            MgGeometry Geom = RetrieveGeometry(FDO_Class, FDO_KEY);

            if (Geom != null)
            {
                try
                {
                    area = Geom.GetArea();
                }
                catch (Exception) { }
                Geom.Dispose();
            }
            return area;
        }

        public double GetLength(string FDO_Class, string FDO_KEY)
        {
            // -1 when the geometry is missing or GetLength throws; once a geometry is found it is
            // disposed on both paths.
            double length = -1d;
            MgGeometry Geom = RetrieveGeometry(FDO_Class, FDO_KEY);

            if (Geom != null)
            {
              try
              { 
                length = Geom.GetLength();
              }
              catch (System.Exception) { }
              Geom.Dispose();
            }

            return length;
         }

        public double GetPerimeter(string FDO_Class, string FDO_KEY)
        {
            double perimeter = -1d;
            MgGeometry Geom = RetrieveGeometry(FDO_Class, FDO_KEY);

            if (Geom != null)
            {
              try
              {
                // The perimeter is the boundary length the geometry reports, the same value
                // GetLength returns.
                perimeter = Geom.GetLength();
              }
              catch (System.Exception) { }
              Geom.Dispose();
            }

            return perimeter;
        }

        public bool GetEnvelope(ref double lX, ref double lY, ref double tX, ref double tY, string FDO_Class, string FDO_KEY)
        {
            // The four outputs keep the caller's values unless the geometry is found and all four
            // are read; only then does true mark them valid. Envelope() is evaluated once per
            // coordinate.
            bool found = false;
            MgGeometry Geom = RetrieveGeometry(FDO_Class, FDO_KEY);

            if (Geom != null)
            {
              try
              {
                lX = Geom.Envelope().LowerLeftCoordinate.X;
                lY = Geom.Envelope().LowerLeftCoordinate.Y;
                tX = Geom.Envelope().UpperRightCoordinate.X;
                tY = Geom.Envelope().UpperRightCoordinate.Y;
                found = true;
              }
              catch { }
              Geom.Dispose();
            }

            return found;
        }

        public string GetWKT(string FDO_Class, string FDO_KEY)
        {
            // The empty string is returned both when the feature is missing and when WKT writing
            // fails.
            string wkt = "";
            MgGeometry Geom = RetrieveGeometry(FDO_Class, FDO_KEY);

            if (Geom != null)
            {
              try
              {
                MgWktReaderWriter wktRdrWriter = new MgWktReaderWriter();
                wkt = wktRdrWriter.Write(Geom);
              }
              catch (System.Exception) { }
              Geom.Dispose();
            }

            return wkt;
        }

        //divide la polilinea nel punto più vicino a quello indicato
        public int SplitPolyline(string FDO_Class, string FDO_KEY, string FDO_newKEY, ref double ptX, ref double ptY)
        {
            // Splits the line at its point nearest to ptX, ptY: the original key keeps the first
            // part and FDO_newKEY gets the second. Returns -2 when no geometry is read from the
            // database source, -1 for a non-line geometry, -6 when either write fails, and 0 on
            // success, with ptX and ptY moved to the split point. Example: line (0,0) (10,0)
            // (10,10) with pick (12,5) splits at (10,5) into (0,0) (10,0) (10,5) and (10,5)
            // (10,10).
            int retVal = 0;
            MgGeometry Geom = RetrieveGeometryFromRepository(FDO_Class, FDO_KEY);
            if (Geom == null)
                return -2;
            if (Geom.GeometryType != (int)eFeatureType.POLYLINE)
                return -1;

            // This first pass copies every vertex into one 2D polyline, so the split point is
            // found on the whole line at once.
            Point2dCollection points = new Point2dCollection();
            MgCoordinateIterator coords = ((MgLineString)Geom).GetCoordinates();
            while (coords.MoveNext())
            {
                MgCoordinate coord = coords.GetCurrent();
                points.Add(new Point2d(coord.X, coord.Y));
            }
            PolylineCurve2d curve = new PolylineCurve2d(points);
            Point2d pickPoint = new Point2d(ptX, ptY);
            // The split point is the projection of the pick point onto the whole line, not
            // necessarily a vertex.
            Point2d splitPoint = curve.GetClosestPointTo(pickPoint).Point;

            // points is reused as the two-vertex window of the second pass.
            points.Clear();
            CADObject firstPart = new CADObject();
            firstPart.Init((int)eFeatureType.POLYLINE);
            CADObject secondPart = new CADObject();
            secondPart.Init((int)eFeatureType.POLYLINE);

            //prima parte: vertici fino al segmento che contiene il punto di divisione
            coords = ((MgLineString)Geom).GetCoordinates();
            MgCoordinate current = null;
            // Both tolerance values are 0.0001. Traced with the example: (0,0) goes to the first
            // part; window (0,0)-(10,0) gives closest (10,0), not the split point, so (10,0) is
            // added; window (10,0)-(10,10) gives (10,5) and the loop stops with current at
            // (10,10).
            Tolerance tol = new Tolerance(0.0001, 0.0001);
            while (coords.MoveNext())
            {
                current = coords.GetCurrent();
                // points works as a two-vertex sliding window over the current segment; the loop
                // stops at the first segment whose closest point matches the split point within
                // 0.0001.
                if (points.Count < 2)
                {
                    points.Add(new Point2d(current.X, current.Y));
                }
                else
                {
                    points[0] = points[1];
                    points[1] = new Point2d(current.X, current.Y);
                }
                if (points.Count == 2)
                {
                    curve = new PolylineCurve2d(points);
                    if (curve.GetClosestPointTo(pickPoint).Point.IsEqualTo(splitPoint, tol))
                        break;
                }
                // Vertices are added before the segment test, so the segment end vertex is left
                // out of the first part.
                firstPart.AddPoint(current.X, current.Y, 0, 0);
            }
            // The split point closes the first part, even when it coincides with the last vertex
            // added.
            firstPart.AddPoint(splitPoint.X, splitPoint.Y, 0, 0);

            //seconda parte: dal punto di divisione alla fine
            secondPart.AddPoint(splitPoint.X, splitPoint.Y, 0, 0);
            // current is the end vertex of the segment that holds the split, so the second part
            // starts split point then that vertex.
            secondPart.AddPoint(current.X, current.Y, 0, 0);
            // coords continues from where the first loop stopped, so only the vertices after
            // current are appended.
            while (coords.MoveNext())
            {
                current = coords.GetCurrent();
                secondPart.AddPoint(current.X, current.Y, 0, 0);
            }

            try
            {
                // The original key is updated with the first part, and the second part is written
                // with update as well, under the new key.
                if (InsertFeature(FDO_Class, FDO_KEY, firstPart, true) != 0)
                    retVal = -6;
                // Both writes run even if the first fails, so the first part may be saved while
                // the second is not; -6 covers either case.
                if (InsertFeature(FDO_Class, FDO_newKEY, secondPart, true) != 0)
                    retVal = -6;
            }
            catch (MgException e)
            {
                ed.WriteMessage("splitPolyline: {0}\n", e.Message);
            }

            // On any failure ptX and ptY keep the caller's values.
            if (retVal == 0)
            {
                ptX = splitPoint.X;
                ptY = splitPoint.Y;
            }
            return retVal;
        }

        //restituisce il punto della linea più vicino a quello indicato
        public int ClosestPointFromLine(string FDO_Class, string FDO_KEY, ref double ptX, ref double ptY, ref bool isEndPoint)
        {
            // Reads the line through RetrieveGeometry, from the map layers rather than the
            // database source SplitPolyline uses. Returns -1 with no geometry, -2 for a non-line
            // geometry, and 0 otherwise with ptX, ptY replaced by the nearest point on the line.
            // Example: line (0,0) (10,0) with pick (12,3) gives (10,0) and isEndPoint true; pick
            // (5,3) gives (5,0) and false.
            MgGeometry Geom = RetrieveGeometry(FDO_Class, FDO_KEY);
            if (Geom == null)
                return -1;
            if (Geom.GeometryType != (int)eFeatureType.POLYLINE)
                return -2;

            Point2dCollection points = new Point2dCollection();
            MgCoordinateIterator coords = ((MgLineString)Geom).GetCoordinates();
            while (coords.MoveNext())
            {
                MgCoordinate coord = coords.GetCurrent();
                points.Add(new Point2d(coord.X, coord.Y));
            }
            PolylineCurve2d curve = new PolylineCurve2d(points);
            Point2d pickPoint = new Point2d(ptX, ptY);
            Point2d closest = curve.GetClosestPointTo(pickPoint).Point;
            ptX = closest.X;
            ptY = closest.Y;

            // endCoord holds the start coordinate first and is then reused for the end.
            MgCoordinate endCoord = ((MgLineString)Geom).StartCoordinate;
            Point2d startPoint = new Point2d(endCoord.X, endCoord.Y);
            endCoord = ((MgLineString)Geom).EndCoordinate;
            Point2d endPoint = new Point2d(endCoord.X, endCoord.Y);
            // Exact comparison: the closest point counts as an endpoint only when it matches the
            // line start or end coordinate exactly.
            isEndPoint = closest == startPoint || closest == endPoint;
            return 0;
        }

        //ordina i punti secondo la loro distanza lungo la linea
        public int OrderPointsByLineFlow(string FDO_Class, string FDO_KEY, CADObject points)
        {
            // Reorders points.points by distance measured along the line from its first vertex.
            // Returns -1 when no geometry is found and 0 otherwise; a geometry that is not a line
            // string fails its cast and reaches the catch, which writes the error and still
            // returns 0 with the points unchanged. Example: on line (0,0) (10,0) (10,10), the
            // points (10,4) then (3,0) lie at 14 and 3, so the result is (3,0) then (10,4).
            try
            {
                MgGeometryFactory factory = new MgGeometryFactory();
                MgGeometry Geom = RetrieveGeometry(FDO_Class, FDO_KEY);
                if (Geom == null)
                    return -1;

                MgCoordinateCollection lineCoords = new MgCoordinateCollection();
                MgCoordinateIterator coords = ((MgLineString)Geom).GetCoordinates();
                while (coords.MoveNext())
                {
                    lineCoords.Add(coords.GetCurrent());
                }

                int count = points.GetLength();
                MgCoordinateCollection[] paths = new MgCoordinateCollection[count];
                double[] distances = new double[count];
                for (int i = 0; i < count; i++)
                {
                    paths[i] = new MgCoordinateCollection();
                    // Each point's path starts at the first vertex and grows one vertex per
                    // segment until the point is found on a segment; its distance is then the
                    // length of that path.
                    paths[i].Add(lineCoords[0]);
                    distances[i] = -1d;
                }

                // Segments are the outer loop, so each unlocated point's path gains one vertex per
                // segment until the point is found; a point on a shared vertex is found on the
                // first of its two segments, since that vertex is that segment's closest point.
                for (int k = 0; k < lineCoords.Count - 1; k++)
                {
                    for (int i = 0; i < count; i++)
                    {
                        // A distance of -1 marks a point not yet located; points never found on
                        // the line keep -1.
                        if (distances[i] == -1d)
                        {
                            Point2dCollection segment = new Point2dCollection();
                            segment.Add(new Point2d(lineCoords[k].X, lineCoords[k].Y));
                            segment.Add(new Point2d(lineCoords[k + 1].X, lineCoords[k + 1].Y));
                            PolylineCurve2d curve = new PolylineCurve2d(segment);
                            Point2d point = new Point2d(points.points[i].x, points.points[i].y);
                            Point2d closest = curve.GetClosestPointTo(point).Point;
                            if (closest.IsEqualTo(point, new Tolerance(0.0001, 0.0001)))
                            {
                                //il punto sta sul segmento: la distanza è la lunghezza del percorso fin qui
                                MgCoordinate coord = factory.CreateCoordinateXY(points.points[i].x, points.points[i].y);
                                paths[i].Add(coord);
                                // The length comes from a line string built from the path, which
                                // now ends at the point itself; for (10,4) above that is (0,0)
                                // (10,0) (10,4), 10 + 4 = 14.
                                distances[i] = factory.CreateLineString(paths[i]).GetLength();
                            }
                            else
                            {
                                paths[i].Add(lineCoords[k + 1]);
                            }
                        }
                    }
                }

                // Points never found on the line come after the others, in their own order.
                for (int i = 0; i < count; i++)
                    if (distances[i] == -1d)
                        distances[i] = double.MaxValue;
                // ordered starts empty with type 0 and receives only X and Y, so ids and parent
                // ids become 0 in the result.
                CADObject ordered = new CADObject();
                ordered.Init(0);
                for (int n = 0; n < count; n++)
                {
                    // Ties keep the lower index because the test is strict, so equal distances and
                    // unlocated points keep their input order.
                    double minDistance = -1d;
                    int minIndex = 0;
                    for (int i = 0; i < count; i++)
                    {
                        if (distances[i] != -1d)
                        {
                            if (distances[i] < minDistance || minDistance == -1d)
                            {
                                minDistance = distances[i];
                                minIndex = i;
                            }
                        }
                    }
                    // This is a selection sort by smallest distance; a point taken is marked -1.
                    distances[minIndex] = -1d;
                    ordered.AddPoint(points.points[minIndex].x, points.points[minIndex].y, 0, 0);
                }
                // The ordered list replaces points.points on the caller's object.
                points.points = ordered.points;
            }
            catch (System.Exception e)
            {
                ed.WriteMessage("Eccezione splitPolyline: {0}", e.Message);
            }
            return 0;
        }

        public int ExportToMapGuide(string serverUrl, string serverUser, string serverPass, string exportName, string bgColor, string refSystem)
        {
            // Steps run in this order: server connection, credential choice, export location,
            // database resource connection, extent choice, coordinate system lookup and map
            // creation. Returns -1 when the server connection fails, when the current map has no
            // layers or when CreateMap reports false, and 0 otherwise; m_cUser and m_cPassword are
            // read, so Init must have run.
            m_exporter = new Exporter();
            if (!m_exporter.SetupConnection(serverUrl, serverUser, serverPass))
                return -1;

            // The database credentials from Init take priority over the server credentials when
            // they are present.
            string user = m_cUser.Length > 0 ? m_cUser : serverUser;
            string pass = m_cPassword.Length > 0 ? m_cPassword : serverPass;
            m_exporter.SetExportLocation(exportName);
            m_exporter.CreateResourceConnection(m_cService, m_cTable, user, pass);

            double lX, tX, lY, tY;
            AcMapMap map = AcMapMap.GetCurrentMap();
            // This check follows the resource connection, so an empty map returns -1 after the
            // exporter has already been set up.
            if (map.GetLayers().Count == 0)
                return -1;

            // Same zero test as the default bounding box: if any bound is zero the current map
            // extent is exported instead of the stored box.
            if (minX * maxX * minY * maxY == 0d)
            {
                MgEnvelope extent = map.GetMapExtent();
                lX = extent.GetLowerLeftCoordinate().GetX();
                tX = extent.GetUpperRightCoordinate().GetX();
                lY = extent.GetLowerLeftCoordinate().GetY();
                tY = extent.GetUpperRightCoordinate().GetY();
            }
            else
            {
                lX = minX;
                tX = maxX;
                lY = minY;
                tY = maxY;
            }
            string coordSys = m_exporter.GetCoordSys(refSystem);
            // The layer list passed to the exporter comes from GetCurrentLayers for the current
            // map, so only map layers with a record in m_featureData are exported.
            return m_exporter.CreateMap(map.Name, coordSys, lX, tX, lY, tY, bgColor, GetCurrentLayers(map.Name), ResourceService) ? 0 : -1;
        }

        public string GetBasicLayout(string msg)
        {
            // Empty until ExportToMapGuide has created an exporter; the message is written only
            // when both it and the layout text are non-empty.
            string layout = "";
            if (m_exporter != null)
            {
                layout = m_exporter.CreateBasicLayout();
                if (layout.Length > 0 && msg.Length > 0)
                    ed.WriteMessage(" {0}\n{1}\n", msg, layout);
            }
            return layout;
        }

        public string GetFlexibleLayout(string expTemplate, string msg)
        {
            // Same as GetBasicLayout, with the template passed on to the exporter.
            string layout = "";
            if (m_exporter != null)
            {
                layout = m_exporter.CreateFlexibleLayout(expTemplate);
                if (layout.Length > 0 && msg.Length > 0)
                    ed.WriteMessage(" {0}\n{1}\n", msg, layout);
            }
            return layout;
        }

        //legge il nome effettivo del database
        private bool GetDBName(out string result)
        {
            // Opens a direct SQL Server connection with the stored connection values and asks for
            // the current database name; true only when a non-empty name came back.
            result = "";
            string connString;
            // An empty user switches to Windows integrated security.
            if (m_cUser.Length > 0)
                connString = string.Format("Data Source={0};Initial Catalog={1};User Id={2};Password={3};", m_cService, m_cTable, m_cUser, m_cPassword);
            else
                connString = string.Format("Data Source={0};Initial Catalog={1};Integrated Security=SSPI", m_cService, m_cTable);
            // DB_NAME() with no argument returns the name of the database the connection is using,
            // which is the catalog the server opened for Initial Catalog.
            string query = "SELECT DB_NAME()";

            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connString))
            {
                try
                {
                    conn.Open();
                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(query, conn);
                    // A null scalar would throw at ToString and end in the catch like any
                    // connection error, leaving result empty.
                    result = cmd.ExecuteScalar().ToString();
                }
                catch
                {
                    ed.WriteMessage("Errore durante il controllo del database.\n");
                }
                finally
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                        conn.Close();
                }
            }
            // Any failure leaves result empty, so false means the query failed or returned an
            // empty name.
            return result.Length > 0;
        }

        //verifica o crea la risorsa di connessione al database
        private bool SetACADResourceConnection()
        {
            // Makes sure the database feature source resource exists and connects. An existing
            // resource whose connection opens returns true at once; one that still reports closed
            // returns false without being rewritten; only an FDO exception from the open falls
            // through. Otherwise the server name is checked, m_dbName corrected if needed and the
            // resource definition written again, returning true once written.
            string resourceXml;
            MgResourceIdentifier resId = null;
            if (m_dbName.Length > 0)
            {
                resId = Utility.GetSourceID(m_dbName);
                if (ResourceService.ResourceExists(resId))
                {
                    try
                    {
                        if (Utility.IsConnClosed(FeatureService, resId))
                            FeatureService.GetFdoConnection(resId).Open();
                        // An existing resource is reused if its connection can be opened; an FDO
                        // error falls through and rewrites the resource.
                        return !Utility.IsConnClosed(FeatureService, resId);
                    }
                    catch (OSGeo.FDO.Common.Exception)
                    {
                    }
                }
            }

            string dbName;
            // Reached when m_dbName is empty, the resource is missing or the open threw an FDO
            // exception; a failed name query stops here with false.
            if (!GetDBName(out dbName))
            {
                ed.WriteMessage("Connessione fallita al database {0} sul server {1}\n", m_cTable, m_cService);
                return false;
            }
            // The server may report the catalog name in a different form; the returned name
            // replaces the stored one and the source identifier.
            if (dbName != m_cTable)
            {
                if (m_verbose == 1 || m_verbose == -1)
                    ed.WriteMessage("(corretto il nome del database da {0} a {1})\n", m_cTable, dbName);
                m_dbName = m_cTable = dbName;
                resId = Utility.GetSourceID(m_dbName);
            }

            if (m_verbose == 1 || m_verbose == -1)
                ed.WriteMessage("#Controllo risorsa\n");
            try
            {
                if (m_verbose == 1 || m_verbose == -1)
                    ed.WriteMessage("Creazione risorsa {0}\n", m_dbName);
                // The definition carries service, user, password and catalog, so it is built from
                // the fields as they stand after the name correction above.
                resourceXml = Utility.GetSQLSpatialResourceDefinition(m_cService, m_cUser, m_cPassword, m_cTable);
                byte[] byteArray = Utility.StringToBytes(resourceXml);
                MgByteSource byteSource = new MgByteSource(byteArray, byteArray.Length);
                ResourceService.SetResource(resId, byteSource.GetReader(), null);
                byteSource.Dispose();
            }
            catch (System.Exception e)
            {
                ed.WriteMessage("Errore nel setup della connessione: {0}\n", e.Message);
                return false;
            }
            return true;
        }

        public void CloseConnection()
        {
            MgByteReader resources = ResourceService.EnumerateResources(new MgResourceIdentifier("Library://"), 1, "FeatureSource");
            System.Xml.XmlDocument resourcesXml = new System.Xml.XmlDocument();
            resourcesXml.LoadXml(resources.ToString());
            MgResourceIdentifier resId = null;
            System.Xml.XmlNodeList nodes = resourcesXml.SelectNodes("//ResourceId");
            for (int k = 0; k < nodes.Count; k++)
            {
                resId = new MgResourceIdentifier(nodes[k].InnerXml);
                FeatureService.GetFdoConnection(resId).Close();
            }
        }

        //restituisce il gruppo, creandolo se non esiste
        private static MgLayerGroup GetGroup(MgMapBase map, string groupName)
        {
            // Returns the group of that name, creating it when the lookup throws
            // MgObjectNotFoundException; other exceptions from the lookup reach the caller.
            MgLayerGroup group = null;
            if (!string.IsNullOrEmpty(groupName))
            {
                try
                {
                    group = map.GetLayerGroups().GetItem(groupName);
                }
                catch (MgObjectNotFoundException)
                {
                    // GetItem throws when the group is missing, so the group is created and added
                    // on that path. An empty name returns null.
                    group = new AcMapLayerGroup(groupName);
                    map.GetLayerGroups().Add(group);
                }
            }
            return group;
        }

        public void AddRasterToMap(MgResourceIdentifier featureSourceId, LorraLinLayer layer, string className)
        {
            // The schema is the first one the feature source reports; the class name is the raster
            // name Connect passes in.
            string schemaName = FeatureService.GetSchemas(featureSourceId).GetItem(0);
            MgMapBase map = Utility.GetMap(layer);
            string layerXml = null;
            MgResourceIdentifier layerId = Utility.ObtainLayerIdentifier(layer);

            if (layer.sStyle == "")
            {
                // Without a stored style a raster definition is generated for schema:class. With
                // one, only the first ResourceId and FeatureName elements are replaced, so the
                // style must contain both or the index access fails before any resource is
                // written.
                layerXml = GraphicUtilities.CreateRasterLayerDefinitionXml(featureSourceId, schemaName + ":" + className);
            }
            else
            {
                System.Xml.XmlDocument styleXml = new System.Xml.XmlDocument();
                styleXml.XmlResolver = null;
                styleXml.LoadXml(layer.sStyle);
                styleXml.GetElementsByTagName("ResourceId")[0].InnerText = featureSourceId.ToString();
                styleXml.GetElementsByTagName("FeatureName")[0].InnerText = schemaName + ":" + className;
                layerXml = styleXml.OuterXml.ToString();
            }

            byte[] byteArray = Utility.StringToBytes(layerXml);
            MgByteReader brdr = new MgByteSource(byteArray, byteArray.Length).GetReader();
            // The definition is written before the try, so errors up to here reach the caller,
            // while errors inside the try below delete the definition again.
            ResourceService.SetResource(layerId, brdr, null);
            brdr.Dispose();

            try
            {
                AcMapLayer mapLayer = AcMapLayer.Create(layerId, ResourceService);
                MgLayerGroup group = GetGroup(map, layer.Source.sGroup);
                mapLayer.SetName(layer.sLabel);
                // group may be null when the source has no group name, and is passed to SetGroup
                // as it is; AddToMap skips the call for null.
                mapLayer.SetGroup(group);
                MgLayerCollection layerCol = map.GetLayers();
                // Unlike AddToMap, no box filter is applied and the layer is hidden whatever its
                // record or map state says.
                mapLayer.Visible = false;
                layerCol.Add(mapLayer);
                // The raster layer is added hidden, and selectable as bSelectable says.
                mapLayer.SetSelectable(layer.bSelectable);
            }
            catch (System.Exception e)
            {
                ResourceService.DeleteResource(layerId);
                ed.WriteMessage("Eccezione AddRasterToMap: {0}\n", e.Message);
            }
        }

        public void AddToMap(MgResourceIdentifier featureSourceId, LorraLinLayer layer, string schemaName, string className)
        {
            // Missing schema and class names default to the first ones the feature source reports.
            // A definition is generated or taken from the stored style and written to the layer
            // identifier; then a map layer is created from it, named, grouped, filtered to the
            // default box when one is set, given its visibility and added. Exceptions before the
            // try, such as from a style without ResourceId or FeatureName, reach the caller, which
            // for Connect becomes -1.
            AcMapMap map = Utility.GetMap(layer);
            LorraLinSource source = m_featureData.GetSource(layer.Source.sCode);
            if (schemaName == null)
                schemaName = FeatureService.GetSchemas(featureSourceId).GetItem(0);
            if (className == null)
                className = FeatureService.GetClasses(featureSourceId, schemaName).GetItem(0);

            string layerXml = null;
            MgResourceIdentifier layerId = Utility.ObtainLayerIdentifier(layer);

            // With no stored style the definition is generated from the class; a missing geometry
            // field is filled from the class default geometry.
            if (layer.sStyle == "")
            {
                if (source.sGeomField == "")
                {
                    MgClassDefinition classDef = FeatureService.GetClassDefinition(featureSourceId, schemaName, className);
                    // The default geometry name is written onto the source record that
                    // m_featureData returned, so later code reading that record sees it.
                    source.sGeomField = classDef.DefaultGeometryPropertyName;
                }
                if (m_verbose == 1 || m_verbose == -1)
                    ed.WriteMessage("#Tipo geometria: {0}\n", source.sGeomType);
                layerXml = GraphicUtilities.CreateLayerDefinitionXml(FeatureService, layerId.ToString(), featureSourceId, schemaName, className,
                       Utility.GetGeomType(source.sGeomType), source.sGeomField);
                if (m_verbose == 1 || m_verbose == -1)
                    ed.WriteMessage("#Creata definizione layer\n");
            }
            else
            {
                System.Xml.XmlDocument styleXml = new System.Xml.XmlDocument();
                styleXml.XmlResolver = null;
                styleXml.LoadXml(layer.sStyle);
                // As in AddRasterToMap, the stored style must contain ResourceId and FeatureName,
                // and only the first of each is replaced.
                styleXml.GetElementsByTagName("ResourceId")[0].InnerText = featureSourceId.ToString();
                styleXml.GetElementsByTagName("FeatureName")[0].InnerText = schemaName + ":" + className;
                layerXml = styleXml.OuterXml.ToString();
            }

            byte[] byteArray = Utility.StringToBytes(layerXml);
            MgByteReader brdr = new MgByteSource(byteArray, byteArray.Length).GetReader();
            ResourceService.SetResource(layerId, brdr, null);
            brdr.Dispose();

            if (m_verbose == 1 || m_verbose == -1)
                ed.WriteMessage("#Aggiunta layer\n");

            try
            {
                AcMapLayer mapLayer = AcMapLayer.Create(layerId, ResourceService);
                mapLayer.SetName(layer.sLabel);
                MgLayerGroup group = GetGroup(map, source.sGroup);
                if (group != null)
                    mapLayer.SetGroup(group);
                MgLayerCollection layerCol = map.GetLayers();

                //Aggiunta filtro sul riquadro di default
                if (m_defaultBoundingBox.Length > 0)
                {
                    // Filters are read back from the definition just written. Example: the filter
                    // TYPE = 1 with field Geom becomes TYPE = 1 AND Geom INSIDE GeomFromText(...),
                    // and Geom INSIDE GeomFromText(...) is appended as a second filter.
                    List<string> filters = getFilter(mapLayer);
                    // Every existing filter is also limited to the default box, and one more
                    // filter with only the box is appended.
                    for (int k = 0; k < filters.Count; k++)
                        filters[k] += " AND " + source.sGeomField + m_defaultBoundingBox;
                    filters.Add(source.sGeomField + m_defaultBoundingBox);
                    // setProperty writes the list into the layer definition and refreshes the
                    // layer; errors inside its own try are shown in a message box and do not reach
                    // the catch below.
                    setProperty(layer, "Filter", filters);
                }

                // Layers of maps still waiting for activation stay hidden; MapChanged shows them
                // later.
                if (m_lsMappeDaAttivare.Contains(map.Name))
                    mapLayer.Visible = false;
                else
                    mapLayer.Visible = layer.iVisible > 1;
                // The layer is added to the map only after name, group, filter and visibility are
                // set.
                layerCol.Add(mapLayer);
                mapLayer.SetSelectable(layer.bSelectable);
            }
            catch (System.Exception e)
            {
                // On failure the layer definition just written is deleted so no orphan resource is
                // left.
                ResourceService.DeleteResource(layerId);
                ed.WriteMessage("Eccezione AddToMap: {0}\n", e.Message);
            }
        }

        public int RemoveLayer(LorraLinLayer layer, bool save)
        {
            // Returns 0 when the layer is removed or its definition does not exist, 1 when the
            // collection reports the layer was not removed, and -1 when the map's layers cannot be
            // read or a later step throws. With save true the layer's pending edits are saved
            // first.
            int retVal = 0;
            AcMapMap map = Utility.GetMap(layer);
            MgLayerCollection layerCol = null;
            try
            {
                if (m_verbose == 1 || m_verbose == -2)
                    ed.WriteMessage("#Selezione del layer da rimuovere\n");
                layerCol = map.GetLayers();
            }
            catch
            {
                return -1;
            }

            AcMapLayer thisLayer = null;
            if (m_verbose == 1 || m_verbose == -2)
                ed.WriteMessage("#Controllo esistenza del layer\n");
            try
            {
                if (Utility.IsLayerDefined(ResourceService, layer))
                {
                    if (m_verbose == 1 || m_verbose == -2)
                        ed.WriteMessage("#Controllo editazione del layer {0} ({1})\n", layer.sLabel, save.ToString());
                    thisLayer = Utility.GetLayerById(layer);
                    if (save)
                        thisLayer.SaveFeatureChanges(null);
                    if (m_verbose == 1 || m_verbose == -2)
                        ed.WriteMessage("#Rimozione del layer\n");
                    // The definition resource is deleted even when Remove returns false.
                    if (layerCol.Remove(thisLayer))
                        retVal = 0;
                    else
                        retVal = 1;
                    ResourceService.DeleteResource(Utility.ObtainLayerIdentifier(layer));
                }
            }
            catch (System.Exception e)
            {
                // An exception here returns -1, as Disconnect does for its own.
                retVal = -1;
                ed.WriteMessage("Rimozione layer fallita ({0})\n", e.Message);
            }
            return retVal;
        }

        public void Init(FeatureData featureData, string connectionString, double lX, double lY, double tX, double tY)
        {
            // lX and lY become the lower bounds and tX and tY the upper ones; they are stored
            // before the two-argument Init, so they stay set even if it throws.
            minX = lX;
            maxX = tX;
            minY = lY;
            maxY = tY;
            Init(featureData, connectionString);
        }

        private static string Get(Dictionary<string, string> parameters, string key)
        {
            // Keys were stored uppercased, so lookups ignore case. Example: "User ID" looks up
            // "USER ID"; a missing key gives the empty string.
            string upperKey = key.ToUpper();
            if (parameters.ContainsKey(upperKey))
                return parameters[upperKey];
            return "";
        }

        private static void CheckParams(Dictionary<string, string> parameters, string[] required_params)
        {
            // All missing keys are collected before throwing, so one ArgumentException lists every
            // absent required key.
            List<string> missing = new List<string>();
            for (int k = 0; k < required_params.Length; k++)
            {
                if (!parameters.ContainsKey(required_params[k].ToUpper()))
                    missing.Add(required_params[k]);
            }
            if (missing.Count > 0)
            {
                string message = "Connessione non valida.\nParametri non rilevati nella stringa di connessione:";
                for (int k = 0; k < missing.Count; k++)
                    message += string.Format("\n\"{0}\"", missing[k]);
                throw new ArgumentException(message);
            }
        }

        public void Init(FeatureData featureData, string connectionString)
        {
            // Internal layers from an earlier session are purged before the new configuration is
            // read.
            PurgeResources();
            // Pairs are split on ";" and "=", so a value containing either character is cut. Keys
            // are stored uppercase and a repeated key throws from Add.
            string[] parts = connectionString.Split(';');
            // Example: "Data Source=srv;Initial Catalog=db;User ID=u;Password=p" gives the keys
            // DATA SOURCE, INITIAL CATALOG, USER ID and PASSWORD. Spaces are kept, so "Data Source
            // = srv" stores the key "DATA SOURCE " and fails the required-key check.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            foreach (string part in parts)
            {
                string[] keyValue = part.Split('=');
                // Parts without "=", such as the empty text after a trailing ";", are skipped.
                if (keyValue.Length > 1)
                    parameters.Add(keyValue[0].ToUpper(), keyValue[1]);
            }
            if (m_verbose == -1 || m_verbose == 1)
            {
                foreach (string key in parameters.Keys)
                    ed.WriteMessage("{0}-{1}\n", key, key == "PASSWORD" ? "***" : parameters[key]);
            }
            // A missing required key throws here, after the purge, leaving the connection fields
            // and m_featureData as they were.
            CheckParams(parameters, sRequiredConnParams);
            m_cService = Get(parameters, "Data Source");
            m_dbName = m_cTable = Get(parameters, "Initial Catalog");
            m_cUser = Get(parameters, "User ID");
            m_cPassword = Get(parameters, "Password");
            // Verbosity is set to 0 after the echo, so the echo above runs only if an earlier
            // value was left set.
            m_verbose = 0;
            // m_featureData is replaced only after the parameters pass the check.
            m_featureData = featureData;
            AcMapDisplayManagementService.DisableGroupsViewDrawOrder();
        }

        public int Connect(LorraLinLayer layer)
        {
            // Adds one layer to its map by provider: SQLServerSpatial layers use the shared
            // database source from m_dbName with schema dbo and the source table name, while
            // Raster, SDF and SHP layers get a feature source named after the file. Returns 0 when
            // the layer was added and -1 when the database connection fails or adding throws;
            // exceptions outside the try blocks, such as from GetSource, reach the caller.
            int retVal = 0;
            LorraLinSource source = m_featureData.GetSource(layer.Source.sCode);

            if (source.sProvider == "SQLServerSpatial")
            {
                if (!SetACADResourceConnection())
                    return -1;
                // 1 means the layer definition already exists and nothing is added; 2 means the
                // file or folder is missing; 3 means an unknown provider.
                if (Utility.IsLayerDefined(ResourceService, layer))
                    return 1;
                try
                {
                    AddToMap(Utility.GetSourceID(m_dbName), layer, "dbo", source.sTableName);
                }
                catch (System.Exception e)
                {
                    ed.WriteMessage("Problemi connettendo layer {0} ({1})\n", source.sCode, e.Message);
                    return -1;
                }
            }
            else if (source.sProvider == "Raster")
            {
                System.IO.FileSystemInfo rasterInfo = null;
                string name;
                // A name with a dot is taken as a file and named up to its first dot; otherwise it
                // is a folder and uses its full name.
                if (source.sSource.Contains("."))
                {
                    rasterInfo = new System.IO.FileInfo(source.sSource);
                    // Example: roads.v2.tif gives the name roads, so files sharing their text
                    // before the first dot map to the same source identifier.
                    name = rasterInfo.Name.Split('.')[0];
                }
                else
                {
                    rasterInfo = new System.IO.DirectoryInfo(source.sSource);
                    name = rasterInfo.Name;
                }
                if (!rasterInfo.Exists)
                    return 2;

                // An existing raster resource is reused; a closed connection is reopened instead
                // of the definition being written again.
                MgResourceIdentifier resId = Utility.GetSourceID(name);
                if (!ResourceService.ResourceExists(resId))
                {
                    string resourceXml = Utility.GetRasterDefinition(rasterInfo.FullName, name);
                    byte[] byteArray = Utility.StringToBytes(resourceXml);
                    MgByteSource byteSource = new MgByteSource(byteArray, byteArray.Length);
                    ResourceService.SetResource(resId, byteSource.GetReader(), null);
                    // The raster source needs a config.xml beside its definition.
                    byteArray = Utility.CreateRasterConfig(name);
                    byteSource = new MgByteSource(byteArray, byteArray.Length);
                    // The config.xml data is attached only when the resource is first created.
                    ResourceService.SetResourceData(resId, "config.xml", "Stream", byteSource.GetReader());
                }
                else if (Utility.IsConnClosed(FeatureService, resId))
                {
                    FeatureService.GetFdoConnection(resId).Open();
                }
                if (Utility.IsLayerDefined(ResourceService, layer))
                    return 1;
                try
                {
                    AddRasterToMap(resId, layer, name);
                }
                catch (System.Exception e)
                {
                    ed.WriteMessage("Problemi connettendo il raster\n\"{0}\"\nCausa:\n{1}\n", source.sSource, e.Message);
                    return -1;
                }
            }
            else if (source.sProvider == "SDF" || source.sProvider == "SHP")
            {
                if (Utility.IsLayerDefined(ResourceService, layer))
                    return 1;
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(source.sSource);
                if (!fileInfo.Exists)
                    return 2;
                // Same naming as for rasters: the file name up to its first dot.
                string name = fileInfo.Name.Split('.')[0];
                MgResourceIdentifier resId = Utility.GetSourceID(name);
                if (!ResourceService.ResourceExists(resId))
                {
                    // The definition is written only when no resource of that name exists, so an
                    // existing resource is reused even if it was built for another file with the
                    // same name.
                    string resourceXml = Utility.GetResourceDefinition(source.sProvider, source.sSource, layer.bSelectable);
                    byte[] byteArray = Utility.StringToBytes(resourceXml);
                    MgByteSource byteSource = new MgByteSource(byteArray, byteArray.Length);
                    ResourceService.SetResource(resId, byteSource.GetReader(), null);
                    byteSource.Dispose();
                }
                if (Utility.IsLayerDefined(ResourceService, layer))
                    return 1;
                try
                {
                    AddToMap(resId, layer, null, null);
                }
                catch (System.Exception e)
                {
                    ed.WriteMessage("Problemi connettendo il file\n\"{0}\"\nCausa:\n{1}\n", source.sSource, e.Message);
                    return -1;
                }
            }
            else
            {
                retVal = 3;
            }
            return retVal;
        }

        public int Disconnect(LorraLinLayer layer, bool save)
        {
            // Any non-zero result from RemoveLayer is written to the editor with the layer's class
            // code, whatever the verbosity.
            int retVal = 0;
            try
            {
                retVal = RemoveLayer(layer, save);
            }
            catch (System.Exception e)
            {
                if (m_verbose == 1 || m_verbose == -2)
                    ed.WriteMessage("Disconnect: {0}\n", e.Message);
                retVal = -1;
            }
            if (retVal != 0)
                ed.WriteMessage("Remove: {0} retCode = {1}\n", layer.Source.sCode, retVal.ToString());
            return retVal;
        }

        //rimuove i layer interni e i gruppi rimasti vuoti da tutte le mappe
        private void PurgeResources()
        {
            try
            {
                // Runs at the start of Init and catches its own errors, writing the message; an
                // error stops the walk for the remaining maps. Layers whose definition
                // Utility.IsInternalID accepts are removed and their definitions deleted, and the
                // other layers record their group.
                AcMapMapManagementService mms = AcMapMapManagementService.GetInstance(HostApplicationServices.WorkingDatabase);
                AcMapMapCollection maps = mms.GetMaps();
                int mapCount = maps.GetCount();
                // Maps, layers and groups are walked from the end so removals do not shift the
                // items still to visit.
                for (int i = mapCount - 1; i >= 0; i--)
                {
                    AcMapMap map = (AcMapMap)maps[i];
                    MgLayerCollection layerCol = map.GetLayers();
                    int count = layerCol.GetCount();
                    HashSet<string> usedGroups = new HashSet<string>();
                    for (int k = count - 1; k >= 0; k--)
                    {
                        MgLayerBase thisLayer = layerCol[k];
                        MgResourceIdentifier layerId = thisLayer.GetLayerDefinition();
                        if (Utility.IsInternalID(layerId.ToString()))
                        {
                            layerCol.Remove(thisLayer);
                            ResourceService.DeleteResource(layerId);
                        }
                        else if (thisLayer.Group != null)
                        {
                            // A group is kept only when a remaining layer names it directly as its
                            // group, so a group that holds only other groups is removed.
                            usedGroups.Add(thisLayer.Group.Name);
                        }
                    }

                    MgLayerGroupCollection groups = map.GetLayerGroups();
                    count = groups.GetCount();
                    for (int k = count - 1; k >= 0; k--)
                    {
                        // Groups that held no remaining layer are removed; a map left with no
                        // layers is removed as well.
                        if (!usedGroups.Contains(groups[k].Name))
                            groups.Remove(groups[k]);
                    }

                    // Any map left without layers is removed, including one that had none before
                    // the purge.
                    if (map.GetLayers().Count == 0)
                        maps.Remove(map);
                }
            }
            catch (System.Exception e)
            {
                ed.WriteMessage(e.Message + "\n");
            }
        }

        //riceve una chiave primaria e restituisce la sua selezione per chiave
        public int GetFeature(string FDO_Class, string FDO_KEY, ref CADObject selObj)
        {
            // Fills selObj with the feature's vertices: a point and a line get id 0 and parent 0,
            // a polygon its ring ids from LoadPolig, and a multipolygon numbers its polygons in
            // sequence. Returns -1 when selObj is null or no geometry is found, and 0 otherwise;
            // other geometry types leave selObj initialised with no points.
            if (selObj == null) return -1;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            DocumentLock docLock = doc.LockDocument();
            using (docLock)
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                //Ottiene la geometria
                MgGeometry Geom = RetrieveGeometry(FDO_Class, FDO_KEY);

                if (Geom == null)
                {
                    return -1;
                }

                selObj.Init(Geom.GeometryType);
                // The WKT result is not used here.
                GetWKT(FDO_Class, FDO_KEY);
                int id = 0;
                switch (Geom.GeometryType)
                {
                    case (int)eFeatureType.POINT:
                        selObj.AddPoint(((MgPoint)Geom).GetCoordinate().X, ((MgPoint)Geom).GetCoordinate().Y, 0, 0);
                        break;
                    case (int)eFeatureType.POLYLINE:
                        LoadLine(ref selObj, ((MgLineString)Geom).GetCoordinates(), 0, 0);
                        break;
                    case (int)eFeatureType.POLYGON:
                        LoadPolig(ref selObj, (MgPolygon)Geom, 0, -1);
                        break;
                    // Example: two polygons, the first with one hole. The first exterior ring gets
                    // id 0 and its hole id 1; LoadPolig returns 1 and id becomes 2; the second
                    // exterior ring then gets id 2 with parent -1.
                    case (int)eFeatureType.MULTIPOLYGON:
                        int polygonIndex;
                        for (polygonIndex = 0; polygonIndex < (Geom as MgMultiPolygon).GetCount(); polygonIndex++)
                        {
                            // Polygons are numbered in sequence: after each one id moves past the
                            // last ring id, so the next polygon does not reuse any id.
                            id = LoadPolig(ref selObj, (Geom as MgMultiPolygon).GetPolygon(polygonIndex), id, -1);
                            id++;
                        }
                        break;
                }
            }
            return 0;
        }

        public int DiscardChanges(string FDO_Class)
        {
            try
            {
                AcMapMap map = AcMapMap.GetCurrentMap();
                // Every layer of the class on the current map that is found in it loses its
                // pending edits and is refreshed; always returns 0, an error only being written to
                // the editor, and the screen refresh runs after errors too.
                foreach (LorraLinLayer ml in m_featureData.GetLayersByClass(map.Name, FDO_Class))
                {
                    AcMapLayer thisLayer = Utility.GetLayerById(ml);
                    if (thisLayer != null)
                    {
                        thisLayer.DiscardFeatureChanges();
                        thisLayer.ForceRefresh();
                    }
                }
            }
            catch (System.Exception e)
            {
                ed.WriteMessage("DiscardChangesForClass: " + e.ToString());
            }
            AcMapMap.ForceScreenRefresh();
            return 0;
        }

        public int RefreshClass(string FDO_Class)
        {
            try
            {
                // Same loop as DiscardChanges without discarding edits; always returns 0.
                AcMapMap map = AcMapMap.GetCurrentMap();
                foreach (LorraLinLayer ml in m_featureData.GetLayersByClass(map.Name, FDO_Class))
                {
                    AcMapLayer thisLayer = Utility.GetLayerById(ml);
                    if (thisLayer != null)
                    {
                        thisLayer.ForceRefresh();
                    }
                }
            }
            catch (System.Exception e)
            {
                ed.WriteMessage("RefreshClass: " + e.ToString());
            }
            AcMapMap.ForceScreenRefresh();
            return 0;
        }

        //imposta la visibilità di un layer specificato dai parametri
        public int SetLayerVisible(LorraLinLayer layer, bool visibility)
        {
            // Layers are matched by their layer definition identifier string. Returns -2 when the
            // record's map is not found, -1 when removing the layer throws, and 0 otherwise.
            // Hiding takes the layer out of the collection but leaves its definition resource in
            // place.
            MgResourceIdentifier resId = Utility.ObtainLayerIdentifier(layer);
            AcMapMapManagementService mapMgmtSvc = AcMapMapManagementService.GetInstance(HostApplicationServices.WorkingDatabase);
            MgMapBase map = mapMgmtSvc.GetMaps().GetItem(layer.sMap);
            if (map == null)
                return -2;

            MgLayerCollection layerCol = map.GetLayers();
            AcMapLayer thisLayer = null;
            bool found = false;
            for (int i = 0; i < layerCol.Count; i++)
            {
                thisLayer = layerCol.GetItem(i) as AcMapLayer;
                if (thisLayer.GetLayerDefinition().ToString() == resId.ToString())
                {
                    found = true;
                    break;
                }
            }
            // Hiding removes the layer from the map, and showing a missing layer rebuilds it from
            // the database source.
            if (visibility) //visibility true, se non è già presente devo riaggiungere il layer
            {
                if (found) //significa che è già presente, faccio il force refresh
                {
                    // The lock is held only around the visibility change and refresh of a layer
                    // already in the map.
                    Document doc = Application.DocumentManager.MdiActiveDocument;
                    DocumentLock docLock = doc.LockDocument();
                    thisLayer.SetVisible(true);
                    //forzo il forcerefresh per evitare il "repaint residue" come se non fosse ancora disegnato
                    thisLayer.ForceRefresh();
                    docLock.Dispose();
                }
                else
                {
                    // A missing layer is rebuilt on the database source with schema dbo and its
                    // table name, whatever provider its source uses.
                    AddToMap(Utility.GetSourceID(m_dbName), layer, "dbo", layer.Source.sTableName);
                }
            }
            else //visibility è false, se trovo il layer devo toglierlo
            {
                if (found == true)
                {
                    try { layerCol.Remove(thisLayer); }
                    catch { return -1; }
                }
            }
            return 0;
        }

        //recupera lo stato di visibilità del layer corrente
        public int GetLayerVisible(LorraLinLayer layer)
        {
            // Any exception, including a failed map lookup, returns -1.
            MgResourceIdentifier resId = Utility.ObtainLayerIdentifier(layer);

            try
            {
                MgLayerCollection layerCol = Utility.GetMap(layer).GetLayers();
                MgLayerBase thisLayer = null;
                for (int i = 0; i < layerCol.Count; i++)
                {
                    thisLayer = layerCol.GetItem(i);
                    if (thisLayer.GetLayerDefinition().ToString() == resId.ToString())
                    {
                        // 2 visible, 1 present but hidden, 0 not in the map, -1 error.
                        if (thisLayer.GetVisible()) return 2;
                        return 1;
                    }
                }
            }
            catch { return -1; }
            return 0;

        }

        //imposta il nome del layer specificato dai parametri
        public int SetLayerName(LorraLinLayer layer, string layerName)
        {
            // The record gets the new label and is stored before the map is searched, so -1 (layer
            // not in the map) and -2 (error) still leave the record changed.
            layer.sLabel = layerName;
            m_featureData.UpdateLayer(layer);

            MgResourceIdentifier resId = Utility.ObtainLayerIdentifier(layer);
            try
            {
                MgLayerCollection layerCol = Utility.GetMap(layer).GetLayers();
                AcMapLayer thisLayer = null;
                for (int i = 0; i < layerCol.Count; i++)
                {
                    thisLayer = (AcMapLayer)layerCol.GetItem(i);
                    if (thisLayer.GetLayerDefinition().ToString() == resId.ToString())
                    {
                        thisLayer.SetName(layerName);
                        return 0;
                    }
                }
            }
            catch { return -2; }
            return -1;
        }

        //recupera il nome del layer corrente
        public string GetLayerName(LorraLinLayer layer)
        {
            MgResourceIdentifier resId = Utility.ObtainLayerIdentifier(layer);
            // The record's label is the fallback when the layer is not in its map or the lookup
            // throws.
            string layerName = layer.sLabel;
            try
            {
                MgLayerCollection layerCol = Utility.GetMap(layer).GetLayers();
                for (int i = 0; i < layerCol.Count; i++)
                {
                    if (layerCol.GetItem(i).GetLayerDefinition().ToString() == resId.ToString())
                    {
                        layerName = layerCol.GetItem(i).Name;
                        break;
                    }
                }
            }
            catch { }
            return layerName;
        }

        //imposta lo stile del layer specificato dai parametri
        public int SetLayerXML(LorraLinLayer layer, string styleXML)
        {
            // The record keeps the new style even when a later step fails. Returns -1 when the map
            // cannot be read or the layer definition does not exist, -3 when the XML does not
            // parse, -2 when writing fails, and 0 on success. The definition is always pointed at
            // the database source with schema dbo, and no refresh follows the write.
            layer.sStyle = styleXML;
            m_featureData.UpdateLayer(layer);

            //controllo preliminare
#pragma warning disable 219
            MgLayerCollection layerCol;
#pragma warning restore 219
            try
            {
                layerCol = Utility.GetMap(layer).GetLayers();
            }
            catch
            {
                return -1;
            }
            MgResourceIdentifier thisId = Utility.ObtainLayerIdentifier(layer);
            if (!ResourceService.ResourceExists(thisId))
            {
                return -1;
            }

            LorraLinSource source = layer.Source;
            // An empty style is replaced by a generated definition over the database table.
            if (styleXML.Length == 0)
            {
                styleXML = GraphicUtilities.CreateLayerDefinitionXml(FeatureService, thisId.ToString(), Utility.GetSourceID(m_dbName),
                                                                    "dbo", source.sTableName,
                       Utility.GetGeomType(source.sGeomType), source.sGeomField);
            }

            //aggiunta preliminare dei dati esistenti al file xml inviato dall utente
            System.Xml.XmlDocument AttributeXML = new System.Xml.XmlDocument();
            AttributeXML.XmlResolver = null;
            try
            {
                AttributeXML.LoadXml(styleXML);
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.ToString());
                return -3;
            }

            string featureName = "dbo:" + source.sTableName;
            // Both elements must exist in the style, and only the first of each is set.
            AttributeXML.GetElementsByTagName("ResourceId")[0].InnerText = Utility.GetSourceID(m_dbName).ToString();
            AttributeXML.GetElementsByTagName("FeatureName")[0].InnerText = featureName;

            //Aggiunta campo filtro
            if (m_defaultBoundingBox.Length > 0)
            {
                // With a box set, the style must contain a Geometry element; its text is the field
                // name placed before the box condition.
                string geomField = AttributeXML.GetElementsByTagName("Geometry")[0].InnerText;
                System.Xml.XmlNodeList cols = AttributeXML.GetElementsByTagName("Filter");
                // With no filter, one filter on the box is added; otherwise each filter is limited
                // to the box with AND.
                if (cols.Count == 0)
                {
                    var FilterNode = AttributeXML.CreateNode(System.Xml.XmlNodeType.Element, "Filter", null);
                    FilterNode.InnerText = geomField + m_defaultBoundingBox;
                    // The new filter is appended to the first VectorLayerDefinition element, which
                    // the style must contain.
                    AttributeXML.GetElementsByTagName("VectorLayerDefinition")[0].AppendChild(FilterNode);
                }
                else
                {
                    // Example: TYPE = 1 with geometry field Geom becomes TYPE = 1 AND Geom INSIDE
                    // GeomFromText(...).
                    for (int k = 0; k < cols.Count; k++)
                        cols[k].InnerText += " AND " + geomField + m_defaultBoundingBox;
                }
            }
            string outXml = AttributeXML.OuterXml.ToString();

            try
            {
                var byteArray = Utility.StringToBytes(outXml);
                var byteSource = new MgByteSource(byteArray, byteArray.Length);
                MgByteReader brdr = byteSource.GetReader();
                ResourceService.SetResource(thisId, brdr, null);
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.ToString());
                return -2;
            }

            return 0;
        }

        //recupera lo stile del layer corrente
        public string GetLayerXML(LorraLinLayer layer)
        {
            // Returns the stored style when the map cannot be read or the definition resource is
            // missing; otherwise the stored definition goes through Utility.GetNormalizedLayerXML
            // together with the box text.
            try
            {
                MgLayerCollection layerCol = Utility.GetMap(layer).GetLayers();
//controllo preliminare
            }
            catch
            {
                return layer.sStyle;
            }
            MgResourceIdentifier thisId = Utility.ObtainLayerIdentifier(layer);
            if (ResourceService.ResourceExists(thisId))
            {
                MgByteReader byteRdr = ResourceService.GetResourceContent(thisId);
                return Utility.GetNormalizedLayerXML(byteRdr.ToString(), m_defaultBoundingBox);
            }
            return layer.sStyle;
        }

        public int GetLayerFeatures(string FDO_Class, ref string[] FDO_Keys)
        {
            // Collects the keys of the features each layer of the class returns, without
            // duplicates and in order of first appearance. FDO_Keys is replaced only on success;
            // any error shows a message box and returns -1.
            List<string> ret = new List<string>();

            try
            {
                AcMapMap map = AcMapMap.GetCurrentMap();

                //Ottengo l'elenco dei layer dal FDO_Class
                foreach (LorraLinLayer ml in m_featureData.GetLayersByClass(map.Name, FDO_Class))
                {
                    AcMapLayer layer = Utility.GetLayerById(ml);
                    MgFeatureReader reader = layer.SelectFeatures(new MgFeatureQueryOptions());
                    while (reader.ReadNext())
                    {
                        string fdoKey = reader.GetString(ml.Source.sIdField);
                        if (!ret.Contains(fdoKey))
                            ret.Add(fdoKey);
                    }
                    reader.Close();
                }
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.ToString());
                return -1;
            }

            int count = ret.Count;
            string[] res = new string[count];
            for (int i = 0; i < count; i++)
            {
                res[i] = ret[i];
            }
            FDO_Keys = res;
            return count;
        }


        public bool CheckLayerFDO(string FDO_Class)
        {
            // Counts records in m_featureData for the class on the current map, so the result is
            // true even when none of those layers is loaded.
            AcMapMap map = AcMapMap.GetCurrentMap();
            return m_featureData.GetLayersByClass(map.Name, FDO_Class).Count > 0;
        }

        public int GetCheckedOutFeatures(LorraLinLayer record, ref string[] FDO_Keys)
        {
            // Returns the keys of the features in the layer's edit set; -1 when the layer is not
            // in the map and -2 on error, leaving FDO_Keys unchanged in both cases.
            AcMapLayer layer = Utility.GetLayerById(record);
            if (layer == null) return -1;

            int count;
            try
            {
                MgBatchPropertyCollection coll = layer.GetIdsOfEditSetFeatures();
                MgFeatureReader rd = layer.GetFeatures(coll);
                count = 0;
                List<string> lskeys = new List<string>();
                while (rd.ReadNext())
                {
                    // count ends equal to the length of the returned array.
                    count++;
                    lskeys.Add(rd.GetString(record.Source.sIdField));
                }
                rd.Close();
                FDO_Keys = lskeys.ToArray();
            }
            catch (Exception e)
            {
                MessageBox.Show(layer.Name + "\n" + e.Message);
                count = -2;
            }

            return count;
        }

        public bool CheckStyleChanged(LorraLinLayer layer)
        {
            try
            {
                // Style comparison ignores line breaks and letter case; the current style is the
                // normalised one GetLayerXML returns.
                string currentStyle = GetLayerXML(layer).Replace("\n", "").ToUpper();
                string targetStyle = layer.sStyle.Replace("\n", "").ToUpper();
                string currentLabel = GetLayerName(layer);
                string targetLabel = layer.sLabel;
                int currentVis = GetLayerVisible(layer);
                // Example: a record with iVisible 2 whose layer is loaded but hidden gives 1
                // against 2 and counts as changed.
                int targetVis = layer.iVisible;

                // A change in style, label or visibility state counts; any error counts as
                // changed.
                return (currentStyle != targetStyle) || (currentLabel != targetLabel) || (currentVis != targetVis);
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.ToString());
                return true;
            }
        }

        public int SaveLayerState(LorraLinLayer layer)
        {
            layer.sStyle = GetLayerXML(layer).Replace("\n", "");
            layer.sLabel = GetLayerName(layer);
            layer.iVisible = GetLayerVisible(layer);
            // The record is stored through m_featureData; the method always returns 0.
            m_featureData.UpdateLayer(layer);
            return 0;
        }

        [Autodesk.AutoCAD.Runtime.CommandMethod("TestLorraLin")]
        public void Check()
        {
            // The TestLorraLin command only writes this message to the active editor.
            ed.WriteMessage(" - LorraLin caricato.");
        }

    }

    /// <summary>
    /// Geometry types as the MapGuide geometry reports them, compared with CADObject.tipo.
    /// </summary>
    public enum eFeatureType
    {
        POINT = 1,
        POLYLINE = 2,
        POLYGON = 3,
        /// <summary>
        /// Codes 4 and 5 have no member, so GetFeature leaves such geometries without points and
        /// SplitPolyline and ClosestPointFromLine reject them.
        /// </summary>
        MULTIPOLYGON = 6
    }
}
