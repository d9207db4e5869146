namespace Brimeto.SCS900.Framework.Data
{
    /// <summary>A row of a keyed-in vertical alignment (VAL) table: stations and elevations in meters.</summary>
    public interface IValElement
    {
        ValElementType Type { get; }
    }

    public enum ValElementType
    {
        ElementPOB,
        ElementCurveRadiusBegin,
        ElementPC,
        ElementVPIElevation,
        ElementVPIStation,
        ElementEmpty,
    }

    /// <summary>The field of a VAL element that an error is about.</summary>
    public enum ValElementData
    {
        ValCurveRadiusBegin,
        ValCurveLength,
        ValStation,
        ValAsymParabolaApproachCurveLength,
        ValAsymParabolaDepartureCurveLength,
    }

    /// <summary>How symmetric parabolas are keyed in; the value goes in bits 2-3 of the road's project variable.</summary>
    public enum ValSymParabolaMethods
    {
        VAL_SYM_PARA_METHOD_LENGTH = 0,
        VAL_SYM_PARA_METHOD_RADIUS = 4,
    }

    /// <summary>A VAL element at a vertical point of intersection.</summary>
    public abstract class ValPIBasedElement : IValElement
    {
        protected ValPIBasedElement(double station, double elevation)
        {
            Station = station;
            Elevation = elevation;
        }

        public abstract ValElementType Type { get; }

        public double Station { get; }

        public double Elevation { get; }
    }

    public class ValPOBElement : ValPIBasedElement
    {
        public ValPOBElement(double station, double elevation) : base(station, elevation)
        {
        }

        public override ValElementType Type => ValElementType.ElementPOB;
    }

    /// <summary>A change of grade without a curve (and the end point).</summary>
    public class ValPIGradeBreak : ValPIBasedElement
    {
        public ValPIGradeBreak(double station, double elevation) : base(station, elevation)
        {
        }

        public override ValElementType Type => ValElementType.ElementPC;
    }

    /// <summary>A circular vertical curve.</summary>
    public class ValPIArc : ValPIBasedElement
    {
        public ValPIArc(double station, double elevation, double radius) : base(station, elevation)
        {
            Radius = radius;
        }

        public override ValElementType Type => ValElementType.ElementCurveRadiusBegin;

        public double Radius { get; }
    }

    public class ValPISymParabolaWithLength : ValPIBasedElement
    {
        public ValPISymParabolaWithLength(double station, double elevation, double length) : base(station, elevation)
        {
            Length = length;
        }

        public override ValElementType Type => ValElementType.ElementVPIElevation;

        public double Length { get; }
    }

    /// <summary>A symmetric parabola given by its radius: length = radius * |grade change|.</summary>
    public class ValPISymParabolaWithRadius : ValPIBasedElement
    {
        public ValPISymParabolaWithRadius(double station, double elevation, double radius) : base(station, elevation)
        {
            Radius = radius;
        }

        public override ValElementType Type => ValElementType.ElementVPIElevation;

        public double Radius { get; }
    }

    /// <summary>A parabola with unequal approach and departure lengths.</summary>
    public class ValPIAsymParabola : ValPIBasedElement
    {
        public ValPIAsymParabola(double station, double elevation, double approachCurveLength, double departureCurveLength)
            : base(station, elevation)
        {
            ApproachCurveLength = approachCurveLength;
            DepartureCurveLength = departureCurveLength;
        }

        public override ValElementType Type => ValElementType.ElementVPIElevation;

        public double ApproachCurveLength { get; }

        public double DepartureCurveLength { get; }
    }

    /// <summary>The blank row at the end of a table.</summary>
    public class ValEmptyElement : IValElement
    {
        public ValElementType Type => ValElementType.ElementEmpty;
    }
}
