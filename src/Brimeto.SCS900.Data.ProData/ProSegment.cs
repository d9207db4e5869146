/*
 * A segment between two ProPoints. Its start and end stations come from the endpoints, and its
 * distance is measured on a line segment built from the endpoint locations. Length and
 * FinalAzimuth are obsolete and return MissingValue. SegmentColor stays Color.Empty because
 * nothing here assigns it.
 */
namespace Brimeto.SCS900.Data.ProData
{
    using System;
    using System.Drawing;
    using Brimeto.Notelib;
    using Brimeto.SCS900.Framework.Data;

    public class ProSegment : IGCSegment
    {
        private readonly ProPoint point1;
        private readonly ProPoint point2;
        private Color segmentColor = Color.Empty;

        public IGCPoint Point1 => this.point1;

        public IGCPoint Point2 => this.point2;

        public ProPoint ProPoint1 => this.point1;

        public ProPoint ProPoint2 => this.point2;

        [Obsolete]
        public double Length => NLConstants.MissingValue;

        [Obsolete]
        public double FinalAzimuth => NLConstants.MissingValue;

        public virtual SegmentType Type => SegmentType.LineSegment;

        /// <summary>
        /// Both endpoints must be non-null; the station reads go straight through to them.
        /// </summary>
        public double StartStation => this.point1.Station;

        public double EndStation => this.point2.Station;

        public ProSegment(ProPoint proPoint1, ProPoint proPoint2)
        {
            this.point1 = proPoint1;
            this.point2 = proPoint2;
        }

        public virtual double DistanceFrom(NLLocation loc)
        {
            // A new line segment is built on every call from the endpoints' current locations, so
            // nothing is cached between calls.
            SCS900PLineSegment segment = new NLLineSegment(this.point1.Location, this.point2.Location, false, 0.0, 0.0);
            return segment.DistanceFrom(loc);
        }

        public Color SegmentColor => this.segmentColor;
    }
}
