using Brimeto.Notelib;

namespace Brimeto.SCS900.Framework.Data
{
    /// <summary>A point of an alignment and its station. Compared by reference (a dictionary key).</summary>
    public class StationPoint
    {
        public StationPoint(NLLocation point, double station)
        {
            Point = point;
            Station = station;
        }

        /// <summary>No station: an invalid point at the missing station.</summary>
        public static readonly StationPoint InvalidStationPoint = new StationPoint(NLLocation.GetInvalidLoc(), NLConstants.MissingValue);

        public NLLocation Point { get; }

        public double Station { get; }

        public override string ToString() => $"{Station} {Point}";
    }

    public enum AlignmentPointType
    {
        /// <summary>A node of the alignment's geometry.</summary>
        Point,

        /// <summary>A point of curvature (a curve begins) and of tangency (it ends).</summary>
        PC,
        PT,

        /// <summary>A template station of the road.</summary>
        RoadAlignment,

        /// <summary>A node of the plan alignment read from a road design, and a point of its vertical alignment.</summary>
        ALIGNMENT_POINT_TYPE_RADIUS,
        ALIGNMENT_POINT_TYPE_SECANT,
    }
}
