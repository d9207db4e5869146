// Stand-in for the maker's native road engine (P3EngVcAPI): the value types of its API. The engine
// itself keeps everything in memory behind int handles (the other P3EngVcAPI.*.cs files).
using System;

namespace Brimeto.SCS900.Data.ProData.P3EngVcAPIContants
{
    public struct tmPOINT3D
    {
        public double x;
        public double y;
        public double z;
    }

    /// <summary>A control point: plan x = easting, y = northing; profile x = station, y = elevation.</summary>
    public struct tmPOINT
    {
        public double x;
        public double y;
    }

    /// <summary>The direction flag of a polyline record's header; the engine keeps it as given.</summary>
    public enum tpDIRECTION
    {
        Forward = 0,
        Reverse = 1,
    }

    /// <summary>Record kinds (informational: TM_PutRecName keeps the name whatever the kind).</summary>
    public enum tmREC
    {
        REC_HAL = 81,
        REC_VAL = 82,
    }
}

namespace Brimeto.SCS900.Data.ProData
{
    /// <summary>Return codes of the engine.</summary>
    public enum ReturnCode
    {
        NormalReturn = 0,
        Failed = 1,
    }

    /// <summary>Managed snapshots of polyseg data (TMO_Marshal*, PSEG_*).</summary>
    public static class PolysegAPIConstants
    {
        /// <summary>A polyseg: its first and last node (0 = none) and its node count.</summary>
        public class POLYSEG_HEADER
        {
            public int first;
            public int last;
            public int n;
        }

        /// <summary>A node: its point and running station (TM units), its neighbours, and its source node (xref).</summary>
        public class POLYSEG_NODE
        {
            public double station;
            public GeoAPI.DPT3D point;
            public int prev;
            public int next;
            public IntPtr xref;
        }

        /// <summary>
        /// The segment from a node to the next: segType 2 line, 3 arc, 4 spiral, 5 vertical parabola
        /// (1 = none); lr +1 right, -1 left; lc length; r1, r2 radii at its start and end (0 = tangent).
        /// </summary>
        public struct POLYSEG_SEGMENT
        {
            public int segType;
            public GeoAPI.DPT2D pt1;
            public GeoAPI.DPT2D pt2;
            public int lr;
            public double lc;
            public double r1;
            public double r2;
        }
    }
}

namespace Brimeto.SCS900.ProData.IPC.Shared
{
    /// <summary>A point the engine hands over, in meters: map coordinates, station, name (NUL-ended bytes), usage (0 = design).</summary>
    public class PRO_POINT
    {
        public double X;
        public double Y;
        public double Z;
        public double Station;
        public byte[] Name;
        public int Usage;
        public bool TieToGround;
    }

    /// <summary>A chord of a plan alignment (TMO_GetPolyline).</summary>
    public class PRO_SEGMENT
    {
        public PRO_POINT Point1 = new PRO_POINT();
        public PRO_POINT Point2 = new PRO_POINT();
    }

    /// <summary>
    /// A polyline of a cross-section (TMO_GetXSection): its first point, its roadway, side (0 left,
    /// 1 right), template and SIT indexes, usage (0 design surface, 1 cut, 2 fill, 3 template slope) and
    /// name; its other points are the Point2 of its segments.
    /// </summary>
    public class PRO_XSECTION_POLYLINE
    {
        public PRO_POINT FirstPoint = new PRO_POINT();
        public int RoadwayID;
        public int Side;
        public int TemplateIndex;
        public int SITIndex;
        public int Usage;
        public byte[] Name;
    }

    public class PRO_XSECTION_SEGMENT
    {
        public PRO_POINT Point2 = new PRO_POINT();
    }
}
