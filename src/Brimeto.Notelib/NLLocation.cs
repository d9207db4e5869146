using System;

namespace Brimeto.Notelib
{
    /// <summary>
    /// An immutable point: x = easting, y = northing, z = elevation (or, in a cross-section plane,
    /// x = offset and y = elevation). A missing value is NLConstants.MissingValue.
    /// </summary>
    public class NLLocation : INLPointLocation
    {
        public readonly double x;
        public readonly double y;
        public readonly double z;

        public NLLocation() : this(0.0, 0.0, NLConstants.MissingValue)
        {
        }

        public NLLocation(double x, double y) : this(x, y, NLConstants.MissingValue)
        {
        }

        public NLLocation(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public NLLocation Location => this;

        public static NLLocation GetInvalidLoc()
        {
            return new NLLocation(NLConstants.MissingValue, NLConstants.MissingValue, NLConstants.MissingValue);
        }

        public bool IsValid() => !NLConstants.IsMissingValue(x) && !NLConstants.IsMissingValue(y);

        public bool IsVerticalValid() => !NLConstants.IsMissingValue(z);

        public bool Is3d() => IsValid() && IsVerticalValid();

        /// <summary>The planimetric (2D) distance to the other point.</summary>
        public double Inverse(NLLocation other)
        {
            return Math.Sqrt((other.x - x) * (other.x - x) + (other.y - y) * (other.y - y));
        }

        /// <summary>The 2D distance to the other point and its direction in radians, counter-clockwise from +x.</summary>
        public double Inverse(NLLocation other, out double angle)
        {
            angle = Math.Atan2(other.y - y, other.x - x);
            return Inverse(other);
        }

        /// <summary>The point at the distance along the direction (radians, counter-clockwise from +x); z is kept.</summary>
        public NLLocation Traverse2D(double angle, double distance)
        {
            return new NLLocation(x + distance * Math.Cos(angle), y + distance * Math.Sin(angle), z);
        }

        /// <summary>Moves the point by the distance along the 2D direction vector (dx, dy).</summary>
        public NLLocation Offset(double distance, double dx, double dy)
        {
            double length = Math.Sqrt(dx * dx + dy * dy);
            return new NLLocation(x + distance * dx / length, y + distance * dy / length, z);
        }

        public bool IsEqual2d(NLLocation other)
        {
            return NLMath.IsZeroDistance(x - other.x) && NLMath.IsZeroDistance(y - other.y);
        }

        public bool IsEqual(NLLocation other)
        {
            return IsEqual2d(other) && (IsVerticalValid() == other.IsVerticalValid())
                && (!IsVerticalValid() || NLMath.IsZeroDistance(z - other.z));
        }

        /// <summary>Scales every value that is not missing.</summary>
        public static NLLocation operator *(NLLocation loc, double factor)
        {
            return new NLLocation(Scale(loc.x, factor), Scale(loc.y, factor), Scale(loc.z, factor));
        }

        private static double Scale(double value, double factor)
        {
            return NLConstants.IsMissingValue(value) ? value : value * factor;
        }

        public override string ToString() => $"({x}, {y}, {z})";
    }

    /// <summary>A 2D box with the elevation range of the points it holds.</summary>
    public class NLBoundary
    {
        public NLLocation MinLoc { get; }
        public NLLocation MaxLoc { get; }

        public NLBoundary(NLLocation a, NLLocation b) : this(a, b, true)
        {
        }

        /// <summary>From two corners in any order; without normalize, a and b are kept as the min and max corners.</summary>
        public NLBoundary(NLLocation a, NLLocation b, bool normalize)
        {
            MinLoc = normalize ? new NLLocation(Math.Min(a.x, b.x), Math.Min(a.y, b.y), MinZ(a.z, b.z)) : a;
            MaxLoc = normalize ? new NLLocation(Math.Max(a.x, b.x), Math.Max(a.y, b.y), MaxZ(a.z, b.z)) : b;
        }

        public NLBoundary(NLBoundary boundary, NLLocation add) : this(new NLBoundary(boundary.MinLoc, add).MinLoc, new NLBoundary(boundary.MaxLoc, add).MaxLoc)
        {
        }

        public bool PointWithinBoundary2D(NLLocation loc)
        {
            return loc.x >= MinLoc.x && loc.x <= MaxLoc.x && loc.y >= MinLoc.y && loc.y <= MaxLoc.y;
        }

        private static double MinZ(double a, double b) => NLConstants.IsMissingValue(a) ? b : NLConstants.IsMissingValue(b) ? a : Math.Min(a, b);

        private static double MaxZ(double a, double b) => NLConstants.IsMissingValue(a) ? b : NLConstants.IsMissingValue(b) ? a : Math.Max(a, b);
    }

    /// <summary>A 2D box that grows with the points added to it; empty until the first.</summary>
    public class NLExtents
    {
        public double Left { get; private set; } = double.MaxValue;
        public double Right { get; private set; } = double.MinValue;
        public double Bottom { get; private set; } = double.MaxValue;
        public double Top { get; private set; } = double.MinValue;

        public void AddPoint(NLLocation loc)
        {
            if (loc == null || !loc.IsValid())
            {
                return;
            }
            Left = Math.Min(Left, loc.x);
            Right = Math.Max(Right, loc.x);
            Bottom = Math.Min(Bottom, loc.y);
            Top = Math.Max(Top, loc.y);
        }

        public void UnionExtents(NLExtents other)
        {
            Left = Math.Min(Left, other.Left);
            Right = Math.Max(Right, other.Right);
            Bottom = Math.Min(Bottom, other.Bottom);
            Top = Math.Max(Top, other.Top);
        }

        public NLExtents Clone() => (NLExtents)MemberwiseClone();
    }
}
