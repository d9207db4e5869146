using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Brimeto.Notelib;

using Brimeto.SCS900.Framework.Data;
using Param = Brimeto.SCS900.Framework.WorkflowArgs;

namespace Brimeto.SCS900.Data.ProData
{
    /// <summary>
    /// A polyline in a pro file.
    /// </summary>
    public class ProPolyline : ProBaseShapeObject, IEquatable<IGCShapeObject>, IGCPolyline
    {
        /// <summary>
        /// All the segments that are a part of this polyline.
        /// </summary>
        protected List<ProSegment> m_segments;

        /// <summary>
        /// An overall boundary for the polyline.
        /// </summary>
        protected NLBoundary m_boundary;

        /// <summary>
        /// Station at the Point of BEGINNING (POB).
        /// </summary>
        protected double m_dStationOrigin = NLConstants.MissingValue;

        /// <summary>
        /// Created with reference to the document that contains it.
        /// </summary>
        /// <param name="ownerDocument"></param>
        public ProPolyline(ProDocument ownerDocument) : base(ownerDocument)
        {
            // The boundary stays null until the first segment is added.
            m_segments = new List<ProSegment>();
            m_boundary = null;
        }

        /// <summary>
        /// The type of polyline represented by this instance.
        /// </summary>
        public PolylineType Type
        {
            get
            {
                return PolylineType.OTHER;
            }
        }

        /// <summary>
        /// Adds a segment to the end of the polyline.  Boundary updated automatically.
        /// </summary>
        /// <param name="segment">Segment to add.</param>
        public void AddSegment(IGCSegment segment)
        {
            // Segments must be chained, so that each Point1 equals the previous Point2.
            m_segments.Add(segment as ProSegment);

            if (m_boundary == null)
            {
                // The first segment seeds the boundary with both of its endpoints.
                m_boundary = new NLBoundary(segment.Point1.Location, segment.Point2.Location);
            }
            else if (!m_boundary.PointWithinBoundary2D(segment.Point2.Location))
            {
                // Later segments only extend the boundary by their end point, which relies on the
                // chaining rule above.
                m_boundary = new NLBoundary(m_boundary, segment.Point2.Location);
            }
        }

        /// <summary>
        /// Always SourceFileType.PROFILE;
        /// </summary>
        public SourceFileType FileType
        {
            get
            {
                return SourceFileType.PROFILE;
            }
        }

        /// <summary>
        /// The distance from the specified location to this object.
        /// </summary>
        /// <param name="loc">A location in space.</param>
        /// <returns>The distance in 3D.</returns>
        public override double DistanceFrom(NLLocation loc)
        {
            // A polyline with no segments reports Double.MaxValue.
            double distanceFromMember = Double.MaxValue;

            foreach (ProSegment segment in m_segments)
            {
                distanceFromMember = Math.Min(distanceFromMember, segment.DistanceFrom(loc));
            }
            return distanceFromMember;
        }

        /// <summary>
        /// Gets a particular attribute associated with this object.  If that attribute is not
        /// defined, returns null.
        /// </summary>
        public override object this[ShapeAttribute attribute]
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// All the attributes set for this point, mapped to their keys.
        /// </summary>
        public override IShapeAttributeMap this[params ShapeAttribute[] atttributes]
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Pro polylines are never reversed.
        /// </summary>
        public bool IsReversed
        {
            get { return false; }
        }

        public bool IsSameObjectForSelection(IGCPolyline other)
        {
            // Selection identity is the same as shape-object equality.
            return this.Equals((IGCShapeObject)other);
        }

        /// <summary>
        /// Visible when roadways are shown on the map.
        /// </summary>
        public override bool IsVisible()
        {
            return Param.MapOptionArgs.ShowRoadway.BoolValue;
        }

        /// <summary>
        /// An encompassing boundary for this polyline.
        /// </summary>
        public override NLBoundary Boundary
        {
            get
            {
                return m_boundary;
            }
        }

        /// <summary>
        /// The number of points in this polyline.
        /// </summary>
        public int PointCount
        {
            get
            {
                // Chained segments share endpoints. For example, 3 segments give 4 points, and 0
                // segments give 0 points.
                return m_segments.Count == 0 ? 0 : m_segments.Count + 1;
            }
        }

        /// <summary>
        /// Gets the segment at the given index, or returns null if index is out of range.
        /// </summary>
        /// <param name="index"></param>
        public IGCSegment GetSegment(int index)
        {
            if (index < 0 || index > SegmentCount - 1)
            {
                return null;
            }
            else
            {
                return m_segments[index];
            }
        }

        /// <summary>
        /// The number of segments in this polyline.
        /// </summary>
        public int SegmentCount
        {
            get
            {
                return m_segments.Count;
            }
        }

        /// <summary>
        /// The number of vertical segments in this polyline.
        /// </summary>
        public int VerticalSegCount
        {
            get { return 0; }
        }

        /// <summary>
        /// True if the first and last points of the polyline coincide in 2D.
        /// </summary>
        public bool Closed
        {
            get 
            {
                // At least 3 segments are needed to enclose an area, so anything shorter is never
                // closed.
                if (m_segments.Count < 3)
                {
                    return false;
                }
                
                IGCSegment firstSeg = m_segments[0];
                IGCSegment lastSeg = m_segments[m_segments.Count - 1];

                return firstSeg.Point1.Location.IsEqual2d(lastSeg.Point2.Location);
            }
        }

