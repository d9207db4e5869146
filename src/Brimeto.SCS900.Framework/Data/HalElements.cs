using Brimeto.Notelib;

namespace Brimeto.SCS900.Framework.Data
{
    /// <summary>
    /// A row of a keyed-in horizontal alignment (HAL) table. Values are in meters. The segments' NorthAzimuth
    /// holds a direction in radians counter-clockwise from east (pi/2 - the north azimuth); missing
    /// (-9.99e27) means the element continues from the end of the previous one.
    /// </summary>
    public interface IHalElement
    {
        HalElementType Type { get; }
    }

    public enum HalElementType
    {
        PIPOB,
        PIArc,
        PIPts,
        PISpiral,
        PIEmpty,
        SegmentLine,
        SegmentArc,
        SegmentSpiralIn,
        SegmentSpiralOut,
        SegmentCombiningSpiral,
    }

    /// <summary>The field of a HAL element that an error is about.</summary>
    public enum HalElementData
    {
        Radius,
    }

    /// <summary>The side a curve turns to; the two spellings are the same values.</summary>
    public enum CurveDirection
    {
        Left = -1,
        Right = 1,
        CURVE_DIRECTION_LEFT = Left,
        CURVE_DIRECTION_RIGHT = Right,
    }

    /// <summary>How a HAL is keyed in; the value goes in the low two bits of the road's project variable.</summary>
    public enum HalSegmentEntryMethods
    {
        HAL_SEGMENT_ENTRY_METHOD_SEGS = 0,
        HAL_SEGMENT_ENTRY_METHOD_PI = 1,
    }

    /// <summary>A HAL element keyed in as a segment from the end of the previous one.</summary>
    public abstract class HalSegment : IHalElement
    {
        protected HalSegment(double northAzimuth, double length)
        {
            NorthAzimuth = northAzimuth;
            Length = length;
        }

        public abstract HalElementType Type { get; }

        public double NorthAzimuth { get; }

        public double Length { get; }

        /// <summary>The direction taken from the previous element when NorthAzimuth is missing.</summary>
        public double CalculatedAzimuth { get; private set; } = NLConstants.MissingValue;

        /// <summary>The end point, learnt when the alignment is built.</summary>
        public double Northing { get; private set; } = NLConstants.MissingValue;

        public double Easting { get; private set; } = NLConstants.MissingValue;

        public void UseCalculatedAzimuth(double northAzimuth)
        {
            CalculatedAzimuth = northAzimuth;
        }

        public void SetNorthEast(double northing, double easting)
        {
            Northing = northing;
            Easting = easting;
        }
    }

    public class HalSegmentLine : HalSegment
    {
        public HalSegmentLine(double northAzimuth, double length) : base(northAzimuth, length)
        {
        }

        public override HalElementType Type => HalElementType.SegmentLine;
    }

    /// <summary>A segment that curves: an arc, or a spiral to or from an arc of this radius.</summary>
    public abstract class HalSegmentCurve : HalSegment
    {
        protected HalSegmentCurve(double northAzimuth, double length, double radius, CurveDirection direction)
            : base(northAzimuth, length)
        {
            Radius = radius;
            Direction = direction;
        }

        public double Radius { get; }

        public CurveDirection Direction { get; }
    }

    public class HalSegmentArc : HalSegmentCurve
    {
        public HalSegmentArc(double northAzimuth, double length, double radius, CurveDirection direction)
            : base(northAzimuth, length, radius, direction)
        {
        }

        public override HalElementType Type => HalElementType.SegmentArc;
    }

    /// <summary>A spiral from the tangent into an arc of the radius.</summary>
    public class HalSegmentSpiralIn : HalSegmentCurve
    {
        public HalSegmentSpiralIn(double northAzimuth, double length, double endRadius, CurveDirection direction)
            : base(northAzimuth, length, endRadius, direction)
        {
        }

        public override HalElementType Type => HalElementType.SegmentSpiralIn;
    }

    /// <summary>A spiral from an arc of the radius out to the tangent.</summary>
    public class HalSegmentSpiralOut : HalSegmentCurve
    {
        public HalSegmentSpiralOut(double northAzimuth, double length, double startRadius, CurveDirection direction)
            : base(northAzimuth, length, startRadius, direction)
        {
        }

        public override HalElementType Type => HalElementType.SegmentSpiralOut;
    }

    /// <summary>A spiral between the arc before it and the arc after it (or the tangent when none follows).</summary>
    public class HalSegmentCombiningSpiral : HalSegment
    {
        public HalSegmentCombiningSpiral(double northAzimuth, double length) : base(northAzimuth, length)
        {
        }

        public override HalElementType Type => HalElementType.SegmentCombiningSpiral;
    }

    /// <summary>A HAL element keyed in as a point of intersection (PI).</summary>
    public abstract class HalPIBasedElement : IHalElement
    {
        protected HalPIBasedElement(double northing, double easting)
        {
            Northing = northing;
            Easting = easting;
        }

        public abstract HalElementType Type { get; }

        public double Northing { get; }

        public double Easting { get; }
    }

    /// <summary>The point of beginning, in both kinds of table.</summary>
    public class HalPOBElement : HalPIBasedElement
    {
        public HalPOBElement(double station, double northing, double easting) : base(northing, easting)
        {
            Station = station;
        }

        public override HalElementType Type => HalElementType.PIPOB;

        public double Station { get; }
    }

    /// <summary>A PI without a curve (and the end point).</summary>
    public class HalPILine : HalPIBasedElement
    {
        public HalPILine(double northing, double easting) : base(northing, easting)
        {
        }

        public override HalElementType Type => HalElementType.PIPts;
    }

    public class HalPIArc : HalPIBasedElement
    {
        public HalPIArc(double northing, double easting, double radius) : base(northing, easting)
        {
            Radius = radius;
        }

        public override HalElementType Type => HalElementType.PIArc;

        public double Radius { get; }
    }

    /// <summary>A PI with a spiral, an arc and a spiral.</summary>
    public class HalPISpiral : HalPIBasedElement
    {
        public HalPISpiral(double northing, double easting, double radius, double spiralIn, double spiralOut)
            : base(northing, easting)
        {
            Radius = radius;
            SpiralIn = spiralIn;
            SpiralOut = spiralOut;
        }

        public override HalElementType Type => HalElementType.PISpiral;

        public double Radius { get; }

        public double SpiralIn { get; }

        public double SpiralOut { get; }
    }

    /// <summary>The blank row at the end of a table.</summary>
    public class HalEmptyElement : IHalElement
    {
        public HalElementType Type => HalElementType.PIEmpty;
    }
}
