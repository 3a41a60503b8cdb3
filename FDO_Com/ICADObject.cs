/*
 * Declares the COM dispatch interface of a geometry object that is filled point by point, each
 * point carrying an id and a parent id, and read back by index together with its geometry type.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;


namespace FDO_Com{
    [Guid("3EBFCAFD-646E-4250-AF68-65E809522917")]
    [ComVisible(true)]
    public interface ICADObject{
        [DispId(1)]
		void Init(int type);
        [DispId(2)]
		bool AddPoint(double x, double y, int id, int parentId);
        [DispId(3)]
		bool AddPoint3D(double x, double y, double z, int id, int parentId);
        [DispId(4)]
		int GetLength();
        [DispId(5)]
		int GetPoint(int num, ref double x, ref double y);
        [DispId(6)]
		int GetPoint(int num, ref double x, ref double y, ref int id, ref int parentId);
        [DispId(7)]
		int GetGeometryType();
    }
}
