/*
 * Models plan segments of a polyline: straight lines and circular arcs, each with start and end
 * points and stations. Both kinds compute plan length and the 3D distance from a point by
 * projecting the point onto the segment. The elevation at the projected point is interpolated
 * linearly by the fraction of the segment travelled. A reversed flag swaps the ends, and for arcs
 * it also flips the turn direction, so Point1 is always the start in travel order. Extend grows a
 * boundary to cover a segment.
 */
using System;

namespace Brimeto.Notelib
{
    /// <summary>A plan segment of a polyline, with the stations of its ends.</summary>
    public abstract class SCS900PLineSegment
    {
        protected SCS900PLineSegment(NLLocation start, NLLocation end, double startStation, double endStation)
        {
            Point1 = start;
            Point2 = end;
            StartStation = startStation;
            EndStation = endStation;
        }

        public NLLocation Point1 { get; }

        public NLLocation Point2 { get; }

        public double StartStation { get; internal set; }

        public double EndStation { get; internal set; }

        /// <summary>The plan length.</summary>
        public abstract double Length { get; }

        /// <summary>The 3D distance from the point to the segment.</summary>
        public abstract double DistanceFrom(NLLocation loc);

        /// <summary>Extends the boundary by the segment's points, its plan extremes included.</summary>
        internal virtual NLBoundary Extend(NLBoundary boundary) => new NLBoundary(new NLBoundary(boundary, Point1), Point2);

        protected static double Distance3D(NLLocation a, NLLocation b)
        {
            // The elevation difference is counted only when both points have z; otherwise the
            // distance is planimetric. For example, (0,0,10) to (3,4,missing) gives 5.
            double dz = a.IsVerticalValid() && b.IsVerticalValid() ? b.z - a.z : 0.0;
            return Math.Sqrt(a.Inverse(b) * a.Inverse(b) + dz * dz);
        }
    }

    public class NLLineSegment : SCS900PLineSegment
    {
        /// <summary>
        /// reversed swaps the points only; the stations are passed on as given.
        /// </summary>
        public NLLineSegment(NLLocation p1, NLLocation p2, bool reversed, double startStation, double endStation)
            : base(reversed ? p2 : p1, reversed ? p1 : p2, startStation, endStation)
        {
        }

        public override double Length => Point1.Inverse(Point2);

        public override double DistanceFrom(NLLocation loc)
        {
            double dx = Point2.x - Point1.x, dy = Point2.y - Point1.y;
            double lengthSquared = dx * dx + dy * dy;
            // t is the projection's fraction along the segment, clamped to [0,1]; a zero-length
            // segment uses t = 0, which is Point1. For example, on (0,0)-(10,0) the point (4,3)
            // gives t = 0.4, a foot at (4,0) and a plan distance of 3.
            double t = lengthSquared == 0 ? 0 : Math.Clamp(((loc.x - Point1.x) * dx + (loc.y - Point1.y) * dy) / lengthSquared, 0, 1);
            // If either end lacks z, the foot point has no z and Distance3D then ignores height.
            double z = Point1.IsVerticalValid() && Point2.IsVerticalValid() ? Point1.z + t * (Point2.z - Point1.z) : NLConstants.MissingValue;
            return Distance3D(new NLLocation(Point1.x + t * dx, Point1.y + t * dy, z), loc);
        }
    }

    /// <summary>A circular arc from start to end around the centre, counter-clockwise (left) or clockwise.</summary>
    public class NLArcSegment : SCS900PLineSegment
    {
        private readonly NLLocation m_center;
        private readonly bool m_ccw;

        public NLArcSegment(NLLocation start, NLLocation center, NLLocation end, bool ccw, bool reversed, double startStation, double endStation)
            : base(reversed ? end : start, reversed ? start : end, startStation, endStation)
        {
            m_center = center;
            // Flipping the turn direction along with the ends keeps the same set of points on the
            // arc.
            m_ccw = reversed ? !ccw : ccw;
        }

        /// <summary>
        /// The radius is measured to Point1 only.
        /// </summary>
        public double Radius => m_center.Inverse(Point1);

        /// <summary>The angle swept from start to end, in radians (a whole turn when they meet).</summary>
        public double Sweep
        {
            get
            {
                m_center.Inverse(Point1, out double a1);
                m_center.Inverse(Point2, out double a2);
                double sweep = m_ccw ? a2 - a1 : a1 - a2;
                // Lifts the sweep into (0, 2π]. A counter-clockwise arc from angle π/2 to 0 gives
                // -π/2 and becomes 3π/2. Equal ends give 0 and become a full turn.
                while (sweep <= 1e-12)
                {
                    sweep += 2 * Math.PI;
                }
                return sweep;
            }
        }

        public override double Length => Radius * Sweep;

        public override double DistanceFrom(NLLocation loc)
        {
            // When the point's angle lies inside the arc, the nearest plan point is its radial
            // projection onto the circle.
            if (OnArc(loc))
            {
                NLLocation onArc = m_center.Traverse2D(Angle(loc), Radius);
                double from = m_ccw ? Angle(loc) - Angle(Point1) : Angle(Point1) - Angle(loc);
                // The angle travelled from Point1, wrapped to [0, 2π) and divided by Sweep, gives
                // the fraction used to interpolate elevation.
                double t = (from % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI) / Sweep;
                double z = Point1.IsVerticalValid() && Point2.IsVerticalValid() ? Point1.z + t * (Point2.z - Point1.z) : NLConstants.MissingValue;
                return Distance3D(new NLLocation(onArc.x, onArc.y, z), loc);
            }
            // Outside the arc's angle range, the nearer end point is used.
            return Math.Min(Distance3D(Point1, loc), Distance3D(Point2, loc));
        }

        internal override NLBoundary Extend(NLBoundary boundary)
        {
            boundary = base.Extend(boundary);
            // Adds the circle's points at 0, 90, 180 and 270 degrees that lie on the arc. A
            // counter-clockwise half circle of radius 5 from (5,0) to (-5,0) adds (0,5), which its
            // end points alone would miss.
            for (int quadrant = 0; quadrant < 4; quadrant++)
            {
                NLLocation extreme = m_center.Traverse2D(quadrant * Math.PI / 2, Radius);
                if (OnArc(extreme))
                {
                    boundary = new NLBoundary(boundary, extreme);
                }
            }
            return boundary;
        }

        private double Angle(NLLocation loc)
        {
            m_center.Inverse(loc, out double angle);
            return angle;
        }

        private bool OnArc(NLLocation loc)
        {
            double from = m_ccw ? Angle(loc) - Angle(Point1) : Angle(Point1) - Angle(loc);
            // C# % keeps the sign, so 2π is added before a second %. For example, -π/2 becomes
            // 3π/2.
            from = (from % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI);
            return from <= Sweep;
        }
    }
}
