/*
 * Holds the layer and data-source records that COM clients build, and a FeatureData registry that
 * orders those layers for drawing and hands one map's layers to an exporter. LorraLinLayer and
 * LorraLinSource are field holders exposed through dispatch interfaces, and each layer points at
 * one source. FeatureData keeps sources keyed by code and layers keyed by source code, map and
 * PrCode, and re-sorts the layer list after AddLayer and RefreshViewOrder so its order follows
 * map, geometry rank and view order. RefreshViewOrder copies the current layer order of the open
 * AutoCAD Map maps into iViewOrder before sorting, and PublishMap filters one map's layers before
 * passing them to MapServerExporter.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using OSGeo.FDO.Connections;
using OSGeo.FDO.Common.Xml;
using OSGeo.FDO.Schema;
namespace FDO_Com{
	using System.Runtime.InteropServices;
    /// <summary>
    /// COM default interface of LorraLinLayer. Keep existing DispIds fixed when adding members.
    /// </summary>
    [Guid("105CFE4D-3D11-4BCA-A5A1-3A2164E44E13")]
    [ComVisible(true)]
    public interface ILorraLinLayer
    {
        [DispId(1)]
        void Print();
        [DispId(2)]
        LorraLinSource GetSource();
        [DispId(3)]
        string GetMap();
        [DispId(4)]
        int GetPrCode();
        [DispId(5)]
        string GetLabel();
        [DispId(6)]
        string GetStyle();
        [DispId(7)]
        int GetVisible();
        [DispId(8)]
        bool GetSelectable();
        [DispId(9)]
        int GetViewOrder();
        [DispId(10)]
        void SetSource(LorraLinSource newValue);
        [DispId(11)]
        void SetMap(string newValue);
        [DispId(12)]
        void SetPrCode(int newValue);
        [DispId(13)]
        void SetLabel(string newValue);
        [DispId(14)]
        void SetStyle(string newValue);
        [DispId(15)]
        void SetVisible(int newValue);
        [DispId(16)]
        void SetSelectable(bool newValue);
        [DispId(17)]
        void SetViewOrder(int newValue);
    }
    /// <summary>
    /// COM default interface of LorraLinSource. Keep existing DispIds fixed when adding members.
    /// </summary>
    [Guid("33F7AC49-D58B-4E86-A97A-AF9423AF9D83")]
    [ComVisible(true)]
    public interface ILorraLinSource
    {
        [DispId(1)]
        void Print();
        [DispId(2)]
        string GetCode();
        [DispId(3)]
        string GetGeomType();
        [DispId(4)]
        string GetProvider();
        [DispId(5)]
        string GetSource();
        [DispId(6)]
        string GetTableName();
        [DispId(7)]
        string GetGroup();
        [DispId(8)]
        string GetIdField();
        [DispId(9)]
        string GetGeomField();
        [DispId(10)]
        string GetTooltipField();
        [DispId(11)]
        int GetIdLayer();
        [DispId(12)]
        bool GetPublishable();
        [DispId(13)]
        void SetCode(string newValue);
        [DispId(14)]
        void SetGeomType(string newValue);
        [DispId(15)]
        void SetProvider(string newValue);
        [DispId(16)]
        void SetSource(string newValue);
        [DispId(17)]
        void SetTableName(string newValue);
        [DispId(18)]
        void SetGroup(string newValue);
        [DispId(19)]
        void SetIdField(string newValue);
        [DispId(20)]
        void SetGeomField(string newValue);
        [DispId(21)]
        void SetTooltipField(string newValue);
        [DispId(22)]
        void SetIdLayer(int newValue);
        [DispId(23)]
        void SetPublishable(bool newValue);
    }
    // Lorralin layer
    [Guid("3DDBDD31-EFC4-4DE8-9DC6-583455D137F8")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ILorraLinLayer))]

    public class LorraLinLayer : ILorraLinLayer
    {
        /// <summary>
        /// The layer's data source; its sCode is one part of the layer's key in
        /// LorraLinLayersCollection and AddLayer reads it directly, so it must be set before the
        /// layer is added.
        /// </summary>
        public LorraLinSource Source;
        /// <summary>
        /// Map name; part of the layer key, the filter used by GetLayersByMap and PublishMap, and
        /// the leading term of the sort value in AssignValue.
        /// </summary>
        public string sMap;
        /// <summary>
        /// Third part of the layer key, so one source can appear several times in the same map
        /// under different PrCode values.
        /// </summary>
        public int iPrCode;
        public string sLabel;
        public string sStyle;
        public int iVisible;
        public bool bSelectable;
        public int iViewOrder; //used in sort and draworder, higher the must drawn above

        public void Print(){}
        public LorraLinSource GetSource(){return Source;}
        public string GetMap(){return sMap;}
        public int GetPrCode(){return iPrCode;}
        public string GetLabel(){return sLabel;}
        public string GetStyle(){return sStyle;}
        public int GetVisible(){return iVisible;}
        public bool GetSelectable(){return bSelectable;}
        public int GetViewOrder(){return iViewOrder;}
        public void SetSource(LorraLinSource newValue){ Source = newValue;}
        public void SetMap(string newValue){sMap = newValue;}
        public void SetPrCode(int newValue){ iPrCode = newValue;}
        public void SetLabel(string newValue){ sLabel = newValue;}
        public void SetStyle(string newValue){ sStyle = newValue;}
        public void SetVisible(int newValue){ iVisible = newValue;}
        public void SetSelectable(bool newValue){ bSelectable = newValue;}
        public void SetViewOrder(int newValue){ iViewOrder = newValue;}
    }
    /// <summary>
    /// COM class for a data source; sCode is its key in FeatureData's source collection, and
    /// several layers may reference the same instance.
    /// </summary>
    [Guid("28B9EB3E-2D2C-44E9-84AA-3E11B26F0030")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ILorraLinSource))]

    public class LorraLinSource : ILorraLinSource
    {
        public string sCode;
        public string sGeomType;
        public string sProvider;
        public string sSource;
        public string sTableName;
        public string sGroup;
        public string sIdField;
        public string sGeomField;
        public string sTooltipField;
        public int iIdLayer;
        public bool bIsPublishable;

        public void Print()
        {

        }
        public string GetCode()
        {return sCode;}
        public string GetGeomType(){return sGeomType;}
        public string GetProvider(){return sProvider;}
        public string GetSource(){return sSource;}
        public string GetTableName(){return sTableName;}
        public string GetGroup(){return sGroup;}
        public string GetIdField(){return sIdField;}
        public string GetGeomField(){return sGeomField;}
        public string GetTooltipField(){return sTooltipField;}
        public int GetIdLayer(){return iIdLayer;}
        public bool GetPublishable(){return bIsPublishable;}
        public void SetCode(string newValue){sCode = newValue;}
        public void SetGeomType(string newValue){sGeomType = newValue;}
        public void SetProvider(string newValue){sProvider = newValue;}
        public void SetSource(string newValue){sSource = newValue;}
        public void SetTableName(string newValue){sTableName =newValue;}
        public void SetGroup(string newValue){sGroup = newValue;}
        public void SetIdField(string newValue){sIdField = newValue;}
        public void SetGeomField(string newValue){sGeomField = newValue;}
        public void SetTooltipField(string newValue){sTooltipField = newValue;}
        public void SetIdLayer(int newValue){ iIdLayer =  newValue;}
        public void SetPublishable(bool newValue){ bIsPublishable = newValue;}
    }
    /// <summary>
    /// Dispatch interface of FeatureData; COM callers tell the two GetLayer overloads apart by
    /// their separate DispIds 7 and 9.
    /// </summary>
    [Guid("451E8CEF-26B2-4131-8C47-3C7FE5E24E49")]
    [ComVisible(true)]
    public interface IFeatureData
    {
        [DispId(1)]
        void AddLayer(LorraLinLayer layer);
        [DispId(2)]
        bool RemoveAt(int index);
        [DispId(3)]
        bool Remove(LorraLinLayer layer);
        [DispId(4)]
        void Clear();
        [DispId(5)]
        int GetLength();
        [DispId(6)]
        void RefreshViewOrder();
        [DispId(7)]
        LorraLinLayer GetLayer(int index);
        [DispId(8)]
        LorraLinLayer GetLayerFromCode(string code, string map, int prcode);
        [DispId(9)]
        LorraLinLayer GetLayer(LorraLinSource source, string map, int prcode);
        [DispId(10)]
        LorraLinSource GetSource(string code);
        [DispId(11)]
        void PublishMap(string user, string password, double minX, double minY, double maxX, double maxY, string destPath, string mapName, string[] invalidLayers);
    }
    // Implementation of FeatureData
    [Guid("24E4AA8A-5D96-4b9b-AF2B-73ABC2BA3BBA")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IFeatureData))]
    public class FeatureData : IFeatureData
        {
        /// <summary>
        /// Receives the filtered layer list that PublishMap builds.
        /// </summary>
        private MapServerExporter m_MapServerExporter = new MapServerExporter();
        /// <summary>
        /// Lookup key of a layer made of map name, source code and PrCode; as a struct its default
        /// equality compares all three fields.
        /// </summary>
        public struct LorraLinLayerKey
        {
            public string map;
            public string code;
            public int prog;
        }

        /// <summary>
        /// Layers kept in drawing order and indexed by LorraLinLayerKey; the key is computed when a
        /// layer is inserted, so its map, PrCode and source code should stay unchanged while it is
        /// stored.
        /// </summary>
        public class LorraLinLayersCollection : KeyedCollection<LorraLinLayerKey, LorraLinLayer>
        {
            protected override LorraLinLayerKey GetKeyForItem(LorraLinLayer item)
            {
                LorraLinLayerKey k;
                k.code = item.Source.GetCode();
                k.map = item.sMap;
                k.prog = item.iPrCode;
                return k;
            }
            /// <summary>
            /// Sorts the List&lt;T&gt; that Collection&lt;T&gt; uses as Items by default, in place;
            /// the key dictionary maps keys to items rather than positions, so lookups still work
            /// after reordering.
            /// </summary>
            public void Sort(Comparison<LorraLinLayer> comparison)
            {
                List<LorraLinLayer> list = this.Items as List<LorraLinLayer>;
                list.Sort(comparison);
            }
        }
        /// <summary>
        /// Sources indexed by sCode; adding a second source with a code already present throws,
        /// which AddLayer avoids by checking Contains first.
        /// </summary>
        public class LorraLinSourcesCollection : KeyedCollection<string, LorraLinSource>
        {
            protected override string GetKeyForItem(LorraLinSource item)
            {
                return item.sCode;
            }
        }

        private LorraLinSourcesCollection m_Sources = new LorraLinSourcesCollection();
        private LorraLinLayersCollection m_Layers = new LorraLinLayersCollection();

        /// <summary>
        /// Sources are removed only here; Remove and RemoveAt drop layers and leave their sources
        /// registered.
        /// </summary>
        public void Clear(){
             m_Sources.Clear();
             m_Layers.Clear();
        }
        /// <summary>
        /// Returns false instead of throwing when the index is out of range or the removal fails.
        /// </summary>
        public bool RemoveAt(int index)
        {
            try
            {
                m_Layers.RemoveAt(index);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Matches by reference rather than by key and removes only the first occurrence.
        /// </summary>
        public bool Remove(LorraLinLayer layer){
            for (int i = 0; i < m_Layers.Count; ++i)
            {
                if (layer == m_Layers[i]) { m_Layers.RemoveAt(i);return true;}
            }
            return false;
        }
        public int GetLength(){
            return m_Layers.Count;
        }
        public void UpdateLayer(LorraLinLayer layer){
            for (int i = 0; i < m_Layers.Count; ++i)
            {
                if (m_Layers[i] == layer)
                {
                    m_Layers[i] = layer;
                    return;
                }
            }
        }
        /// <summary>
        /// Registers the layer's source only if no source with that code exists yet, so an existing
        /// instance is kept and the new one is not stored; then inserts the layer and re-sorts the
        /// whole list, so indices shift after every add. A layer whose key is already present makes
        /// Add throw before the sort.
        /// </summary>
        public void AddLayer(LorraLinLayer layer){
            LorraLinSource source = layer.Source;
            if (!m_Sources.Contains(source.sCode))
                m_Sources.Add(source);

            m_Layers.Add(layer);
            m_Layers.Sort(CompareLorraLinLayers);
        }
        /// <summary>
        /// The KeyedCollection indexer throws KeyNotFoundException for an unknown code;
        /// GetLayerFromCode checks Contains before calling it.
        /// </summary>
        public LorraLinSource GetSource(string code){
            return m_Sources[code];
        }
        /// <summary>
        /// Builds the same key that GetKeyForItem produces and returns null when no layer matches.
        /// </summary>
        public LorraLinLayer GetLayer(LorraLinSource source, string map, int prcode)
        {
            LorraLinLayerKey k;
            k.code = source.GetCode();
            k.map = map;
            k.prog = prcode;
            if (m_Layers.Contains(k)) return m_Layers[k];
            else return null;
        }
        /// <summary>
        /// Resolves the code to its registered source first, returning null when the code is
        /// unknown.
        /// </summary>
        public LorraLinLayer GetLayerFromCode(string code, string map, int prcode)
        {
            if (m_Sources.Contains(code))
            {
                return GetLayer(m_Sources[code], map, prcode);
            } else return null;
        
        }
        /// <summary>
        /// Linear scan comparing the string form of Utility.ObtainLayerIdentifier for each layer
        /// with the given ID; returns the first match or null.
        /// </summary>
        public LorraLinLayer GetLayerByResourceID(string ResourceID){
            for(int i=0;i<m_Layers.Count;i++)if(Utility.ObtainLayerIdentifier(m_Layers[i]).ToString() == ResourceID)return m_Layers[i];
            return null;
        }
        /// <summary>
        /// Returns a new list in the current sort order; changing that list does not change the
        /// collection.
        /// </summary>
        public List<LorraLinLayer> GetLayersByMap(string map)
        {
            List<LorraLinLayer> tmp = new List<LorraLinLayer>();
            for (int i = 0; i < m_Layers.Count; i++)
            {
                if (m_Layers[i].sMap == map) tmp.Add(m_Layers[i]);
            }
            return tmp;
        }
        /// <summary>
        /// Like GetLayersByMap, but also requires the layer's source code to match.
        /// </summary>
        public List<LorraLinLayer> GetLayersByClass(string map, string code)
        {
            List<LorraLinLayer> tmp = new List<LorraLinLayer>();
            for (int i = 0; i < m_Layers.Count; i++)
            {
                if (m_Layers[i].Source.sCode == code && m_Layers[i].sMap == map ) tmp.Add(m_Layers[i]);
            }
            return tmp;
        }
        /// <summary>
        /// Returns null for indices at or past the end of the list.
        /// </summary>
        public LorraLinLayer GetLayer(int index){
            if (index < m_Layers.Count)
                return m_Layers[index];
            return null;
        }

        /// <summary>
        /// Sort value: sum of the map name's character codes times 10, plus a geometry rank (1 for
        /// BLK, 2 for PL, 3 when Utility.IsGeomPolyg is true, else 4), times 100, plus iViewOrder.
        /// For map "AB" (65+66=131), a PL source and view order 5: 131*10=1310, +2=1312,
        /// *100=131200, +5=131205. Layers thus group by map, then rank, then view order; a view
        /// order of 100 or more carries into the rank digit, and map names with equal character
        /// sums share one group.
        /// </summary>
        int AssignValue(LorraLinLayer layer){
            string mapName = layer.sMap;
            int val = 0;
            for (int j = 0; j < mapName.Length; ++j)
                val += mapName[j];
            val *= 10;

            if (layer.Source.sGeomType == "BLK") ++val;
            else if (layer.Source.sGeomType == "PL")  val += 2;
            else if (Utility.IsGeomPolyg(layer.Source)) val += 3;
            else val += 4;
            val *=100;
            val += layer.iViewOrder;
            return val;
        }
        /// <summary>
        /// The sign of the difference of the two sort values sets the order used by both sort
        /// calls.
        /// </summary>
        int CompareLorraLinLayers(LorraLinLayer x, LorraLinLayer y){
            return AssignValue(x) - AssignValue(y);
        }
        /// <summary>
        /// Walks every map of the working AutoCAD Map database and stores each layer's index within
        /// its map in iViewOrder; layers that match no layer definition keep their previous value.
        /// </summary>
        public void RefreshViewOrder(){
            Autodesk.Gis.Map.Platform.AcMapMapManagementService pService = Autodesk.Gis.Map.Platform.AcMapMapManagementService.GetInstance(Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase);
		    Autodesk.Gis.Map.Platform.AcMapMapCollection mapCollection = pService.GetMaps();
		    for (int i=0;i<mapCollection.Count;i++){
		        OSGeo.MapGuide.MgLayerCollection layers = mapCollection[i].GetLayers();
		        for(int j=0;j<layers.Count;j++){
		            // Matches the layer definition's resource ID string against the identifier
		            // that GetLayerByResourceID builds for each stored layer.
		            LorraLinLayer layer = GetLayerByResourceID(layers[j].GetLayerDefinition().ToString());
		            if(layer!=null){
		                layer.iViewOrder = j;
		            }
		        }
		    }
		    // Re-sorting is needed because AssignValue depends on the iViewOrder values just
		    // written.
		    m_Layers.Sort(CompareLorraLinLayers);
		}

           
        /// <summary>
        /// Exports the named map's layers, minus those whose source code appears in invalidLayers;
        /// with a null invalidLayers every layer of the map is exported, in collection sort order.
        /// </summary>
        public void PublishMap(string user, string password, double minX, double minY, double maxX, double maxY, string projectPath, string mapName, string[] invalidLayers)
        {
            List<LorraLinLayer> layers = GetLayersByMap(mapName);
            if (invalidLayers != null)
            {
                
                // Copies the codes without duplicates before filtering.
                List<String> invalidLayerSet = new List<string>();
                foreach (string ss in invalidLayers)
                {
                    if (!invalidLayerSet.Contains(ss))
                    {
                        invalidLayerSet.Add(ss);
                    }
                }

                // Walks backwards so RemoveAt does not shift the elements still to be checked.
                for (int i = layers.Count - 1; i >= 0; --i)
                {
                    if (invalidLayerSet.Contains(layers[i].Source.sCode))
                    {
                        layers.RemoveAt(i);
                    }
                }
            }

            m_MapServerExporter.MSExporter(user, password, minX, minY, maxX, maxY, projectPath, mapName, layers);
        }
        
        
        

    }
}
