/*
 * Activates a road for cross-section work by reading its road, HAL and vertical alignment records
 * through P3EngVcAPI, opening its cross sections in the shared road context and wrapping the
 * results in a ProRoadInfo. TryActivateRoad runs ClearCaches, then ReadRoadData, then
 * OpenXsections, then ComputeStationPoints; when a later step fails it deletes the alignment
 * polysegments already built and reopens the previously current road if it had been closed. The
 * currentRoad field is shared state: TryActivateRoad sets it only when the requested road is not
 * already current, and DeactivateRoad clears it. ReadRoadData also samples the vertical alignment
 * into station points and adds the high or low point of each symmetric parabolic vertical curve.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.ProData;
using Brimeto.SCS900.Framework.Data;
namespace Brimeto.SCS900.Data.ProData;

internal partial class CrossSectionReader
{
    public bool TryActivateRoad(int roadIndex, ProRoadInfo defaultRoadInfo, out ProRoadInfo roadInfo)
    {
        // Set first so that every false return leaves the caller with a null road info.
        roadInfo = null;

        int halIndex = 0;
        int profileAlignment = 0;
        int drapeAlignmentPS = 0;
        int horzAlignmentPS = 0;
        int vertAlignmentPS = 0;

        String roadName, halName, valName;

        bool includeMinor = true;
        bool hasDtm = false;

        List<StationPoint> profilePoints = new List<StationPoint>();

        // Cached data from a previously read road is dropped before any new road data is read.
        ClearCaches();

        // A failure here returns before the road context has been touched, so the open road is
        // unchanged.
        if (!ReadRoadData(roadIndex, out halIndex, out profileAlignment, out drapeAlignmentPS, out horzAlignmentPS, out vertAlignmentPS,
            out hasDtm, out includeMinor, out roadName, out halName, out valName, out profilePoints))
            return false;

        // the requested road replaces the road that is currently open
        bool isCurrentRoad = (defaultRoadInfo != null) && (currentRoad != null) && (defaultRoadInfo == currentRoad);

        // The current road's cross sections are closed before opening the requested road and
        // reopened on every later path.
        if (isCurrentRoad)
            ((TpContext)GlobalData.RoadContext).CloseXsections();

        // open the road project
        if (!((TpContext)GlobalData.RoadContext).OpenXsections(halIndex, roadIndex))
        {
            // A zero handle means ReadRoadData built no polysegment, so only nonzero handles are
            // deleted.
            if (horzAlignmentPS != 0)
                P3EngVcAPI.TM_DeletePolyseg(horzAlignmentPS);

            if (vertAlignmentPS != 0)
                P3EngVcAPI.TM_DeletePolyseg(vertAlignmentPS);

            // Restores the cross sections that were closed above so the current road stays usable
            // after the failure.
            if (isCurrentRoad)
                ((TpContext)GlobalData.RoadContext).OpenXsections(currentRoad.Hal, currentRoad.RoadID);

            return false;
        }

        bool hasXSection = false;
        bool hasTemplate = false;

        StationPoint startStation = null;
        StationPoint endStation = null;

        StationPoint halStartStation = null;
        StationPoint halEndStation = null;

        // Fills the cross-section and template flags and the start and end stations, for both the
        // road and its HAL, through the ref arguments.
        if (!ComputeStationPoints(includeMinor, roadIndex, drapeAlignmentPS, halIndex, horzAlignmentPS, ref hasXSection, ref hasTemplate,
            ref startStation, ref endStation, ref halStartStation, ref halEndStation))
        {
            if (horzAlignmentPS != 0)
                P3EngVcAPI.TM_DeletePolyseg(horzAlignmentPS);

            if (vertAlignmentPS != 0)
                P3EngVcAPI.TM_DeletePolyseg(vertAlignmentPS);

            ((TpContext)GlobalData.RoadContext).CloseXsections();

            if (isCurrentRoad)
                ((TpContext)GlobalData.RoadContext).OpenXsections(currentRoad.Hal, currentRoad.RoadID);

            return false;
        }

        // now create a new road info based on the opened profile
        roadInfo = new ProRoadInfo(roadIndex, halIndex, horzAlignmentPS, vertAlignmentPS, hasDtm, halName, valName, roadName, hasXSection,
            hasTemplate, startStation, endStation, halStartStation, halEndStation, profilePoints);

        // For a road that is not current, the new road becomes currentRoad and its cross sections
        // stay open.
        if (!isCurrentRoad)
        {
            currentRoad = roadInfo;
            return true;
        }

        // first close any defined applications...
        ((TpContext)GlobalData.RoadContext).CloseXsections();

        // then re-open the current road
        if (!((TpContext)GlobalData.RoadContext).OpenXsections(currentRoad.Hal, currentRoad.RoadID))
            return false;

        // In this branch currentRoad is not reassigned, so the returned road info describes a road
        // whose cross sections have been closed again.
        return true;
    }

    /// <summary>
    /// Deletes the road's alignment polysegment and, if the road is the current one, closes its
    /// cross sections and resets the shared state; a null argument while no road is current also
    /// takes that reset path.
    /// </summary>
    public void DeactivateRoad(ProRoadInfo roadInfo)
    {
        if (roadInfo != null)
            P3EngVcAPI.TM_DeletePolyseg(roadInfo.AlignmentPolySeg);

        if (roadInfo == currentRoad)
        {
            ((TpContext)GlobalData.RoadContext).CloseXsections();
            currentRoad = null;
            ClearCaches();
        }
    }

    // get the profile information:
    // - reads the road, its HAL and its vertical alignment
    // - collects the station points of the profile
    private bool ReadRoadData(int roadIndex, out int halIndex, out int profileAlignment, out int drapeAlignmentPS,
        out int horzAlignmentPS, out int vertAlignmentPS, out bool hasDtm, out bool includeMinor,
        out String roadName, out String halName, out String valName, out List<StationPoint> profilePoints)
    {
        // A profileAlignment of -1 marks "no vertical alignment", and zero polysegment handles
        // mean nothing was allocated.
        halIndex = 0;
        profileAlignment = -1;
        drapeAlignmentPS = 0;
        horzAlignmentPS = 0;
        vertAlignmentPS = 0;

        roadName = string.Empty;
        halName = string.Empty;
        valName = string.Empty;

        includeMinor = true;
        hasDtm = false;

        int roadHorzAlignment = 0;
        int roadVertAlignment = 0;
        int roadFlags = 0;

        profilePoints = new List<StationPoint>();

        // A nonzero return is treated as failure; on success the road name is left in
        // primaryBuffer and the HAL index and drape polysegment are filled.
        if (P3EngVcAPI.TM_GetRoad(roadIndex, primaryBuffer, headerBuffer, ref halIndex, ref drapeAlignmentPS,
            ref roadHorzAlignment, ref roadVertAlignment, ref roadFlags) != 0)
            return false;

        roadName = ((TpContext)GlobalData.RoadContext).TpTextToString(primaryBuffer);

        // get the number of surfaces of the road
        int numSurfaces = 0;

        if (P3EngVcAPI.TM_GetNumberSurfaces(roadIndex, ref numSurfaces) != 0)
            return false;

        if (numSurfaces > 0)
        {
            int surfIndex = 0;
            int includeM = 0;

            int horzAlignment = 0;
            int surfaceProfile = 0;
            int vertAlignment = 0;

            // Only the first surface is consulted: when it has both a surface profile and a
            // horizontal alignment, minor stations are excluded.
            P3EngVcAPI.TM_GetSurface(roadIndex, 0, ref surfIndex, ref horzAlignment, ref surfaceProfile, ref vertAlignment,
                ref includeM, primaryBuffer);
            if ((surfaceProfile != 0) && (horzAlignment != 0))
                includeMinor = false;

            int pointPS = 0;
            int dtmLayers = 0;
            int dtmAlign = 0;
            int dtmPlace = 0;

            // The layer index is looked up from the surface text the previous call left in
            // primaryBuffer, and the road counts as having a DTM when that layer reports any DTM
            // layers.
            P3EngVcAPI.TM_GetLayerIndex(primaryBuffer, ref pointPS);
            P3EngVcAPI.TM_GetDtmInfo(pointPS, ref dtmLayers, ref dtmAlign, ref dtmPlace);
            hasDtm = dtmLayers != 0;
        }

        double northing = 0.0;
        double easting = 0.0;

        int halRecords = 0;
        int halFlags = 0;
        int halAlignmentPS = 0;

        // retrieve the current road HAL point...
        if (P3EngVcAPI.TM_GetHal(halIndex, ref northing, ref halRecords, ref halFlags, ref halAlignmentPS, primaryBuffer) != 0)
            return false;

        halName = ((TpContext)GlobalData.RoadContext).TpTextToString(primaryBuffer);

        // A HAL that reports any records ends the read with failure.
        if (halRecords > 0)
            return false;

        // compute the horizontal alignment polysegment of the HAL
        if (P3EngVcAPI.TM_ComputePolysegRec(halAlignmentPS, 1, 0.0, ref northing, ref easting, ref horzAlignmentPS) != 0)
            return false;

        double vs = 0.0;
        int nRec = 0;
        int yFlag = 0;

        // Only the record count nRec is used; the other outputs are written into throwaway
        // variables.
        P3EngVcAPI.TM_GetHeaderPolyseg(horzAlignmentPS, ref vs, ref vs, ref vs, ref vs, ref vs, ref yFlag, ref nRec, ref yFlag,
            ref yFlag, ref yFlag, ref yFlag);

        // test to make sure that the horizontal alignment isn't bad...
        if (nRec > 10000)
        {
            if (horzAlignmentPS != 0)
                P3EngVcAPI.TM_DeletePolyseg(horzAlignmentPS);

            return false;
        }

        // Kept because TM_GetRoadway overwrites halIndex even when it fails.
        int previousHalIndex = halIndex;
        int horsz = 0, ensz = 0, lhasz = 0;

        if (P3EngVcAPI.TM_GetRoadway(roadIndex, 0, ref halIndex, ref profileAlignment, ref horsz, ref ensz,
            ref lhasz, primaryBuffer) != 0)
        {
            // A failed roadway lookup that yields a negative HAL index still counts as success,
            // with the original HAL restored and no vertical alignment or profile points.
            if (halIndex < 0)
            {
                halIndex = previousHalIndex;
                return true;
            }
            else
                return false;
        }

        int vsphpt = 0;

        // no vertical alignment
        if (profileAlignment < 0)
            return true;

        int verflag = 0;

        // On failure the horizontal polysegment built above is deleted here, before returning.
        if (P3EngVcAPI.TM_GetVal(profileAlignment, ref vsphpt, ref verflag, primaryBuffer) != 0)
        {
            P3EngVcAPI.TM_DeletePolyseg(horzAlignmentPS);
            return false;
        }

        valName = ((TpContext)GlobalData.RoadContext).TpTextToString(primaryBuffer);

        double verNorthing, verEasting;
        verNorthing = verEasting = 0.0;

        // get Profile position
        if (P3EngVcAPI.TM_ComputePolysegRec(vsphpt, 1, 0.0, ref verNorthing, ref verEasting, ref vertAlignmentPS) != 0)
            return false;

        double ps = 0.0;
        int vnrec = 0, vyflag = 0;

        // Only the record count vnrec is checked; the other outputs are discarded.
        if (P3EngVcAPI.TM_GetHeaderPolyseg(vertAlignmentPS, ref ps, ref vs, ref vs, ref vs, ref vs, ref vyflag, ref vnrec, ref vyflag,
            ref vyflag, ref vyflag, ref vyflag) != 0)
            return false;

        // test to make sure that the vertical alignment isn't bad...
        if (vnrec > 10000)
        {
            if (vertAlignmentPS != 0)
                P3EngVcAPI.TM_DeletePolyseg(vertAlignmentPS);

            return false;
        }

        int allocPsTemp = 0;

        // The node walk runs on a copy, which is deleted after the loop.
        if (P3EngVcAPI.TM_CopyPolyseg(vertAlignmentPS, ref allocPsTemp) != 0)
            return false;

        if (allocPsTemp != 0)
        {
            int firstNode = 0;
            int ptr1 = 0;

            P3EngVcAPI.TM_PolysegHead(allocPsTemp, ref firstNode, ref ptr1);

            double station = UndefinedValue;
            double elevation = UndefinedValue;
            double offset;
            NLLocation posDrape = NLLocation.GetInvalidLoc();

            int prevNode = 0;
            int nextNode = 0;

            // Nodes form a linked list ending at a zero handle; nextNode is reset each pass so a
            // node reporting no successor ends the loop.
            for (int node = firstNode; node != 0; node = nextNode)
            {
                int nodeType = 0;
                int attr1 = 0, attr2 = 0, attr3 = 0, attr4 = 0, attr5 = 0;
                double nodeStation = 0.0, nodeElevation = 0.0, nodeValue3 = 0.0, nodeValue4 = 0.0;

                nextNode = 0;

                P3EngVcAPI.TM_PolysegNode(node, ref nodeType, ref attr1, ref attr2, ref attr3, ref attr4, ref attr5,
                    ref prevNode, ref nextNode, ref nodeStation, ref nodeElevation, ref nodeValue3, ref nodeValue4);

                station = nodeStation;
                elevation = nodeElevation;

                // The node station is converted to meters to find its plan position on the
                // horizontal alignment; the returned offset is not used, and the node elevation
                // supplies the height.
                TryLocateStationPoint(roadIndex, halIndex, horzAlignmentPS, Document.TMUnitsToMeters(station), out posDrape, out offset);

                NLLocation pos = new NLLocation(posDrape.x, posDrape.y, elevation);

                // Only fully 3D positions are kept, and each point stores the station in its
                // original units.
                if (pos != null && pos.Is3d())
                    profilePoints.Add(new StationPoint(pos, station));

                prevNode = node;
            }

            P3EngVcAPI.TM_DeletePolyseg(allocPsTemp);
        }

        double pc_x = UndefinedValue;
        double pc_y = UndefinedValue;
        NLLocation sourcePoint = NLLocation.GetInvalidLoc();
        double sourceOffset;

        // Reads the first control point of the vertical polyline; nextX and nextY hold the
        // previous control point for the grade calculations below.
        if (P3EngVcAPI.TM_PlineGetCp(vsphpt, 1, ref pc_x, ref pc_y) != 0)
            return false;

        int count = 1;

        if (P3EngVcAPI.TM_PlineCpCount(vsphpt, ref count) != 0)
            return false;

        ValPOBElement lastPOB = new ValPOBElement(TpAPI.TpUnitsToMeters(pc_x), TpAPI.TpUnitsToMeters(pc_y));

        double[] arrayPoints = new double[7];

        int curveType = 1;
        int index = 1;
        double nextX = pc_x;
        double nextY = pc_y;
        double nextSegmentX = UndefinedValue;
        double nextSegmentY = UndefinedValue;

        double slope = 0.0;
        double nextSegmentSlope = UndefinedValue;

        // Visits control points 2 through count, because index is incremented first; for every
        // point except the last, the following point is also read to get the outgoing grade.
        while (index < count)
        {
            ++index;

            if (index <= count - 1)
            {
                if (P3EngVcAPI.TM_PlineGetCp(vsphpt, index + 1, ref nextSegmentX, ref nextSegmentY) != 0)
                    return false;

                if (P3EngVcAPI.TM_PlineGetCurveCp(vsphpt, index + 1, ref curveType, arrayPoints) != 0)
                    return false;
            }
            else
            {
                nextSegmentX = UndefinedValue;
                nextSegmentY = UndefinedValue;
            }

            if (P3EngVcAPI.TM_PlineGetCp(vsphpt, index, ref pc_x, ref pc_y) != 0)
                return false;

            if (P3EngVcAPI.TM_PlineGetCurveCp(vsphpt, index, ref curveType, arrayPoints) != 0)
                return false;

            // Grade into this PI from the previous control point, e.g. from (100, 10) to (200, 12)
            // gives 0.02; a following point at (300, 11) gives an outgoing grade of -0.01.
            slope = (pc_y - nextY) / (pc_x - nextX);
            nextSegmentSlope = UndefinedValue;

            if (NLConstants.IsMissingValue(nextSegmentX) == false)
            {
                nextSegmentSlope = (nextSegmentY - pc_y) / (nextSegmentX - pc_x);
            }

            TryLocateStationPoint(roadIndex, halIndex, horzAlignmentPS, Document.TMUnitsToMeters(pc_x), out sourcePoint, out sourceOffset);

            // 3 - SYM_PARABOLA
            if (curveType == 3)
            {
                // get the points before and after the PI
                NLLocation locationPC = NLLocation.GetInvalidLoc();
                NLLocation locationExit = NLLocation.GetInvalidLoc();

                double stationPC = UndefinedValue;
                double stationExit = UndefinedValue;
                double length = UndefinedValue;

                // Picks the profile points on either side of the PI station: stationPC becomes the
                // last point visited before the first point past the PI, and the span between them
                // is used as the curve length.
                foreach (StationPoint sp in profilePoints)
                {
                    if ((stationPC != UndefinedValue) && (stationPC < pc_x) && (sp.Station > pc_x))
                    {
                        locationExit = new NLLocation(sp.Point.x, sp.Point.y, sp.Point.z);
                        stationExit = sp.Station;
                        length = stationExit - stationPC;

                        break;
                    }

                    locationPC = new NLLocation(sp.Point.x, sp.Point.y, sp.Point.z);
                    stationPC = sp.Station;
                }

                // Standard symmetric-parabola extremum with stationPC as the curve start. With
                // grades 0.02 and -0.01, length 100, stationPC 150 and PI elevation 12, the
                // station is 150 + 66.67 = 216.67 and the elevation is 12 - 50 × (0.02 - 0.0133) =
                // 11.667.
                double highLowElevation = pc_y - 0.5 * length * (slope + slope * slope / (nextSegmentSlope - slope));
                double highLowStation = stationPC - length * slope / (nextSegmentSlope - slope);

                // add the high or low point of the vertical curve
                if ((highLowStation > stationPC) && (highLowStation < stationExit)
                    && (((highLowElevation > locationPC.z) && (highLowElevation > locationExit.z))
                    || ((highLowElevation < locationPC.z) && (highLowElevation < locationExit.z))))
                {
                    TryLocateStationPoint(roadIndex, halIndex, horzAlignmentPS, Document.TMUnitsToMeters(highLowStation), out sourcePoint, out sourceOffset);
                    NLLocation loc = new NLLocation(sourcePoint.x, sourcePoint.y, highLowElevation);

                    if (loc != null && loc.Is3d())
                        profilePoints.Add(new StationPoint(loc, highLowStation));
                }
            }

            // The current PI becomes the previous control point for the next grade.
            nextX = pc_x;
            nextY = pc_y;
        }

        return true;
    }

    /// <summary>
    /// Converts the station, elevation and length from Tp units to meters and returns a symmetric
    /// parabola element built from them.
    /// </summary>
    protected ValPIBasedElement CreateSymmetricParabola(double station, double elevation, double length, double gradeIn, double gradeOut)
    {
        ValPISymParabolaWithLength parabola = new ValPISymParabolaWithLength(TpAPI.TpUnitsToMeters(station),
            TpAPI.TpUnitsToMeters(elevation), TpAPI.TpUnitsToMeters(length));
        return parabola;
    }
}
