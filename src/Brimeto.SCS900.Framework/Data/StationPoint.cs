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

        public NLLocation Point { get; }

        public double Station { get; }

        public override string ToString() => $"{Station} {Point}";
    }

    public enum AlignmentPointType
    {
        /// <summary>A node of the alignment's geometry.</summary>
        Point,
    }
}
