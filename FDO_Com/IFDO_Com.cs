/*
 * Declares the COM dispatch interface of the main FDO bridge object. It is initialised with a
 * FeatureData registry and a connection string, then connects and disconnects single LorraLinLayer
 * entries, reads and writes their name, style XML and visibility, and works on features addressed
 * by an FDO class name and key. Many members return an int, and key, class or handle arrays come
 * back through ref parameters. Geometry goes in and out as CADObject instances, and queries such
 * as area, length or envelope return measurements of a single feature.
 */
using System;
using System.Runtime.InteropServices;
using OSGeo.FDO.Geometry;
using OSGeo.FDO.Connections;
using OSGeo.FDO.Common;
using OSGeo.FDO.Common.Xml;
using OSGeo.FDO.Schema;
namespace FDO_Com{
	[Guid("4BF9388E-E683-41b7-A1DB-6545C84825AB")]
    [ComVisible(true)]
    public interface IFDO_Com{
        [DispId(1)]
        void Init(FeatureData featureData, string connectionString);
        /// <summary>
        /// Second Init overload with its own DispId, taking four coordinates lX, lY, tX and tY in
        /// addition to the registry and connection string.
        /// </summary>
        [DispId(2)]
        void Init(FeatureData featureData, string connectionString, double lX, double lY, double tX, double tY);
        [DispId(3)]
        int Connect(LorraLinLayer layer);
        [DispId(4)]
        int Disconnect(LorraLinLayer layer, bool save);
        [DispId(5)]
        void CloseConnection();
        [DispId(6)]
        bool AddMap(string mapName);
        [DispId(7)]
        string GetLayerName(LorraLinLayer layer);
        [DispId(8)]
        int SetLayerName(LorraLinLayer layer,string layerName);
        [DispId(9)]
		string GetLayerXML(LorraLinLayer layer);
        [DispId(10)]
        int SetLayerXML(LorraLinLayer layer, string styleXML);
        [DispId(11)]
        int GetLayerVisible(LorraLinLayer layer);
        [DispId(12)]
        int SetLayerVisible(LorraLinLayer layer,bool visibility);
		[DispId(13)]
		int GetLayerFeatures(string FDO_Class, ref string[] FDO_Keys);
        [DispId(14)]
        bool CheckLayerFDO(string FDO_Class);
        [DispId(15)]
        int GetCheckedOutFeatures(LorraLinLayer record, ref string[] FDO_Keys);
        [DispId(16)]
        bool CheckStyleChanged(LorraLinLayer layer);
        [DispId(17)]
        int RefreshClass(string FDO_Class);
        [DispId(18)]
        int DiscardChanges(string FDO_Class);
        [DispId(19)]
        int SaveLayerState(LorraLinLayer layer);
        [DispId(20)]
        int CheckFeatureExistence(string FDO_Class, string FDO_KEY);
        [DispId(21)]
        int CheckFeatures(string FDO_Class, int num, ref string[] FDO_Keys);
		[DispId(22)]
		int InsertFeature(string FDO_Class, string FDO_KEY, CADObject feat, bool update);
		[DispId(23)]
        int RemoveFeature(string FDO_Class, string FDO_KEY);
		[DispId(24)]
		double GetHeight(string FDO_Class, string FDO_KEY);
		[DispId(25)]
		double GetWidth(string FDO_Class, string FDO_KEY);
		[DispId(26)]
		double GetDepth(string FDO_Class, string FDO_KEY);
		[DispId(27)]
		double GetArea(string FDO_Class, string FDO_KEY);
		[DispId(28)]
		double GetLength(string FDO_Class, string FDO_KEY);
		[DispId(29)]
		double GetPerimeter(string FDO_Class, string FDO_KEY);
		/// <summary>
		/// Returns success as a bool and the four envelope coordinates through its ref parameters.
		/// </summary>
		[DispId(30)]
		bool GetEnvelope(ref double lX, ref double lY, ref double tX, ref double tY, string FDO_Class, string FDO_KEY);
		[DispId(31)]
		string GetWKT(string FDO_Class, string FDO_KEY);
		[DispId(32)]
		int GetFeature(string FDO_Class, string FDO_KEY, ref CADObject selObj);
		[DispId(33)]
		FeatureData GetCurrentLayers(string mapName);
		[DispId(34)]
		int SelectObjects(ref long[] handleValues, ref string[] FDO_Classes, ref string[,] FDO_Keys, string promptMessage, bool askSingle);
		[DispId(35)]
		bool IsMapActive(string mapName);
		[DispId(36)]
		bool IsLayerActive(LorraLinLayer layer);
		/// <summary>
		/// Uses an out parameter for selObj, so callers need not initialise it, unlike the ref
		/// parameters elsewhere in this interface.
		/// </summary>
		[DispId(37)]
		int FeatureCheckout(string FDO_Class, string FDO_KEY, out long selObj);
		[DispId(38)]
		int FeatureUndoCheckout(string FDO_Class, string FDO_KEY);
		[DispId(39)]
		int FeatureCommit(string FDO_Class, string FDO_KEY);
		/// <summary>
		/// ptX and ptY are ref, so the point is passed in and its coordinates can be changed on
		/// return.
		/// </summary>
		[DispId(40)]
		int SplitPolyline(string FDO_Class, string FDO_KEY, string FDO_newKEY, ref double ptX, ref double ptY);
		[DispId(41)]
		int ClosestPointFromLine(string FDO_Class, string FDO_KEY, ref double ptX, ref double ptY, ref bool isEndPoint);
		[DispId(42)]
		int OrderPointsByLineFlow(string FDO_Class, string FDO_KEY, CADObject points);
		[DispId(43)]
		int GetReferenceSystems(ref string[] out_codes);
		[DispId(44)]
		int ExportToMapGuide(string serverUrl, string serverUser, string serverPass, string exportName, string bgColor, string refSystem);
		[DispId(45)]
		string GetBasicLayout(string msg);
		[DispId(46)]
		string GetFlexibleLayout(string expTemplate, string msg);

	}

}
