/*
 * Models one cross-section at a station: its station location, plan azimuth, a plane that maps map
 * locations to and from cross-section coordinates (where x = 0 is the station), a list of
 * polylines and a list of slope wrappers. Most queries map map points onto the section plane, work
 * in section coordinates, and map results back to the map. Matching methods take a point, segment
 * or slope that belongs to another cross-section and find the corresponding item here. They do
 * this by locating the item's polyline there and comparing polyline keys, counts, names and
 * distances. The slope list starts empty in the constructor and grows only through
 * AddXSectionSlope.
 */
namespace Brimeto.SCS900.Data.ProData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Brimeto.Notelib;
    using Brimeto.SCS900.Framework.Data;
    using Brimeto.SCS900.Framework.Utils;
    using Brimeto.SCS900.Framework.Utils.Resources;
    using Brimeto.SCS900.Framework.WorkflowArgs;

    public class ProXSection : ProBaseShapeObject, IGCXSection
    {
        #region fields

        /// <summary>
        /// Cache for GetXSectionExtent. It is filled on the first call and never reset, so later
        /// changes to the polylines or station are not reflected in it.
        /// </summary>
        private NLExtents _extents = null;
        private double _dStation = 0.0;
        private NLLocation _stationLoc;
        private double _dPlanAzimuth;
        private IXSectionPlane _xSectionPlane;
        private List<ProXSectionPolyline> _xSectionPolylines;
        /// <summary>
        /// Each entry pairs a slope with the roadway id used by GetSimilarSlope.
        /// </summary>
        private List<ProXSectionSlope> _xsectionslopes = null;

        #endregion

        #region properties

        public double Station
        {
            get { return _dStation; }
            private set { _dStation = value; }
        }

        public NLLocation StationLoc
        {
            get { return _stationLoc; }
            private set { _stationLoc = value; }
        }

        public double PlanAzimuth
        {
            get { return _dPlanAzimuth; }
            private set { _dPlanAzimuth = value; }
        }

        public IXSectionPlane XSectionPlane
        {
            get { return _xSectionPlane; }
            private set { _xSectionPlane = value; }
        }

        public List<ProXSectionPolyline> XSectionPolylines
        {
            get { return _xSectionPolylines; }
            protected set { _xSectionPolylines = value; }
        }

        #endregion

        /// <summary>
        /// Yields every polyline whose TemplateUse is 0 to 3, but only when segType is non-zero.
        /// The mask with uint.MaxValue leaves segType unchanged, so any non-zero value selects all
        /// four kinds and 0 yields nothing. Polylines with any other TemplateUse are always
        /// skipped.
        /// </summary>
        public IEnumerable<IGCPolyline> GetPolylines(uint segType)
        {
            foreach (ProXSectionPolyline xSecPolyline in XSectionPolylines)
            {
                switch (xSecPolyline.TemplateUse)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                        if ((segType & uint.MaxValue) == 0)
                            continue;

                        yield return xSecPolyline;
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the same filter as GetPolylines. It is virtual so derived sections can return a
        /// different base set.
        /// </summary>
        public virtual IEnumerable<IGCPolyline> GetBasePolylines(uint segType)
        {
            foreach (ProXSectionPolyline xSecPolyline in XSectionPolylines)
            {
                switch (xSecPolyline.TemplateUse)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                        if ((segType & uint.MaxValue) == 0)
                            continue;

                        yield return xSecPolyline;
                        break;
                }
            }
        }

        private List<ProXSectionSlope> XSectionSlopes
        {
            get { return _xsectionslopes; }
            set { _xsectionslopes = value; }
        }

        /// <summary>
        /// Yields enabled slopes. The three named slope types pass whenever segType is non-zero.
        /// Any other type passes only if the wrapped object's runtime type is exactly
        /// CutFillXSectionSlope, so subclasses of it are excluded.
        /// </summary>
        public virtual IEnumerable<IXSectionSlope> GetSlopes(uint segType)
        {
            foreach (ProXSectionSlope proXSectionSlope in XSectionSlopes)
            {
                // Each wrapped slope must be a BasedXSectionSlope, because this cast throws
                // InvalidCastException for any other type.
                if (!((BasedXSectionSlope)proXSectionSlope.XSectionSlope).Enable)
                    continue;

                switch (proXSectionSlope.XSectionSlope.SlopeType)
                {
                    case SlopeType.CoordinateGeometry:
                    case SlopeType.RoadwayDesign:
                    case SlopeType.CutFill:
                        if ((segType & uint.MaxValue) == 0)
                            continue;

                        yield return proXSectionSlope.XSectionSlope;
                        break;

                    // Uses an exact type comparison, not "is". A slope whose SlopeType is outside
                    // the three cases is kept only as a plain CutFillXSectionSlope.
                    default:
                        if (proXSectionSlope.XSectionSlope.GetType() != typeof(CutFillXSectionSlope) ||
                            (segType & uint.MaxValue) == 0)
                            continue;

                        yield return proXSectionSlope.XSectionSlope;
                        break;
                }
            }
        }

        public virtual IEnumerable<ProXSectionSlope> GetProXSectionSlope()
        {
            foreach (ProXSectionSlope proXSectionSlope in XSectionSlopes)
            {
                yield return proXSectionSlope;
            }
        }

        /// <summary>
        /// Counts all stored slopes, including disabled ones that GetSlopes skips.
        /// </summary>
        public virtual int GetNumOfXSectionSlopes()
        {
            return XSectionSlopes.Count;
        }

        /// <summary>
        /// Builds a copy of this section shifted by dGradeOffset. A zero offset, or no polylines
        /// with a 2D station, gives a plain ProXSection that shares this polyline list object but
        /// has an empty slope list. Otherwise only polylines with TemplateUse 0 or below are
        /// offset; polylines that fail to offset are dropped. A ProSubXSection is returned with
        /// this section as its parent.
        /// </summary>
        public virtual IGCXSection CreateGradeOffsetXSection(double dGradeOffset, ShapeOffsetType eType)
        {
            if (dGradeOffset == 0.0)
                return new ProXSection(OwnerProDocument, Station, StationLoc, PlanAzimuth, XSectionPlane, XSectionPolylines);

            if (XSectionPolylines.Count == 0 && !StationLoc.Is3d())
                return new ProXSection(OwnerProDocument, Station, StationLoc, PlanAzimuth, XSectionPlane, XSectionPolylines);

            List<ProXSectionPolyline> xSectionPolylines = new List<ProXSectionPolyline>();

            foreach (ProXSectionPolyline xSectionPolyline in XSectionPolylines)
            {
                // Polylines with a positive TemplateUse go into the new section unchanged, as the
                // same objects.
                if (xSectionPolyline.TemplateUse > 0)
                {
                    xSectionPolylines.Add(xSectionPolyline);
                    continue;
                }

                ProXSectionPolyline offXSectionPolyline = xSectionPolyline.GetGradeOffsetPolyLine(dGradeOffset, eType, XSectionPlane);
                if (offXSectionPolyline == null)
                    continue;

                xSectionPolylines.Add(offXSectionPolyline);
            }

            // Fails only when nothing survived and the station has no elevation. With a 3D
            // station, an empty result still yields a sub-section that carries just the raised
            // station point.
            if (xSectionPolylines.Count == 0 && !StationLoc.Is3d())
                return null;

            NLLocation stationLoc = StationLoc;

            // A 3D station is raised by the offset, e.g. z = 100.0 with dGradeOffset 0.5 gives z =
            // 100.5. A 2D station is passed through unchanged.
            if (StationLoc.Is3d())
                stationLoc = new NLLocation(StationLoc.x, StationLoc.y, StationLoc.z + dGradeOffset);

            return new ProSubXSection(OwnerProDocument, this, stationLoc, xSectionPolylines);
        }

        #region interface

        /// <summary>
        /// Visibility depends only on the global ShowRoadway map option, not on this section's own
        /// data.
        /// </summary>
        public override bool IsVisible()
        {
            return MapOptionArgs.ShowRoadway.BoolValue;
        }

        #endregion

        public ProXSection(ProDocument ownerDocument, double dStation, NLLocation stationLoc,
            double dPlanAzimuth, IXSectionPlane xSectionPlane, List<ProXSectionPolyline> xSectionPolylines)
            : base(ownerDocument)
        {
            Station = dStation;
            StationLoc = stationLoc;
            PlanAzimuth = dPlanAzimuth;
            XSectionPlane = xSectionPlane;
            XSectionPolylines = xSectionPolylines;
            XSectionSlopes = new List<ProXSectionSlope>();
        }

        public void AddXSectionSlope(ProXSectionSlope slope)
        {
            XSectionSlopes.Add(slope);
        }

        /// <summary>
        /// Maps two corners of the full cross-section extents back to map coordinates. The
        /// Right/Top corner becomes the max location and the Left/Bottom corner the min location.
        /// Because it calls the virtual GetFullXSectionExtents, derived sections can widen the
        /// boundary.
        /// </summary>
        public override NLBoundary Boundary
        {
            get
            {
                NLExtents extents = GetFullXSectionExtents();

                NLLocation maxLoc = new NLLocation(extents.Right, extents.Top);
                NLLocation minLoc = new NLLocation(extents.Left, extents.Bottom);

                XSectionPlane.MapXSectionPtOntoMap(maxLoc, out maxLoc);
                XSectionPlane.MapXSectionPtOntoMap(minLoc, out minLoc);

                return new NLBoundary(maxLoc, minLoc);
            }
        }

        /// <summary>
        /// Builds the extents in section coordinates from the 3D station point and the mapped max
        /// and min corners of each polyline's map boundary; polylines without a boundary are
        /// skipped. The result is cached, and a clone is returned so callers cannot alter the
        /// cached object.
        /// </summary>
        public virtual NLExtents GetXSectionExtent()
        {
            NLLocation loc;

            if (_extents == null)
            {
                _extents = new NLExtents();

                if (StationLoc.Is3d())
                {
                    XSectionPlane.MapPointOntoXSection(StationLoc, out loc);
                    _extents.AddPoint(loc);
                }

                foreach (ProXSectionPolyline xSecPoly in XSectionPolylines)
                {
                    NLBoundary polyBnd = xSecPoly.Boundary;
                    if (polyBnd == null)
                        continue;

                    NLLocation minLoc;
                    XSectionPlane.MapPointOntoXSection(xSecPoly.Boundary.MaxLoc, out loc);
                    XSectionPlane.MapPointOntoXSection(xSecPoly.Boundary.MinLoc, out minLoc);

                    _extents.AddPoint(loc);
                    _extents.AddPoint(minLoc);
                }
            }

            return _extents.Clone();
        }

        public virtual NLExtents GetBaseXSectionExtent()
        {
            return GetXSectionExtent();
        }

        public virtual NLExtents GetFullXSectionExtents()
        {
            return GetXSectionExtent();
        }

        /// <summary>
        /// Finds the map position by traversing dOffset from the station along the plan azimuth.
        /// The elevation comes from the first polyline that gives a design elevation at that
        /// offset. When no polyline can, z is MissingValue, except in one case: with no polylines,
        /// a zero offset and a 3D station, the station itself is returned so its elevation is kept.
        /// </summary>
        public virtual NLLocation GetOffsetLoc(double dOffset)
        {
            NLLocation traverse = StationLoc.Traverse2D(PlanAzimuth, dOffset);
            double z = CompXSectionDesignElevationFromOffset(dOffset);

            if (NLConstants.IsMissingValue(z) &&
                XSectionPolylines.Count == 0 &&
                NLMath.IsZeroDistance(dOffset) &&
                StationLoc.Is3d())
                return StationLoc;

            NLLocation loc = new NLLocation(traverse.x, traverse.y, z);

            return loc;
        }

        /// <summary>
        /// Finds where the section's polylines cross x = 0 in section coordinates. A vertex lying
        /// exactly at 0 is returned as its own map location. Otherwise the first pair that goes
        /// from negative to positive x is interpolated and mapped back. Only a crossing in that
        /// direction, from left to right, is detected. If nothing is found, an invalid location is
        /// returned.
        /// </summary>
        public NLLocation GetCenterLineLocation()
        {
            if (XSectionPolylines.Count == 0 && StationLoc.Is3d())
                return StationLoc;

            IGCPoint prevPoint = null;

            // 2u is non-zero, so every polyline with TemplateUse 0 to 3 is scanned, in list order.
            foreach (ProXSectionPolyline poly in GetPolylines(2u))
            {
                for (int pointIndex = 0; pointIndex < poly.PointCount - 1; pointIndex++)
                {
                    NLLocation prevLoc, nextLoc, locOnMap;

                    XSectionPlane.MapPointOntoXSection(((INLPointLocation)poly.GetPoint(pointIndex)).Location, out prevLoc);
                    XSectionPlane.MapPointOntoXSection(((INLPointLocation)poly.GetPoint(pointIndex + 1)).Location, out nextLoc);

                    // Uses an exact comparison, so a vertex at x = 1e-9 does not count as on the
                    // center line here. Such a point can only be found through the crossing test
                    // below.
                    if (prevLoc.x == 0)
                        return ((INLPointLocation)poly.GetPoint(pointIndex)).Location;
                    if (nextLoc.x == 0)
                        return ((INLPointLocation)poly.GetPoint(pointIndex + 1)).Location;

                    // Interpolates the elevation at x = 0, e.g. prev (-2, 10) and next (2, 12)
                    // give (0, 11), which is then mapped back onto the map.
                    if (prevLoc.x < 0 && nextLoc.x > 0)
                    {
                        NLLocation locOnXSection = new NLLocation(0.0, NLMath.LinearInterpolate(prevLoc.x, nextLoc.x, 0.0, prevLoc.y, nextLoc.y));
                        XSectionPlane.MapXSectionPtOntoMap(locOnXSection, out locOnMap);
                        return locOnMap;
                    }

                    // At the first vertex of each later polyline, the gap from the previous
                    // polyline's last point to this first point is tested as well. A crossing that
                    // falls between two polylines is therefore still found.
                    if (prevPoint != null && pointIndex == 0)
                    {
                        nextLoc = prevLoc;
                        XSectionPlane.MapPointOntoXSection(((INLPointLocation)prevPoint).Location, out prevLoc);

                        if (prevLoc.x >= 0 || nextLoc.x <= 0)
                            continue;

                        NLLocation locOnXSection = new NLLocation(0.0, NLMath.LinearInterpolate(prevLoc.x, nextLoc.x, 0.0, prevLoc.y, nextLoc.y));
                        XSectionPlane.MapXSectionPtOntoMap(locOnXSection, out locOnMap);
                        return locOnMap;
                    }
                }

                // Remembered for the gap test at the start of the next polyline.
                prevPoint = poly.GetPoint(poly.PointCount - 1);
            }

            return NLLocation.GetInvalidLoc();
        }

        /// <summary>
        /// Asks each polyline in turn, using a plane built from the station and azimuth, for the
        /// segment that spans dOffset. It returns true at the first one that answers. When it
        /// returns false, the outputs are invalid only if there are no polylines; otherwise they
        /// hold what the last polyline call wrote.
        /// </summary>
        public bool GetXSectionSegmentLoc(double dOffset, out NLLocation loc1, out NLLocation loc2)
        {
            loc1 = NLLocation.GetInvalidLoc();
            loc2 = NLLocation.GetInvalidLoc();

            IXSectionPlane plane = new CPBasedXSectionPlane(StationLoc, PlanAzimuth, false);

            for (int i = 0; i < XSectionPolylines.Count; i++)
            {
                if (XSectionPolylines[i].GetSegmentFromOffset(dOffset, plane, out loc1, out loc2))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a copy of the segment shifted by dOffset, or null if the segment is null or any
        /// mapping step fails. Both ends are mapped onto a plane built from the station and
        /// azimuth. Each new point keeps its source name bytes when the source is a ProPoint. The
        /// first new point is given 0 and the second the new segment's map length.
        /// </summary>
        public IGCSegment OffsetXSectionSegment(IGCSegment segment, double dOffset, ShapeOffsetType eType)
        {
            if (segment == null)
                return null;

            IXSectionPlane xSectionPlane = new CPBasedXSectionPlane(StationLoc, PlanAzimuth, false);

            if (!xSectionPlane.MapPointOntoXSection(((INLPointLocation)segment.Point1).Location, out var loc0))
                return null;

            if (!xSectionPlane.MapPointOntoXSection(((INLPointLocation)segment.Point2).Location, out var loc1))
                return null;

            ProSegment newSegment = null;

            // The Vertical mode moves each section point with Offset(dOffset, 0.0, 1.0) and maps
            // the results back.
            if (eType == ShapeOffsetType.Vertical)
            {
                if (!xSectionPlane.MapXSectionPtOntoMap(loc0.Offset(dOffset, 0.0, 1.0), out loc0))
                    return null;

                if (!xSectionPlane.MapXSectionPtOntoMap(loc1.Offset(dOffset, 0.0, 1.0), out loc1))
                    return null;

                double dSegmentLength = loc0.Inverse(loc1);

                byte[] nameBytes1 = (!(segment.Point1 is ProPoint)) ? null : (segment.Point1 as ProPoint).NameBytes;
                byte[] nameBytes2 = (!(segment.Point2 is ProPoint)) ? null : (segment.Point2 as ProPoint).NameBytes;

                ProPoint p0 = new ProPoint(OwnerProDocument, loc0, nameBytes1, 0.0);
                ProPoint p1 = new ProPoint(OwnerProDocument, loc1, nameBytes2, dSegmentLength);

                newSegment = new ProSegment(p0, p1);
            }
            else
            {
                // The angle is always taken from the left point to the right point (smaller x
                // first). Adding PI/2 then gives the same perpendicular side whichever order the
                // segment's points come in.
                double dAngle;
                if (loc0.x <= loc1.x)
                    loc0.Inverse(loc1, out dAngle);
                else
                    loc1.Inverse(loc0, out dAngle);

                NLLocation traverse0 = loc0.Traverse2D(dAngle + (Math.PI / 2.0), dOffset);
                NLLocation traverse1 = loc1.Traverse2D(dAngle + (Math.PI / 2.0), dOffset);

                if (!xSectionPlane.MapXSectionPtOntoMap(traverse0, out loc0))
                    return null;

                if (!xSectionPlane.MapXSectionPtOntoMap(traverse1, out loc1))
                    return null;

                // In this overload the length stored on the second point is measured after
                // offsetting, in map coordinates.
                double dSegmentLength = loc0.Inverse(loc1);

                byte[] nameBytes1 = (!(segment.Point1 is ProPoint)) ? null : (segment.Point1 as ProPoint).NameBytes;
                byte[] nameBytes2 = (!(segment.Point2 is ProPoint)) ? null : (segment.Point2 as ProPoint).NameBytes;

                ProPoint p0 = new ProPoint(OwnerProDocument, loc0, nameBytes1, 0.0);
                ProPoint p1 = new ProPoint(OwnerProDocument, loc1, nameBytes2, dSegmentLength);

                newSegment = new ProSegment(p0, p1);
            }

            return newSegment;
        }

        /// <summary>
        /// Does the same as the segment overload for a bare point pair, returning null when either
        /// point is null or both are the same object. In the perpendicular mode, the length given
        /// to the second point is the distance between the original points in section coordinates,
        /// measured before offsetting.
        /// </summary>
        public IGCSegment OffsetXSectionSegment(IGCPoint point1, IGCPoint point2, double dOffset, ShapeOffsetType eType)
        {
            if (point1 == null || point2 == null)
                return null;

            if (point1 == point2)
                return null;

            IXSectionPlane xSectionPlane = new CPBasedXSectionPlane(StationLoc, PlanAzimuth, false);

            if (!xSectionPlane.MapPointOntoXSection(((INLPointLocation)point1).Location, out var loc0))
                return null;

            if (!xSectionPlane.MapPointOntoXSection(((INLPointLocation)point2).Location, out var loc1))
                return null;

            ProSegment newSegment = null;

            if (eType == ShapeOffsetType.Vertical)
            {
                if (!xSectionPlane.MapXSectionPtOntoMap(loc0.Offset(dOffset, 0.0, 1.0), out loc0))
                    return null;

                if (!xSectionPlane.MapXSectionPtOntoMap(loc1.Offset(dOffset, 0.0, 1.0), out loc1))
                    return null;

                double dSegmentLength = loc0.Inverse(loc1);

                byte[] nameBytes1 = (!(point1 is ProPoint)) ? null : (point1 as ProPoint).NameBytes;
                byte[] nameBytes2 = (!(point2 is ProPoint)) ? null : (point2 as ProPoint).NameBytes;

                ProPoint p0 = new ProPoint(OwnerProDocument, loc0, nameBytes1, 0.0);
                ProPoint p1 = new ProPoint(OwnerProDocument, loc1, nameBytes2, dSegmentLength);

                newSegment = new ProSegment(p0, p1);
            }
            else
            {
                double dAngle;
                double dSegmentLength = (loc0.x <= loc1.x) ? loc0.Inverse(loc1, out dAngle) : loc1.Inverse(loc0, out dAngle);

                NLLocation traverse1 = loc0.Traverse2D(dAngle + (Math.PI / 2.0), dOffset);
                NLLocation traverse2 = loc1.Traverse2D(dAngle + (Math.PI / 2.0), dOffset);

                if (!xSectionPlane.MapXSectionPtOntoMap(traverse1, out loc0))
                    return null;
                if (!xSectionPlane.MapXSectionPtOntoMap(traverse2, out loc1))
                    return null;

                byte[] nameBytes1 = (!(point1 is ProPoint)) ? null : (point1 as ProPoint).NameBytes;
                byte[] nameBytes2 = (!(point2 is ProPoint)) ? null : (point2 as ProPoint).NameBytes;

                ProPoint p0 = new ProPoint(OwnerProDocument, loc0, nameBytes1, 0.0);
                ProPoint p1 = new ProPoint(OwnerProDocument, loc1, nameBytes2, dSegmentLength);

                newSegment = new ProSegment(p0, p1);
            }

            return newSegment;
        }

        /// <summary>
        /// Finds the point in this section that corresponds to ptQuery from another section; the
        /// same section returns ptQuery itself. It first finds the query polyline that contains
        /// ptQuery. Only this section's first polyline with the same RoadwayID, LrSide, TemplateUse
        /// and SitIndex is then tried. Any failure there returns null rather than moving on to
        /// another polyline.
        /// </summary>
        public virtual IGCPoint GetSimilarPoint(IGCPoint ptQuery, IGCXSection ptQueryXsection, bool bUseBasePolylines)
        {
            if (ptQuery == null || ptQueryXsection == null)
                return null;

            if (ptQueryXsection == this)
                return ptQuery;

            int nPointIndex = -1;
            IGCPoint similarPoint = null;
            ProXSectionPolyline queryPolyline = null;

            // Query polylines are searched in ascending TemplateUse, so a point shared by several
            // polylines is taken from the one with the lowest TemplateUse.
            foreach (ProXSectionPolyline poly in ptQueryXsection.GetPolylines(uint.MaxValue).OrderBy(GetPolylineType))
            {
                if ((nPointIndex = poly.FindPoint(ptQuery as ProXSectionPoint)) < 0)
                    continue;

                queryPolyline = poly;
                break;
            }

            if (queryPolyline == null)
                return null;

            foreach (ProXSectionPolyline target in XSectionPolylines)
            {
                if (target.RoadwayID != queryPolyline.RoadwayID ||
                    target.LrSide != queryPolyline.LrSide ||
                    target.TemplateUse != queryPolyline.TemplateUse ||
                    target.SitIndex != queryPolyline.SitIndex)
                    continue;

                // The first strategy is a name-unique match. It applies only when the point is
                // unique in the query polyline and is also found in the target; if not, the later
                // strategies are tried.
                if (queryPolyline.FindUniquePoint(ptQuery as ProXSectionPoint) >= 0)
                {
                    int targetIndex = target.FindUniquePoint(ptQuery as ProXSectionPoint);

                    if (targetIndex >= 0)
                    {
                        similarPoint = target.GetPoint(targetIndex);
                        break;
                    }
                }

                // With equal point counts, the index is assumed to line up one to one, and the
                // point at the query index is taken.
                if (target.PointCount == queryPolyline.PointCount)
                {
                    similarPoint = target.GetPoint(nPointIndex);
                    break;
                }

                // When visible-point counts match, the visible index is translated and accepted
                // only if the names at both positions agree.
                if (ptQuery.IsVisible() &&
                    queryPolyline.GetVisiblePointCount() == target.GetVisiblePointCount() &&
                    ((ProXSectionPoint)target.GetPoint(target.GetVisiblePointIndex(queryPolyline, nPointIndex))).IsNameEqual((ProXSectionPoint)queryPolyline.GetPoint(nPointIndex)))
                {
                    similarPoint = target.GetPoint(target.GetVisiblePointIndex(queryPolyline, nPointIndex));
                    break;
                }

                // The last resort is a proximity search. Its tolerance is 15% of the target's mean
                // segment length in map units, e.g. segments of 4 and 6 give a mean of 5 and a
                // tolerance of 0.75.
                double dMeanLength = 0.0;

                for (int pointIndex = 0; pointIndex < target.PointCount - 1; pointIndex++)
                    dMeanLength += ((INLPointLocation)target.GetPoint(pointIndex)).Location.Inverse(((INLPointLocation)target.GetPoint(pointIndex + 1)).Location);

                dMeanLength /= (target.PointCount - 1);
                dMeanLength *= 0.15;

                nPointIndex = target.FindPoint(ptQuery as ProXSectionPoint, dMeanLength, XSectionPlane);
                if (nPointIndex <= -1)
                    break;

                similarPoint = target.GetPoint(nPointIndex);
                break;
            }

            return similarPoint;
        }

        /// <summary>
        /// Searches all polylines for the very same point object, or for a point at zero distance
        /// whose name matches. The name test requires ptQuery to be a ProXSectionPoint.
        /// </summary>
        public virtual IGCPoint GetSimilarPoint(IGCPoint ptQuery)
        {
            if (ptQuery == null)
                return null;

            foreach (ProXSectionPolyline poly in XSectionPolylines)
            {
                for (int i = 0; i < poly.PointCount; i++)
                {
                    if (ptQuery == poly.GetPoint(i))
                        return poly.GetPoint(i);
                    if (!NLMath.IsZeroDistance(((INLPointLocation)ptQuery).Location.Inverse(((INLPointLocation)poly.GetPoint(i)).Location)))
                        continue;
                    if (!(ptQuery is ProXSectionPoint) ||
                        !((ProXSectionPoint)ptQuery).IsNameEqual((ProXSectionPoint)poly.GetPoint(i)))
                        continue;

                    return poly.GetPoint(i);
                }
            }

            return null;
        }

        public virtual IGCPoint GetSimilarPoint(IGCPoint ptQuery, IGCXSection xsecQuery)
        {
            return GetSimilarPoint(ptQuery, xsecQuery, false);
        }

        /// <summary>
        /// Finds the segment in this section that corresponds to segQuery from another section. It
        /// locates the query polyline and tries only the first target polyline with the same
        /// RoadwayID, TemplateUse and SitIndex. Unlike GetSimilarPoint, LrSide is not compared. The
        /// result is null when that target gives no adjacent pair of points.
        /// </summary>
        public IGCSegment GetSimilarSegment(IGCSegment segQuery, IGCXSection ptQueryXsection)
        {
            if (segQuery == null)
                return null;

            if (ptQueryXsection == null)
                return null;

            int nPointIndex = -1, similarPt2 = -1, similarPt1 = -1;
            IGCSegment seg = null;
            ProXSectionPolyline polyLine = null;

            foreach (ProXSectionPolyline poly in ptQueryXsection.GetPolylines(uint.MaxValue))
            {
                if ((nPointIndex = poly.FindSegment(segQuery as ProSegment)) < 0)
                    continue;

                polyLine = poly;
                break;
            }

            if (polyLine == null)
                return null;

            foreach (ProXSectionPolyline poly in XSectionPolylines)
            {
                if (poly.RoadwayID != polyLine.RoadwayID ||
                    poly.TemplateUse != polyLine.TemplateUse ||
                    poly.SitIndex != polyLine.SitIndex)
                    continue;

                // With equal segment counts, the query segment index is reused directly.
                if (poly.SegmentCount == polyLine.SegmentCount)
                {
                    seg = poly.GetSegment(nPointIndex);
                    break;
                }

                if (segQuery.Point1.IsVisible() &&
                    segQuery.Point2.IsVisible() &&
                    polyLine.GetVisiblePointCount() == poly.GetVisiblePointCount())
                {
                    IGCSegment seg1 = poly.GetSegment(poly.GetVisiblePointIndex(polyLine, nPointIndex));

                    if (((ProXSectionPoint)seg1.Point1).IsNameEqual((ProXSectionPoint)segQuery.Point1) &&
                        ((ProXSectionPoint)seg1.Point2).IsNameEqual((ProXSectionPoint)segQuery.Point2))
                    {
                        seg = seg1;
                        break;
                    }
                }

                similarPt1 = -1;
                similarPt2 = -1;

                // A unique-point match is used only for ends that are unique in the query
                // polyline; an end not matched this way stays -1.
                if (polyLine.FindUniquePoint(segQuery.Point1 as ProXSectionPoint) >= 0)
                    similarPt1 = poly.FindUniquePoint(segQuery.Point1 as ProXSectionPoint);
                if (polyLine.FindUniquePoint(segQuery.Point2 as ProXSectionPoint) >= 0)
                    similarPt2 = poly.FindUniquePoint(segQuery.Point2 as ProXSectionPoint);

                // If unique matching did not give two adjacent indices, both ends are searched
                // again by proximity. The tolerance is 15% of the mean segment length, as in
                // GetSimilarPoint.
                if (similarPt1 < 0 || similarPt2 < 0 || Math.Abs(similarPt1 - similarPt2) != 1)
                {
                    double dMeanLength = 0.0;

                    for (int pointIndex = 0; pointIndex < poly.PointCount - 1; pointIndex++)
                        dMeanLength += ((INLPointLocation)poly.GetPoint(pointIndex)).Location.Inverse(((INLPointLocation)poly.GetPoint(pointIndex + 1)).Location);

                    dMeanLength /= (poly.PointCount - 1);
                    dMeanLength *= 0.15;

                    similarPt1 = poly.FindPoint(segQuery.Point1 as ProXSectionPoint, dMeanLength, XSectionPlane);
                    similarPt2 = poly.FindPoint(segQuery.Point2 as ProXSectionPoint, dMeanLength, XSectionPlane);
                }

                // The two matched points must be neighbours, otherwise no segment joins them and
                // the search gives up.
                if (similarPt1 < 0 || similarPt2 < 0 || Math.Abs(similarPt1 - similarPt2) != 1)
                {
                    seg = null;
                    break;
                }

                // The segment at the lower of the two point indices is the one joining them,
                // whichever end matched first.
                seg = (similarPt1 < similarPt2) ? poly.GetSegment(similarPt1) : poly.GetSegment(similarPt2);
                break;
            }

            return seg;
        }

        /// <summary>
        /// Accepts a query section whose runtime type is exactly ProXSection or ProSubXSection. It
        /// finds the roadway id stored with slopeQuery by reference in that section's slope
        /// wrappers, then returns the first slope here with that roadway id that matches.
        /// </summary>
        public virtual IXSectionSlope GetSimilarSlope(IXSectionSlope slopeQuery, IGCXSection xsecQuery)
        {
            if (xsecQuery.GetType() != typeof(ProXSection))
            {
                if (xsecQuery.GetType() != typeof(ProSubXSection))
                    return null;
            }

            int roadwayId = -1;

            foreach (ProXSectionSlope proXSectionSlope in ((ProXSection)xsecQuery).GetProXSectionSlope())
            {
                if (slopeQuery != proXSectionSlope.XSectionSlope)
                    continue;

                roadwayId = proXSectionSlope.RoadwayId;
                break;
            }

            if (roadwayId < 0)
                return null;

            IXSectionSlope similarSlope = null;
            foreach (ProXSectionSlope slope in GetProXSectionSlope())
            {
                if (slope.RoadwayId != roadwayId)
                    continue;

                // Cut/fill slopes are matched by name when both sides are cut/fill. A slope that
                // fails this test can still match by direction on the next check.
                if ((slopeQuery.SlopeType == SlopeType.CutFill) &&
                    (slope.XSectionSlope.SlopeType == SlopeType.CutFill) &&
                    (slopeQuery.Name.Equals(slope.XSectionSlope.Name)))
                {
                    similarSlope = slope.XSectionSlope;
                    break;
                }

                if (slopeQuery.SlopeDirection == slope.XSectionSlope.SlopeDirection)
                {
                    similarSlope = slope.XSectionSlope;
                    break;
                }
            }

            return similarSlope;
        }

        public double GetSegmentSlope(IGCSegment segment, double dXOrign, out double dSplitRight)
        {
            double dSlope = NLConstants.MissingValue;

            if (segment == null)
            {
                dSplitRight = dSlope;
                return dSlope;
            }

            return GetSegmentSlope(((INLPointLocation)segment.Point1).Location, ((INLPointLocation)segment.Point2).Location, dXOrign, out dSplitRight);
        }

        /// <summary>
        /// Returns a slope measured outward from dXOrign, or MissingValue for invalid locations,
        /// failed mappings, or a vertical segment in section coordinates. dSplitRight is set only
        /// when the segment spans dXOrign; otherwise it stays MissingValue.
        /// </summary>
        public double GetSegmentSlope(NLLocation segLoc1, NLLocation segLoc2, double dXOrign, out double dSplitRight)
        {
            NLLocation mappedPoint1, mappedPoint2,
                leftPoint, rightPoint;

            double dSlope = NLConstants.MissingValue;
            double dIntercept;

            dSplitRight = NLConstants.MissingValue;

            if (!segLoc1.IsValid())
                return NLConstants.MissingValue;
            if (!segLoc2.IsValid())
                return NLConstants.MissingValue;

            if (XSectionPlane.MapPointOntoXSection(segLoc1, out mappedPoint1) == false)
                return NLConstants.MissingValue;

            if (XSectionPlane.MapPointOntoXSection(segLoc2, out mappedPoint2) == false)
                return NLConstants.MissingValue;

            if (NLMath.IsSameDistance(mappedPoint1.x, mappedPoint2.x))
                return NLConstants.MissingValue;

            // gets points on left and right regions separately
            if (mappedPoint1.x <= mappedPoint2.x)
            {
                leftPoint = mappedPoint1;
                rightPoint = mappedPoint2;
            }
            else
            {
                leftPoint = mappedPoint2;
                rightPoint = mappedPoint1;
            }

            // Snapping near-zero x to exactly 0 stops a point just off the center line from making
            // the segment count as spanning an origin of 0.
            if ((leftPoint.x == 0) || (Math.Abs(leftPoint.x) < 1e-06))
                leftPoint = new NLLocation(0, leftPoint.y);

            if ((rightPoint.x == 0) || (Math.Abs(rightPoint.x) < 1e-06))
                rightPoint = new NLLocation(0, rightPoint.y);

            // compute left and right segment slope

            // if segments span the xsection origin
            if (leftPoint.x < dXOrign && rightPoint.x > dXOrign)
            {
                // For a segment that spans the origin, the left part is returned negated and the
                // right part goes to dSplitRight. For example, left (-2, 10), right (2, 12) and
                // dXOrign 0 give an intercept of 11, dSplitRight 0.5 and a returned slope of -0.5.
                dIntercept = leftPoint.y + (dXOrign - leftPoint.x) * ((rightPoint.y - leftPoint.y) / (rightPoint.x - leftPoint.x));

                dSplitRight = (rightPoint.y - dIntercept) / (rightPoint.x - dXOrign);

                dSlope = -(dIntercept - leftPoint.y) / (dXOrign - leftPoint.x);
            }
            else
            {
                // Left-side segments are negated so that a positive value means rising away from
                // the origin. For example, (-4, 8) to (-2, 10) has a raw slope of 1 but returns
                // -1.
                dSlope = (rightPoint.y - leftPoint.y) / (rightPoint.x - leftPoint.x);

                if (leftPoint.x < 0 && rightPoint.x <= 0)
                    dSlope = -dSlope;
                else if (leftPoint.x < dXOrign && rightPoint.x <= dXOrign)
                    dSlope = -dSlope;
            }

            return dSlope;
        }

        /// <summary>
        /// This section exposes no shape attributes; both indexers return null for any input.
        /// </summary>
        public override IShapeAttributeMap this[params ShapeAttribute[] atttributes]
        {
            get { return null; }
        }

        public override object this[ShapeAttribute attribute]
        {
            get { return null; }
        }

        #region privates

        /// <summary>
        /// Returns the first non-missing design elevation that any polyline reports at the offset,
        /// in list order. With no polylines the result is MissingValue.
        /// </summary>
        private double CompXSectionDesignElevationFromOffset(double dXOffset)
        {
            IXSectionPlane plane = new CPBasedXSectionPlane(StationLoc, PlanAzimuth, false);
            double dElevation = NLConstants.MissingValue;

            for (int i = 0; i < XSectionPolylines.Count; i++)
            {
                dElevation = XSectionPolylines[i].GetDesignElevationFromOffset(dXOffset, plane);

                if (dElevation != NLConstants.MissingValue)
                    break;
            }

            return dElevation;
        }

        #endregion
        /// <summary>
        /// Sort key for GetSimilarPoint. The cast requires every polyline from GetPolylines to be a
        /// ProXSectionPolyline.
        /// </summary>
        private static int GetPolylineType(IGCPolyline poly)
        {
            return ((ProXSectionPolyline)poly).TemplateUse;
        }

    }
}
