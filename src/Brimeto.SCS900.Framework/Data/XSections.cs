using System;
using System.Collections.Generic;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Framework.Data
{
    /// <summary>The kinds of polylines and slopes a cross-section query asks for (bits; 0 asks for none).</summary>
    public static class QueryModeFlags
    {
        public const uint FillSlopes = 1;
        public const uint All = uint.MaxValue;
    }

    public enum ShapeOffsetType
    {
        /// <summary>Offset square to each segment.</summary>
        NormalOffset,

        /// <summary>Offset straight up (or down).</summary>
        Vertical,
    }

    public enum SlopeType
    {
        Cut,
        Fill,
        Conditional,
        Template,
        CoordinateGeometry,
        RoadwayDesign,
        CutFill,
    }

    /// <summary>The side of the alignment a slope goes to; the values are the side codes (0 left, 1 right).</summary>
    public enum SlopeDirectionType
    {
        Left = 0,
        Right = 1,
    }

    public enum CornerType
    {
        InCorner,
    }

    /// <summary>A corner of the slopes at a station.</summary>
    public class SlopeCorner
    {
    }

    /// <summary>
    /// The vertical plane of a cross-section. Its points: x = signed offset from the plane's centre along
    /// its plan direction (negative left, positive right of the alignment), y = elevation.
    /// </summary>
    public interface IXSectionPlane
    {
        bool MapPointOntoXSection(NLLocation mapLoc, out NLLocation xsLoc);
        bool MapXSectionPtOntoMap(NLLocation xsLoc, out NLLocation mapLoc);
    }

    /// <summary>
    /// A cross-section plane through a centre point, its plan direction in radians counter-clockwise from
    /// east. A plan point maps onto the plane by its distance along that direction (points off the plane
    /// are projected square onto it) and keeps its elevation; a plane point maps back by its offset and
    /// elevation.
    /// </summary>
    public class CPBasedXSectionPlane : IXSectionPlane
    {
        private readonly NLLocation m_center;
        private readonly double m_direction;

        public CPBasedXSectionPlane(NLLocation centerPoint, double planDirection, bool unused)
        {
            m_center = centerPoint;
            m_direction = planDirection;
        }

        public bool MapPointOntoXSection(NLLocation mapLoc, out NLLocation xsLoc)
        {
            xsLoc = NLLocation.GetInvalidLoc();
            if (!IsValid() || mapLoc == null || !mapLoc.IsValid())
            {
                return false;
            }
            double offset = (mapLoc.x - m_center.x) * Math.Cos(m_direction) + (mapLoc.y - m_center.y) * Math.Sin(m_direction);
            xsLoc = new NLLocation(offset, mapLoc.z);
            return true;
        }

        public bool MapXSectionPtOntoMap(NLLocation xsLoc, out NLLocation mapLoc)
        {
            mapLoc = NLLocation.GetInvalidLoc();
            if (!IsValid() || xsLoc == null || NLConstants.IsMissingValue(xsLoc.x))
            {
                return false;
            }
            NLLocation onPlan = m_center.Traverse2D(m_direction, xsLoc.x);
            mapLoc = new NLLocation(onPlan.x, onPlan.y, xsLoc.y);
            return true;
        }

        private bool IsValid() => m_center != null && m_center.IsValid() && !NLConstants.IsMissingValue(m_direction);
    }

    /// <summary>The point of a cross-section (plane coordinates) a slope starts from.</summary>
    public class HingePoint
    {
        public HingePoint(NLLocation xsLoc)
        {
            Location = xsLoc;
        }

        public NLLocation Location { get; }
    }

    /// <summary>A slope of a cross-section, leaving its hinge point to one side of the alignment.</summary>
    public interface IXSectionSlope
    {
        NLSmartString Name { get; }
        SlopeType SlopeType { get; }
        SlopeDirectionType SlopeDirection { get; }
        HingePoint HingePoint { get; }
        IXSectionSlope ComputeNewXSectionSlope(HingePoint hingePoint);
        bool IsLeftDirection();
    }

    public abstract class BasedXSectionSlope : IXSectionSlope
    {
        protected BasedXSectionSlope(NLSmartString name, HingePoint hingePoint, SlopeType slopeType, SlopeDirectionType slopeDirection, bool enable)
        {
            Name = name;
            HingePoint = hingePoint;
            SlopeType = slopeType;
            SlopeDirection = slopeDirection;
            Enable = enable;
        }

        public NLSmartString Name { get; }

        public SlopeType SlopeType { get; }

        public SlopeDirectionType SlopeDirection { get; }

        public HingePoint HingePoint { get; }

        /// <summary>Whether the cross-section shows the slope.</summary>
        public bool Enable { get; set; }

        /// <summary>The template's slope that this slope (of the cross-section's lines) stands for.</summary>
        public IXSectionSlope TemplateSlope { get; private set; }

        public void AttachTemplateSlope(IXSectionSlope templateSlope)
        {
            TemplateSlope = templateSlope;
        }

        /// <summary>The same slope from another hinge point.</summary>
        public abstract IXSectionSlope ComputeNewXSectionSlope(HingePoint hingePoint);

        public bool IsLeftDirection() => SlopeDirection == SlopeDirectionType.Left;
    }

    /// <summary>A slope of one grade (rise over run, away from the alignment).</summary>
    public class SingleNodeXSectionSlope : BasedXSectionSlope
    {
        public SingleNodeXSectionSlope(NLSmartString name, HingePoint hingePoint, double slope, SlopeType slopeType,
            SlopeDirectionType slopeDirection, bool enable = true)
            : base(name, hingePoint, slopeType, slopeDirection, enable)
        {
            Slope = slope;
        }

        public double Slope { get; }

        public override IXSectionSlope ComputeNewXSectionSlope(HingePoint hingePoint)
        {
            return new SingleNodeXSectionSlope(Name, hingePoint, Slope, SlopeType, SlopeDirection, Enable);
        }
    }

    /// <summary>A slope through several points (plane coordinates from the hinge), ending in its grade.</summary>
    public class MultiNodeXSectionSlope : BasedXSectionSlope
    {
        public MultiNodeXSectionSlope(NLSmartString name, HingePoint hingePoint, double slope, SlopeType slopeType,
            SlopeDirectionType slopeDirection, List<NLLocation> xsLocs, bool enable = true)
            : base(name, hingePoint, slopeType, slopeDirection, enable)
        {
            Slope = slope;
            Locations = xsLocs;
        }

        public double Slope { get; }

        public List<NLLocation> Locations { get; }

        public override IXSectionSlope ComputeNewXSectionSlope(HingePoint hingePoint)
        {
            return new MultiNodeXSectionSlope(Name, hingePoint, Slope, SlopeType, SlopeDirection, Locations, Enable);
        }
    }

    /// <summary>Slopes tried in the order they were added; the first that meets the ground applies.</summary>
    public class ConditionalXSectionSlope : BasedXSectionSlope
    {
        private readonly List<IXSectionSlope> m_slopes = new List<IXSectionSlope>();

        public ConditionalXSectionSlope(NLSmartString name, HingePoint hingePoint, SlopeType slopeType, SlopeDirectionType slopeDirection, bool enable)
            : base(name, hingePoint, slopeType, slopeDirection, enable)
        {
        }

        public IEnumerable<IXSectionSlope> Slopes => m_slopes;

        public void AddSlope(IXSectionSlope slope)
        {
            m_slopes.Add(slope);
        }

        public override IXSectionSlope ComputeNewXSectionSlope(HingePoint hingePoint)
        {
            ConditionalXSectionSlope moved = new ConditionalXSectionSlope(Name, hingePoint, SlopeType, SlopeDirection, Enable);
            m_slopes.ForEach(slope => moved.AddSlope(slope.ComputeNewXSectionSlope(hingePoint)));
            return moved;
        }
    }

    /// <summary>A fill slope and a cut slope from one hinge point: the one the ground asks for applies.</summary>
    public class CutFillXSectionSlope : BasedXSectionSlope
    {
        public CutFillXSectionSlope(IXSectionSlope fillSlope, IXSectionSlope cutSlope, NLSmartString name, HingePoint hingePoint,
            SlopeDirectionType slopeDirection)
            : base(name, hingePoint, SlopeType.CutFill, slopeDirection, true)
        {
            FillSlope = fillSlope;
            CutSlope = cutSlope;
        }

        public IXSectionSlope FillSlope { get; }

        public IXSectionSlope CutSlope { get; }

        public override IXSectionSlope ComputeNewXSectionSlope(HingePoint hingePoint)
        {
            return new CutFillXSectionSlope(FillSlope.ComputeNewXSectionSlope(hingePoint), CutSlope.ComputeNewXSectionSlope(hingePoint),
                Name, hingePoint, SlopeDirection) { Enable = Enable };
        }
    }

    /// <summary>A cross-section of a road at a station: its polylines and slopes in plan, and its plane.</summary>
    public interface IGCXSection
    {
        IXSectionPlane XSectionPlane { get; }
        IEnumerable<IGCPolyline> GetPolylines(uint segType = QueryModeFlags.All);
        IEnumerable<IGCPolyline> GetBasePolylines(uint segType);
        IEnumerable<IXSectionSlope> GetSlopes(uint segType);
        NLLocation GetCenterLineLocation();

        /// <summary>The point of the section at the offset (positive right), with its design elevation.</summary>
        NLLocation GetOffsetLoc(double offset);

    }
}
