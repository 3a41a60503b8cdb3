/*
 * Collects CAD vertices, each tagged with a ring id and a parent ring id, and turns them into a
 * MapGuide point, line string, polygon or multipolygon according to tipo. Callers run Init with a
 * geometry code, feed vertices through AddPoint, then call GetGeometry or GetGeometry3D, while
 * GetPoint and GetLength read the raw list back. For areas the ids group vertices into rings, and
 * the parent links decide whether a ring is a shell or a hole by alternating depth. The largest id
 * seen, num_contorni, sizes the ring table that each geometry call builds afresh.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using OSGeo.MapGuide;

//This Class Transform CAD Objectd in MgCad Objects;

namespace FDO_Com
{
    /// <summary>
    /// Geometry codes of a CADObject (tipo), the same numbers as the MapGuide geometry types:
    /// 1 point, 2 line, 3 polygon, 6 multipolygon.
    /// </summary>
    public static class CADGeomtryType
    {
        public const int PNT = 1, PL = 2, PG = 3, MPG = 6;
    }

    /// <summary>
    /// COM callers reach only the ICADObject members, since ClassInterfaceType.None generates no
    /// class interface.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
	[Guid("D72304DB-9C4A-4113-B689-A6EB97E31A32")]
    public class CADObject:ICADObject
    {
        /// <summary>
        /// Vertices in insertion order; within a ring this order is the ring's coordinate order.
        /// </summary>
        public List<point> points;
        public int tipo = -1;

        /// <summary>
        /// Highest ring id passed to AddPoint since the last Init; the ring table gets this many
        /// slots plus one.
        /// </summary>
        private int num_contorni;
        private contorno[] contorni;

        public struct point
        {
            public double x, y,z;
            public int id, parentId;
            public point( double x, double y, int id, int parentId)
            {
                this.x = x;
                this.y = y;
                this.z = 0;
                this.id = id;
                this.parentId = parentId;
            }
            public point(double x, double y,double z , int id, int parentId)
            {
                this.x = x;
                this.y = y;
                this.z = z;
                this.id = id;
                this.parentId = parentId;
            }
        }
        /// <summary>
        /// One ring: its vertices, its parent ring id (-1 for a top-level ring) and, for shells,
        /// the hole rings attached to it.
        /// </summary>
        protected class contorno
        {
            public int parentId;
            public MgCoordinateCollection content;
            public MgLinearRingCollection children;
            public contorno() 
            {
                this.content = new MgCoordinateCollection();
                this.children = new MgLinearRingCollection();
            }
        }
        public CADObject()
        {
            points = new List<point>();
        }
        /// <summary>
        /// Run before feeding a new object: it empties the vertex list and resets num_contorni,
        /// which would otherwise keep the previous object's largest id.
        /// </summary>
        public void Init(int type)
        {
            points.Clear();
            tipo = type;
            num_contorni = 0;
        }
        public int GetGeometryType(){
            return tipo;
        }
        /// <summary>
        /// Returns false only when tipo is below -1; otherwise the vertex is appended and
        /// num_contorni rises to id if id is larger.
        /// </summary>
        public bool AddPoint(double x, double y, int id, int parentId)
        {
            if ((tipo >= -1) || (tipo == CADGeomtryType.PNT && points.Count == 0))
            {
                points.Add(new point(x, y, id, parentId));
                if (id > num_contorni) num_contorni = id;
                return true;
            }
            else return false;
        }
        public bool AddPoint3D(double x, double y, double z, int id, int parentId)
        {
            return false;
        }
        public int GetLength()
        {
            return points.Count;
        }
        public int GetPoint(int num, ref double x, ref double y)
        {
            int id=0,parentId=0;
            return GetPoint(num, ref x, ref y ,ref id, ref parentId);
        }

        /// <summary>
        /// Returns 0 and fills the ref arguments when num is a valid index; for num at or past the
        /// end it returns -1 and leaves them unchanged, while a negative num makes the list indexer
        /// throw.
        /// </summary>
        public int GetPoint(int num, ref double x, ref double y,ref int id, ref int parentId)
        {
            if (num < points.Count)
            {
                point p = points[num];
                x = p.x;
                y = p.y;
                id = p.id;
                parentId = p.parentId;   
                return 0;
            }
            return -1;
        }
        /// <summary>
        /// A ring is a shell when its parent is -1 and otherwise the opposite of its parent, so
        /// depth alternates: ring 0 (parent -1) is a shell, ring 1 (parent 0) a hole, ring 2
        /// (parent 1) a shell again. Parent chains must reach -1 for the recursion to end.
        /// </summary>
        private bool CheckContornoEsterno(int id)
        {
            if (contorni[id].parentId == -1) 
                return true;
            else return !CheckContornoEsterno(contorni[id].parentId);
        }

        /// <summary>
        /// Other tipo values, including the -1 left before Init, give null.
        /// </summary>
        public string GetTypology()
        {
            string s = null;
            switch (tipo)
            {
                case CADGeomtryType.PNT:
                    s = "BLK";
                    break;
                case CADGeomtryType.PL:
                    s = "PL";
                    break;
                case CADGeomtryType.PG:
                case CADGeomtryType.MPG:
                    s = "MPG";
                    break;
            }
            return s;
        }

        public MgGeometry GetGeometry()
        {
            MgGeometryFactory factory = new MgGeometryFactory();
            MgGeometry g = null;
            MgCoordinateCollection cc = new MgCoordinateCollection();

            switch(tipo){
                case CADGeomtryType.PNT:
                    // Uses only the first vertex; an empty list throws.
                    g = factory.CreatePoint(factory.CreateCoordinateXY(points[0].x, points[0].y));
                    break;
                case CADGeomtryType.PL:
                    foreach(point p in points){
                        cc.Add(factory.CreateCoordinateXY(p.x, p.y));
                    }
                    if(cc.Count!=0)g = factory.CreateLineString(cc);
                    break;
                case CADGeomtryType.PG:
                case CADGeomtryType.MPG:          
                    // One slot per id from 0 to num_contorni; every vertex id must be non-negative
                    // to index it.
                    contorni = new contorno[num_contorni + 1];
                    for (int i = 0; i <= num_contorni; i++)
                        contorni[i] = new contorno();
                    foreach (point p in points){
                        // Every vertex writes its ring's parent, so the last vertex of a ring
                        // decides it.
                        contorni[p.id].parentId = p.parentId;
                        contorni[p.id].content.Add(factory.CreateCoordinateXY(p.x, p.y));
                    }
                    // Holes are attached to their parent's children before any polygon is built,
                    // since CreatePolygon takes the hole collection as it stands. Example: ring 0
                    // with parent -1 and ring 1 with parent 0 give one polygon with one hole.
                    for (int i = 0; i <= num_contorni; i++)
                    {
                        if (!CheckContornoEsterno(i))
                        {
                            MgLinearRing lr = factory.CreateLinearRing(contorni[i].content);
                            contorni[contorni[i].parentId].children.Add(lr);
                        }
                    }
                    MgPolygonCollection pc = new MgPolygonCollection();
                    for (int i = 0; i <= num_contorni; i++)
                    {
                        if (CheckContornoEsterno(i))
                        { 
                            MgLinearRing lr=factory.CreateLinearRing(contorni[i].content);
                            pc.Add(factory.CreatePolygon(lr,contorni[i].children));
                        }
                    }
                    // For PG only the first shell's polygon is returned; MPG keeps them all.
                    if (tipo == CADGeomtryType.MPG) g = factory.CreateMultiPolygon(pc);
                    else g = pc[0];
                    break;
            }
            return g;
        }

        /// <summary>
        /// Same steps as GetGeometry, but points and lines get z while polygon rings still take x
        /// and y only. Vertices added through AddPoint carry z = 0.
        /// </summary>
        public MgGeometry GetGeometry3D()
        {
            
            MgGeometryFactory factory = new MgGeometryFactory();
            MgGeometry g = null;
            MgCoordinateCollection cc = new MgCoordinateCollection();

            switch (tipo)
            {
                case CADGeomtryType.PNT:
                    g = factory.CreatePoint(factory.CreateCoordinateXYZ (points[0].x, points[0].y,points[0].z));
                    break;
                case CADGeomtryType.PL:
                    foreach (point p in points){
                        cc.Add(factory.CreateCoordinateXYZ(p.x, p.y,p.z));
                    }
                    if (cc.Count != 0) g = factory.CreateLineString(cc);
                    break;
                case CADGeomtryType.PG:
                case CADGeomtryType.MPG:
                    contorni = new contorno[num_contorni + 1];
                    for (int i = 0; i <= num_contorni; i++)
                        contorni[i] = new contorno();
                    foreach (point p in points)
                    {
                        contorni[p.id].parentId = p.parentId;
                        contorni[p.id].content.Add(factory.CreateCoordinateXY(p.x, p.y));
                    }
                    for (int i = 0; i <= num_contorni; i++)
                    {
                        if (!CheckContornoEsterno(i))
                        {
                            MgLinearRing lr = factory.CreateLinearRing(contorni[i].content);
                            contorni[contorni[i].parentId].children.Add(lr);
                        }
                    }
                    MgPolygonCollection pc = new MgPolygonCollection();
                    for (int i = 0; i <= num_contorni; i++)
                    {
                        if (CheckContornoEsterno(i))
                        {
                            MgLinearRing lr = factory.CreateLinearRing(contorni[i].content);
                            pc.Add(factory.CreatePolygon(lr, contorni[i].children));
                        }
                    }
                    if (tipo == CADGeomtryType.MPG) g = factory.CreateMultiPolygon(pc);
                    else g = pc[0];
                    break;
            }
            return g;
        }
    }
}
