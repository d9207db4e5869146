/*
 * Models a road cross-section as a chain of line segments that starts from a stored first point
 * and grows through AddPoint and InsertPoint, each new segment starting where the previous one
 * ends. Queries map segment endpoints through an IXSectionPlane into cross-section coordinates,
 * where x is compared with a horizontal offset and y is returned as elevation.
 * GetDesignElevationFromOffset relies on GetSegmentFromOffset to find the bracketing segment
 * before interpolating. Points are matched by reference, by location plus name, or as the nearest
 * same-named point within a search distance, and offset copies are built either by the document's
 * road store or point by point through the plane.
 */
using System;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Data.ProData
{
    public class ProXSectionPolyline : ProPolyline
    {
        readonly int m_roadwayID;
        readonly ProPoint m_firstPoint;
        readonly int m_templateIndex;
        readonly int m_sitIndex;
        readonly int m_lrSide;
        readonly int m_templateUse;
        /// <summary>
        /// Zero-terminated copy of the text set by SetTextBytes, or null when no usable text was
        /// given.
        /// </summary>
        byte[] m_text;

        public int RoadwayID { get { return m_roadwayID; } }
        internal int TemplateIndex { get { return m_templateIndex; } }
        internal int SitIndex { get { return m_sitIndex; } }
        internal int LrSide { get { return m_lrSide; } }
        internal int TemplateUse { get { return m_templateUse; } }
        /// <summary>
        /// Hands m_text, possibly null, to the global road context, which must be a TpContext or
        /// the cast throws InvalidCastException.
        /// </summary>
        internal string DisplayText { get { return ((TpContext)GlobalData.RoadContext).TpTextToString(m_text); } }

        internal void SetTextBytes(byte[] textBytes)
        {
            // Cleared first so that any rejected input leaves no stale text behind.
            m_text = null;
            if (textBytes == null || textBytes.Length <= 0 || textBytes[0] == 0)
                return;

            // One past the index returned for the zero byte, so the terminator is kept: for bytes
            // {7, 9, 0, 4} the zero sits at index 2 and 3 bytes are copied, while a result of -1
            // gives 0 and m_text stays null.
            int length = P3EngVcAPI.IndexOfBytes(textBytes, (byte)0) + 1;
            if (length > 0 && length <= textBytes.Length)
            {
                m_text = new byte[length];
                Buffer.BlockCopy(textBytes, 0, m_text, 0, length);
            }
        }

        /// <summary>
        /// Start of the first segment; null while the polyline holds only its first point and no
        /// segments.
        /// </summary>
        public IGCPoint LeftHingePoint
        {
            get
            {
                if (m_segments.Count > 0)
                {
                    return m_segments[0].Point1;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// End of the last segment, with the same null case as LeftHingePoint.
        /// </summary>
        public IGCPoint RightHingePoint
        {
            get
            {
                if (m_segments.Count > 0)
                {
                    return m_segments[m_segments.Count - 1].Point2;
                }
                else
                {
                    return null;
                }
            }
        }

        public override NLBoundary Boundary
        {
            get
            {
                IGCPoint lefthingePoint = LeftHingePoint;
                if (lefthingePoint == null)
                {
                    return null;
                }

                IGCPoint rightHingePoint = RightHingePoint;
                if (rightHingePoint == null)
                {
                    return null;
                }

                // The elevation range starts from the left hinge and then scans every segment's
                // Point2, which together are every point after the first, skipping those without a
                // 3D location.
                double zMin = ((INLPointLocation)LeftHingePoint).Location.z;
                double zMax = zMin;
                foreach (ProSegment segment in m_segments)
                {
                    if (!(((INLPointLocation)segment.Point2).Location.Is3d()))
                        continue;

                    if (((INLPointLocation)segment.Point2).Location.z < zMin)
                        zMin = ((INLPointLocation)segment.Point2).Location.z;

                    if (((INLPointLocation)segment.Point2).Location.z > zMax)
                        zMax = ((INLPointLocation)segment.Point2).Location.z;
                }
                // The box corners take x and y only from the two hinges, not from a minimum or
                // maximum over the interior points.
                return new NLBoundary(new NLLocation(((INLPointLocation)LeftHingePoint).Location.x, ((INLPointLocation)LeftHingePoint).Location.y, zMin), new NLLocation(((INLPointLocation)RightHingePoint).Location.x, ((INLPointLocation)RightHingePoint).Location.y, zMax), false);
            }
        }

        /// <summary>
        /// ctor
        /// </summary>
        public ProXSectionPolyline(ProDocument ownerDocument, ProPoint firstPoint, int roadwayID)
            : base(ownerDocument)
        {
            m_roadwayID = roadwayID;
            // The first point is held on its own until the first AddPoint turns it into the start
            // of segment 0.
            m_firstPoint = firstPoint;
            m_templateIndex = -1;
            m_sitIndex = -1;
            m_lrSide = -1;
            m_templateUse = 0;
            m_text = null;
        }

        /// <summary>
        /// Used by GetGradeOffsetPolyLine to carry side, template, SIT index and template use over
        /// to the offset copy.
        /// </summary>
        public ProXSectionPolyline(ProDocument ownerDocument, ProPoint firstPoint, int roadwayID, int nLRSide, int nTemplateIndex,
                        int nSITIndex, int nTemplateUse)
            : base(ownerDocument)
        {
            m_roadwayID = roadwayID;
            m_firstPoint = firstPoint;
            m_sitIndex = nSITIndex;
            m_lrSide = nLRSide;
            m_templateIndex = nTemplateIndex;
            m_templateUse = nTemplateUse;
            m_text = null;
        }

        public void AddPoint(ProPoint point)
        {
            // The first segment starts at m_firstPoint; later ones start at the previous segment's
            // ProPoint2, which keeps the chain contiguous.
            if (m_segments.Count == 0)
            {
                ProSegment proSegment = new ProLineSegment(m_firstPoint, point);
                if (proSegment != null)
                {
                    m_segments.Add(proSegment);
                }
            }
            else
            {
                ProSegment proSegment = new ProLineSegment(m_segments[m_segments.Count - 1].ProPoint2, point);
                if (proSegment != null)
                {
                    m_segments.Add(proSegment);
                }
            }
        }

        /// <summary>
        /// Valid indexes run from 1 to PointCount, so the first point can't be replaced or
        /// preceded, and PointCount appends. Otherwise segment nIndex-1 is split at the new point:
        /// with segments A-B and B-C, InsertPoint(1, P) inserts A-P and P-B at 1 and 2, giving A-B,
        /// A-P, P-B, B-C, and then removes index 0, leaving A-P, P-B, B-C with P as point 1.
        /// </summary>
        public void InsertPoint(int nIndex, ProPoint point)
        {
            if (nIndex < 1)
                return;

            if (nIndex > PointCount)
                return;

            if (nIndex == PointCount)
            {
                AddPoint(point);
                return;
            }

            ProSegment segmentToPoint = new ProLineSegment(m_segments[nIndex - 1].ProPoint1, point);
            ProSegment segmentFromPoint = new ProLineSegment(point, m_segments[nIndex - 1].ProPoint2);
            m_segments.Insert(nIndex, segmentToPoint);
            m_segments.Insert(nIndex + 1, segmentFromPoint);
            // Removing only after both inserts keeps the two new segments in the removed segment's
            // place.
            m_segments.RemoveAt(nIndex - 1);
        }

        /// <summary>
        /// Returns the first visible segment, in segment order, whose mapped x-range contains
        /// dHOffset within distance tolerance, as its mapped endpoints ordered by x. Segments with
        /// a hidden endpoint are skipped, and both out values stay invalid when nothing matches.
        /// </summary>
        public bool GetSegmentFromOffset(double dHOffset, IXSectionPlane xSectionPlane, out NLLocation s1, out NLLocation s2)
        {
            s1 = NLLocation.GetInvalidLoc();
            s2 = NLLocation.GetInvalidLoc();
            for (int i = 0; i < m_segments.Count; i++)
            {
                ProSegment segment = m_segments[i];
                if (((IGCShapeObject)segment.Point1).IsVisible() == false || ((IGCShapeObject)segment.Point2).IsVisible() == false)
                    continue;

                NLLocation firstPoint = NLLocation.GetInvalidLoc();
                NLLocation secondPoint = NLLocation.GetInvalidLoc();

                xSectionPlane.MapPointOntoXSection(((INLPointLocation)segment.Point1).Location, out firstPoint);
                xSectionPlane.MapPointOntoXSection(((INLPointLocation)segment.Point2).Location, out secondPoint);
                if ((firstPoint.x > secondPoint.x))
                    /////switch firstpoint and secondpoint sorting in terms of x value
                    NLMath.Swap<NLLocation>(ref firstPoint, ref secondPoint);

                //first point is to the right of looked up offset or succedes it with a very small value.
                if ((dHOffset > firstPoint.x) || (NLMath.IsSameDistance(dHOffset, firstPoint.x)))
                {
                    //second point is to the left. or succedes it with a very small difference.
                    if (dHOffset < secondPoint.x || NLMath.IsSameDistance(dHOffset, secondPoint.x))
                    {
                        // Where segments share an endpoint, the earlier segment wins an offset at
                        // that shared x.
                        s1 = firstPoint;
                        s2 = secondPoint;
                        return (true);
                    }
                }
            }
            return (false);
        }

        public double GetDesignElevationFromOffset(double dHOffset, IXSectionPlane xSectionPlane)
        {
            NLLocation s1;
            NLLocation s2;
            if(!GetSegmentFromOffset(dHOffset, xSectionPlane, out s1, out s2))
            {
                // No bracketing visible segment gives the missing-value marker instead of an
                // elevation.
                return NLConstants.MissingValue;
            }
            // An offset at an endpoint returns that endpoint's y directly, which also covers a
            // segment whose two x values are equal, since such a segment only matches an offset at
            // that x; the division below therefore never sees a zero width.
            if (NLMath.IsSameDistance(s1.x, dHOffset))
            {
                return (s1.y);
            }
            else if (NLMath.IsSameDistance(s2.x, dHOffset))
            {
                return (s2.y);
            }
            //Interpolate
            double fInterpolateValue = (dHOffset - s1.x) / (s1.x - s2.x);
            // After negation the factor is (dHOffset - s1.x) / (s2.x - s1.x): with s1 = (2, 10),
            // s2 = (6, 14) and offset 3, it is 0.25, giving 0.75 * 10 + 0.25 * 14 = 11.
            fInterpolateValue = -fInterpolateValue;
            return (((1 - fInterpolateValue) * s1.y) + (fInterpolateValue * s2.y));
        }

        //Creates a new Polyline for the template default offsets.
        public ProXSectionPolyline GetGradeOffsetPolyLine(double dOffset, ShapeOffsetType eType, IXSectionPlane xsectionPlane)
        {
            // Normal offsets are built by the document's road store; every other type is built
            // below by shifting each point within the cross-section.
            if (eType == ShapeOffsetType.NormalOffset)
                return OwnerProDocument.RoadStore.BuildXSectionPolyline(dOffset, this, xsectionPlane);

            ProXSectionPolyline gradePolyline = null;
            NLLocation offsetPoint = new NLLocation();
            ProXSectionPoint point = null;
            for (int i = 0; i < PointCount; i++)
            {
                point = GetPoint(i) as ProXSectionPoint;
                // Only points with usage 0 are copied; the others are left out of the offset
                // polyline.
                if (point.Usage != 0)
                    continue;

                NLLocation gradePoint = new NLLocation();
                xsectionPlane.MapPointOntoXSection(point.Location, out gradePoint);
                offsetPoint = gradePoint.Offset(dOffset, 0.0, 1.0);
                xsectionPlane.MapXSectionPtOntoMap(offsetPoint, out offsetPoint);
                // The shifted location is mapped back to map coordinates, and the copy keeps the
                // source point's name, station and usage.
                point = new ProXSectionPoint(OwnerProDocument, offsetPoint, point.NameBytes, point.Station, point.Usage);
                if (gradePolyline == null)
                {
                    // The first kept point only seeds the constructor, so the copy has segments
                    // only once a second point is added.
                    gradePolyline = new ProXSectionPolyline(OwnerProDocument, point, RoadwayID, LrSide, TemplateIndex, SitIndex, TemplateUse);
                }
                else
                {
                    gradePolyline.AddPoint(point);
                }
            }
            // Null when no point has usage 0.
            return (gradePolyline);
        }

        /// <summary>
        /// Matches the same object first, otherwise a point at an equal location with an equal
        /// name, and returns the first such index or -1.
        /// </summary>
        public int FindPoint(ProXSectionPoint point)
        {
            if (point == null)
                return (-1);

            for (int i = 0; i < PointCount; i++)
            {
                if (point == GetPoint(i))
                    return (i);

                if (point.Location.IsEqual(((INLPointLocation)GetPoint(i)).Location))
                {
                    if (point.IsNameEqual((GetPoint(i) as ProXSectionPoint)))
                    {
                        return (i);
                    }
                }
            }
            return (-1);
        }
        
        public int FindPoint(ProXSectionPoint point, double dSearchArea)
        {
            if (point == null)
                return (-1);

            double closestPointCalculatedDistance = NLConstants.MissingValue;
            int closestPointIndex = -1; //Index into m_Points
            double actualDistance = double.MaxValue; //actual planimetric distance calculated from the point to the profile points
            for (int i = 0; i < PointCount; i++)
            {
                // Only points with the same name are candidates; location is used only to choose
                // among them.
                if (!point.IsNameEqual(GetPoint(i) as ProXSectionPoint))
                    continue;

                closestPointCalculatedDistance = point.Location.Inverse(((INLPointLocation)GetPoint(i)).Location);
                //Compare the calculated distance with search area
                if (closestPointCalculatedDistance < dSearchArea)
                {
                    //Compare the calculated distance with other calculated distance to find closes point
                    if (closestPointCalculatedDistance < actualDistance)
                    {
                        actualDistance = closestPointCalculatedDistance;
                        closestPointIndex = i;
                    }
                }
            }
            return (closestPointIndex);
        }

        /// <summary>
        /// Works like the two-argument search, but measures the distance between both points after
        /// mapping them into cross-section coordinates.
        /// </summary>
        public int FindPoint(ProXSectionPoint point, double dSearchArea, IXSectionPlane xsectionPlane)
        {
            if (point == null)
                return (-1);

            double closestPointCalculatedDistance = NLConstants.MissingValue;
            double actualDistance = double.MaxValue; //actual planimetric distance calculated from the point to the profile points
            int closestPointIndex = -1; //Index into m_Points

            //Map given point on Profile plane
            NLLocation mappedPoint = new NLLocation();
            // If the searched point can't be mapped, nothing can be compared and -1 is returned.
            if (false == xsectionPlane.MapPointOntoXSection(point.Location, out mappedPoint))
                return (-1);

            for (int i = 0; i < PointCount; i++)
            {
                if (!point.IsNameEqual(GetPoint(i) as ProXSectionPoint))
                    continue;

                //Map Editline point on Profile Plane
                NLLocation profinePtOnProfilePlane = new NLLocation();
                // A candidate that can't be mapped is skipped without ending the search.
                if (false == xsectionPlane.MapPointOntoXSection(((INLPointLocation)GetPoint(i)).Location, out profinePtOnProfilePlane))
                    continue;

                closestPointCalculatedDistance = mappedPoint.Inverse(profinePtOnProfilePlane);
                //Compare the calculated distance with search area
                if (closestPointCalculatedDistance < dSearchArea)
                {
                    //Compare the calculated distance with other calculated distance to find closes point
                    if (closestPointCalculatedDistance < actualDistance)
                    {
                        actualDistance = closestPointCalculatedDistance;
                        closestPointIndex = i;
                    }
                }
            }
            return (closestPointIndex);
        }

        //Returns the index of the only point with the same name, or -1 if there is none or more than one.
        public int FindUniquePoint(ProXSectionPoint point)
        {
            if (point == null)
                return (-1);

            int nCount = 0;
            int idx = -1;
            while (nCount < PointCount)
            {
                if (point.IsNameEqual(GetPoint(nCount) as ProXSectionPoint) == true)
                {
                    // A second match returns -1 at once without scanning the rest of the points.
                    if (idx == -1)
                        idx = nCount;
                    else
                        return (-1);
                }
                nCount++;
            }
            return (idx);
        }
        
        /// <summary>
        /// Matches the same object, or a segment whose start and end each have equal location and
        /// equal name in the same direction, so a reversed copy of a segment is not found.
        /// </summary>
        public int FindSegment(ProSegment segment)
        {
            if (segment == null)
                return (-1);

            for (int i = 0; i < SegmentCount; i++)
            {
                if (segment == GetSegment(i))
                    return (i);

                if (((INLPointLocation)segment.Point1).Location.IsEqual(((INLPointLocation)GetSegment(i).Point1).Location))
                {
                    if ((segment.Point1 as ProPoint).IsNameEqual((GetSegment(i).Point1 as ProPoint)))
                        if (((INLPointLocation)segment.Point2).Location.IsEqual(((INLPointLocation)GetSegment(i).Point2).Location))
                            if ((segment.Point2 as ProPoint).IsNameEqual((GetSegment(i).Point2 as ProPoint)))
                                return (i);
                }
            }
            return (-1);
        }

    }
}