        /// <summary>
        /// RemoveAt throws ArgumentOutOfRangeException for a bad index. The boundary is rebuilt in
        /// the same way as AddSegment, and becomes null when no segments remain.
        /// </summary>
        public void RemoveSegmentAt(int at)
        {
            m_segments.RemoveAt(at);
            m_boundary = null;
            foreach (ProSegment segment in m_segments)
            {
                m_boundary = m_boundary == null ? new NLBoundary(segment.Point1.Location, segment.Point2.Location) : new NLBoundary(m_boundary, segment.Point2.Location);
            }
        }

        /// <summary>
        /// Index i maps to segment i's start point, and the last index maps to the last segment's
        /// end point. With 3 segments, indexes 0–2 give Point1 of segments 0–2 and index 3 gives
        /// Point2 of segment 2.
        /// </summary>
        internal ProPoint GetProPoint(int i)
        {
            if (i < 0 || i > PointCount - 1)
            {
                return null;
            }
            else if (i <= SegmentCount - 1)
            {
                return m_segments[i].ProPoint1;
            }
            else
            {
                return m_segments[i - 1].ProPoint2;
            }
        }

        public IGCPoint GetPoint(int index)
        {
            return GetProPoint(index);
        }

        /// <summary>
        /// The number of visible points in this polyline.
        /// </summary>
        public int GetVisiblePointCount()
        {
            int visibleCount = 0;
            for (int i = 0; i < PointCount; i++)
            {
                if (((IGCShapeObject)GetPoint(i)).IsVisible())
                {
                    visibleCount++;
                }
            }
            return visibleCount;
        }

        /// <summary>
        /// The index of the visible point that stands among this polyline's visible points where the point
        /// at the index of the other polyline stands among its own, or -1.
        /// </summary>
        public int GetVisiblePointIndex(ProPolyline other, int index)
        {
            // Only points before index in other are counted. For example, if other's visible
            // points are at 0 and 2 and index is 3, the result is the index of this polyline's
            // third visible point.
            int visibleBefore = 0;
            for (int i = 0; i < index; i++)
            {
                if (((IGCShapeObject)other.GetPoint(i)).IsVisible())
                {
                    visibleBefore++;
                }
            }
            for (int i = 0; i < PointCount; i++)
            {
                // The post-decrement counts down through the visible points and matches the one
                // reached when the count hits zero. -1 is returned when this polyline has too few
                // visible points.
                if (((IGCShapeObject)GetPoint(i)).IsVisible() && visibleBefore-- == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The first station of the polyline.  All other stations are offsets from this one.
        /// </summary>
        public double StationOrigin
        {
            get
            {
                // Order of precedence: the value set explicitly, then the first segment's start
                // station, then 0 for an empty polyline.
                if (NLConstants.IsMissingValue(m_dStationOrigin) && m_segments.Count > 0)
                {
                    return m_segments[0].StartStation;
                }
                else if (NLConstants.IsMissingValue(m_dStationOrigin))
                {
                    return 0;
                }
                else
                {
                    return m_dStationOrigin;
                }
            }
            set
            {
                m_dStationOrigin = value;
            }
        }

        /// <summary>
        /// The EndStation of the polyline.
        /// </summary>
        public double EndStation
        {            
            get
            {
                // This throws ArgumentOutOfRangeException when there are no segments.
                return m_segments[m_segments.Count-1].EndStation;
            }
        }

        public IGCSegment GetVSegment(int index)
        {
            return null;
        }

        /// <summary>
        /// The Location of the Point of Beginning (POB).
        /// </summary>
        public NLLocation POB
        {
            get 
            {
                if (m_segments.Count <= 0)
                {
                    return null;
                }
                
                return m_segments[0].Point1.Location;
            }
        }

        /// <summary>
        /// Converts this Pro Line into one that is usefull for all parts of SCS900 (ie. points on the road are gotten via the SmartStrings, The station origin is set, and the polyline 
        /// will not loose data when outputing to one of the procedure file formats).
        /// </summary>
        /// <remarks>
        /// 1) May return null invalid stations.
        /// 2) Line may not be useful for statiton equations.
        /// </remarks>
        public SCS900Polyline ConvertToPolySeg()
        {
            //Assemble polyline
            SCS900Polyline polyline = new SCS900Polyline();
            foreach (ProSegment seg in m_segments)
            {
                // Stations are carried over per segment, so station gaps or jumps are preserved as
                // they are.
                NLLineSegment lineSegment = new NLLineSegment(seg.Point1.Location, seg.Point2.Location, false/*This line will never be reversed because it holds the actual HP data*/, seg.StartStation, seg.EndStation);
                polyline.AddSegment(lineSegment);
            }
            //Standerdize attributes
            polyline.SetStationOrigin(this.StationOrigin, false);

            // A polyline with no segments produces null.
            if (polyline.GetHSegmentCount() <= 0)
            {
                return null;
            }
            else
            {
                return polyline;
            }
        }

        /// <summary>
        /// Override to Update the station origin of the polyline, implemented for Roadway and label polyline.
        /// </summary>
        public virtual void UpdateStationOrigin()
        {
            // The base class does nothing. Subclasses override this to recompute their own origin.
            ;
        }
    }
}
