/*
 * Converts between roadway distances, stations and station equations through the P3EngVcAPI TM_*
 * calls, and builds offset cross-section polylines and template shape polysegs. Distances and
 * stations are passed in and out in meters and converted to TM user units with
 * Document.MetersToTMUnits and TMUnitsToMeters around each native call. Every native call signals
 * success with a zero return, and each method stops at the first non-zero status, returning false
 * or null. Native polysegs are created with TM_NewPolyseg and must be released with
 * TM_DeletePolyseg, either in a finally block or through PolysegHandle.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.ProData;
using Brimeto.SCS900.Framework.Data;
namespace Brimeto.SCS900.Data.ProData;

internal partial class CrossSectionReader
{
    /// <summary>
    /// Sentinel that out values hold until a native call succeeds; callers can compare against it
    /// to detect an unset result.
    /// </summary>
    private const double UndefinedValue = -9.99e+27;

    #region Roadway Distance/Elevation/Station Conversion

    /// <summary>
    /// Goes from a distance in meters to a station and line number on alignment nHal, back to a
    /// length, then locates that length on polyseg nPolyseg. dblResult comes from
    /// NLLocation.Inverse from the origin to the located X/Y. nReserved is not read.
    /// </summary>
    public bool GetStationAzimuth(int nReserved, int nHal, int nPolyseg, double dblDistance, out double dblResult)
    {
        P3EngVcAPIContants.tmPOINT3D tmPoint = default(P3EngVcAPIContants.tmPOINT3D);
        double dblPointArc = 0, dblPointX = 0, dblPointY = 0;
        int nPoly = 0;
        dblResult = UndefinedValue;

        // A distance equal to the sentinel is treated as unset and fails immediately, leaving
        // dblResult at the sentinel.
        if (dblDistance == UndefinedValue)
        {
            return false;
        }

        double dblStation = UndefinedValue;
        int nLine = 0;
        // Convert input distance to TM user units
        if (P3EngVcAPI.TM_LengthToStationHal(Document.MetersToTMUnits(dblDistance), nHal, ref dblStation, ref nLine) != 0)
        {
            return false;
        }

        double dblLength = UndefinedValue;
        // The length used on the polyseg is the one recomputed from the station and line, not the
        // converted input distance.
        if (P3EngVcAPI.TM_StationToLengthHal(dblStation, nLine, nHal, ref dblLength) != 0)
        {
            return false;
        }

        if (P3EngVcAPI.TM_LocateStationOnPolyseg(nPolyseg, dblLength, ref nPoly, ref tmPoint, ref dblPointArc, ref dblPointX, ref dblPointY) != 0)
        {
            return false;
        }

        // Inverse runs from a location at (0, 0), so the result depends only on the located
        // point's X and Y.
        NLLocation p3Loc = new NLLocation(0, 0);
        p3Loc.Inverse(new NLLocation(dblPointX, dblPointY), out dblResult);
        return true;
    }

    /// <summary>
    /// Converts a distance in meters along inRoadInfo.Hal to a station in meters plus the line
    /// index the station lies on. On failure the station stays at the sentinel and false is
    /// returned.
    /// </summary>
    public bool GetSegmentStation(ProRoadInfo inRoadInfo, double dblDistance, out double dblStation, out int nLine)
    {
        double dblDist, dblTmDx;

        dblStation = UndefinedValue;
        // -1 marks no line until TM_LengthToStationHal fills it in.
        nLine = -1;
        //Convert input distance to TM user units
        dblTmDx = Document.MetersToTMUnits(dblDistance);
        dblDist = UndefinedValue;
        /* Get the current station value */
        if (P3EngVcAPI.TM_LengthToStationHal(dblTmDx, inRoadInfo.Hal, ref dblDist, ref nLine) != 0)
        {
            return false;
        }
        dblStation = Document.TMUnitsToMeters(dblDist);
        return true;
    }

    /// <summary>
    /// Inverse of GetSegmentStation: a station in meters and its line index give the distance in
    /// meters along the alignment.
    /// </summary>
    public bool GetStationFromSegment(ProRoadInfo inRoadInfo, double dblStation, int nLine, out double dblDistance)
    {
        double dblTmStation;
        dblDistance = UndefinedValue;
        /* Get the current distance value */
        dblTmStation = Document.MetersToTMUnits(dblStation);
        double dblTmDistance = UndefinedValue;
        if (P3EngVcAPI.TM_StationToLengthHal(dblTmStation, nLine, inRoadInfo.Hal, ref dblTmDistance) != 0)
        {
            return false;
        }
        dblDistance = Document.TMUnitsToMeters(dblTmDistance);
        return true;
    }

    /// <summary>
    /// The status of TM_GetNumberEquations is not checked; the method returns whatever count the
    /// call leaves, starting from 0.
    /// </summary>
    public int GetEquationCount(ProRoadInfo inRoadInfo)
    {
        int equationCount = 0;
        P3EngVcAPI.TM_GetNumberEquations(inRoadInfo.Hal, ref equationCount);
        return equationCount;
    }

    /// <summary>
    /// Reads equation nEquation of the alignment; the two values are converted to meters only when
    /// the call succeeds, and the direction output is discarded.
    /// </summary>
    public bool TryGetStationEquation(ProRoadInfo inRoadInfo, int nEquation, out double dblLine1, out double dblLine2)
    {
        int dir = 0;
        dblLine1 = UndefinedValue;
        dblLine2 = UndefinedValue;
        if (P3EngVcAPI.TM_GetStationEquation(inRoadInfo.Hal, nEquation, ref dblLine1, ref dblLine2, ref dir) != 0)
        {
            return false;
        }
        dblLine1 = Document.TMUnitsToMeters(dblLine1);
        dblLine2 = Document.TMUnitsToMeters(dblLine2);
        return true;
    }

    /// <summary>
    /// Needs at least two points, or null is returned. Points with Usage 0 are projected onto the
    /// section plane and inserted in order into a new polyseg, which is offset by
    /// -dblPositionOffset. The offset nodes are then projected back onto the map, and each keeps
    /// the name and usage of its source point.
    /// </summary>
    public ProXSectionPolyline BuildXSectionPolyline(double dblPositionOffset, ProXSectionPolyline p3XsPoly, IXSectionPlane pIXSectionPlane)
    {
        /* The points of the input cross section are mapped onto the section plane,
         * offset by the given distance and mapped back onto the map. */
        double x, y;
        int newNode = 0;
        int polyline = 0;
        int polyline2 = 0;
        int polynewvertexptr = 0;

        if (p3XsPoly.PointCount < 2)
        {
            return null;
        }

        try
        {
            if (P3EngVcAPI.TM_NewPolyseg(ref polyline) != 0)
            {
                return null;
            }

            int afterNode = 0;
            // Maps each inserted node handle to its source point, so offset nodes can be matched
            // back through their xref field.
            Dictionary<int, ProXSectionPoint> sourcePoints = new Dictionary<int, ProXSectionPoint>();
            for (int point = 0; point < p3XsPoly.PointCount; point++)
            {
                if (((ProXSectionPoint)p3XsPoly.GetPoint(point)).Usage == 0)
                {
                    NLLocation localPt;
                    pIXSectionPlane.MapPointOntoXSection(((INLPointLocation)p3XsPoly.GetPoint(point)).Location, out localPt);
                    x = Document.MetersToTMUnits(localPt.x);
                    y = Document.MetersToTMUnits(localPt.y);
                    // A non-zero polynewvertexptr is also treated as failure; the finally block
                    // still deletes the partly built polyseg.
                    if (P3EngVcAPI.TM_InsertPointPolyseg(x, y, 0, polyline, afterNode, 1, 0, 0, 0, 0, 0, "", ref newNode, ref polynewvertexptr) != 0
                        || polynewvertexptr != 0)
                    {
                        return null;
                    }
                    sourcePoints.Add(newNode, p3XsPoly.GetPoint(point) as ProXSectionPoint);
                    // Each point goes after the previous one, so the polyseg keeps the input order
                    // of the points with Usage 0.
                    afterNode = newNode;
                }
            }

            // The offset is negated. For example, an offset of 2.0 m passes -MetersToTMUnits(2.0)
            // to TM_OffsetPolyseg.
            if (P3EngVcAPI.TM_OffsetPolyseg(polyline, -1 * Document.MetersToTMUnits(dblPositionOffset), ref polyline2) != 0)
            {
                return null;
            }

            int geomf = 0, transf = 0;
            // Only the geometry head is used; the transform head is ignored.
            if (P3EngVcAPI.TM_PolysegHead(polyline2, ref geomf, ref transf) != 0)
            {
                return null;
            }

            ProXSectionPolyline xsPoly = null;
            int polysegnode = geomf;

            PolysegAPIConstants.POLYSEG_NODE pPolysegPnt = new PolysegAPIConstants.POLYSEG_NODE();
            // Walks the node chain from the head through each node's next link until it reaches 0.
            while (polysegnode != 0)
            {
                int nPoint = 0, nFlag = 0, nName = 0, nStatus = 0, nPrev = 0, nNext = 0;
                double nodeX = 0, nodeY = 0, nodeZ = 0, nodeStation = 0;
                // Several outputs are routed into the same variable and discarded; only the
                // coordinates, station and next link are used.
                if (P3EngVcAPI.TM_PolysegNode(polysegnode, ref nFlag, ref nPoint, ref nPoint, ref nPoint, ref nName, ref nStatus, ref nPrev, ref nNext, ref nodeX, ref nodeY, ref nodeZ, ref nodeStation) != 0)
                {
                    return null;
                }
                P3EngVcAPI.TMO_MarshalPolysegNode(polysegnode, out pPolysegPnt);
                // The dictionary indexer throws KeyNotFoundException if an offset node's xref does
                // not match an inserted node.
                ProXSectionPoint pref = sourcePoints[pPolysegPnt.xref.ToInt32()];
                NLLocation xsLoc = new NLLocation(Document.TMUnitsToMeters(nodeX), Document.TMUnitsToMeters(nodeY), 0);
                NLLocation mapLoc;
                pIXSectionPlane.MapXSectionPtOntoMap(xsLoc, out mapLoc);
                ProXSectionPoint xsGPoint = new ProXSectionPoint(
                    Document,
                    mapLoc,
                    ((ProPoint)pref).NameBytes,
                    Document.TMUnitsToMeters(nodeStation),
                    pref.Usage);

                // The first node creates the result polyline with the source's roadway, side and
                // template attributes; later nodes are appended. If the chain is empty, null is
                // returned.
                if (xsPoly == null)
                {
                    xsPoly = new ProXSectionPolyline(Document, (ProPoint)xsGPoint, p3XsPoly.RoadwayID, p3XsPoly.LrSide, p3XsPoly.TemplateIndex, p3XsPoly.SitIndex, p3XsPoly.TemplateUse);
                }
                else
                {
                    xsPoly.AddPoint(xsGPoint);
                }

                polysegnode = nNext;
            }
            return xsPoly;
        }
        finally
        {
            /* free up the polysegs */
            if (polyline != 0)
            {
                P3EngVcAPI.TM_DeletePolyseg(polyline);
            }
            if (polyline2 != 0)
            {
                P3EngVcAPI.TM_DeletePolyseg(polyline2);
            }
        }
    }

    private static void EnsureSupported(int nCode, IntPtr pos)
    {
        if (!IsSupported(nCode))
        {
            return;
        }
    }

    private static void EnsureSupportedIndex(int nCode, int nIndex)
    {
        if (!IsSupported(nCode))
        {
            return;
        }
    }

    /// <summary>
    /// Returns 0 for codes IsSupported accepts, 1 only for codes 99 and 101, and 0 for any other
    /// code; the pointer and value arguments are not read.
    /// </summary>
    private static int CheckCodeStatus(int nCode, IntPtr pos1, IntPtr pos2, int nValue)
    {
        if (IsSupported(nCode))
        {
            return 0;
        }
        if (nCode == 99 || nCode == 101)
        {
            return 1;
        }
        return 0;
    }

    private static bool IsSupported(int nCode)
    {
        switch (nCode)
        {
            case -3:
            case 1:
            case 2:
            case 3:
            case 4:
            case 12:
                return true;
            default:
                return false;
        }
    }
    #endregion//Roadway Distance/Elevation/Station Conversion

    #region Templates

    internal partial class PolysegHandle : IDisposable
    {
        int polysegHandle;

        public PolysegHandle()
        {
            polysegHandle = 0;
            if (P3EngVcAPI.TM_NewPolyseg(ref polysegHandle) != 0)
            {
                polysegHandle = -1;
            }
        }

        ~PolysegHandle()
        {
            // Passes true whenever the handle is nonzero, so a finalized instance still deletes a
            // live polyseg; a -1 handle is skipped by the > 0 test.
            this.Dispose(polysegHandle != 0);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only positive handles are deleted and then zeroed, so repeated Dispose calls do
                // nothing further.
                if (polysegHandle > 0)
                {
                    P3EngVcAPI.TM_DeletePolyseg(polysegHandle);
                    polysegHandle = 0;
                }
            }
        }

        public int Handle
        {
            get
            {
                return polysegHandle;
            }
        }

        /// <summary>
        /// Loads shape shapeId of template templateId into this polyseg and fills dataBuff; false
        /// is returned without a call when the handle is invalid. The ratio and count outputs are
        /// discarded.
        /// </summary>
        public bool TryGetShape(int templateId, int shapeId, ref int shapeType, ref int tmPnts, ref byte[] dataBuff)
        {
            if (polysegHandle <= 0)
            {
                return false;
            }
            double ratio = 0;
            int numComps = 0;
            return (P3EngVcAPI.TM_GetShape(templateId, shapeId, polysegHandle,
                                            ref ratio, ref numComps, ref numComps,
                                            ref shapeType, ref numComps, ref numComps, ref numComps,
                                            ref tmPnts, ref numComps, ref numComps, ref numComps,
                                            dataBuff) == 0);
        }

        /// <summary>
        /// Reads the template header, then scans that side's shapes from the highest index down. It
        /// returns a handle loaded with the first shape whose type equals nShapeType, or null if
        /// none loads. The caller owns the returned handle and must dispose it.
        /// </summary>
        public static PolysegHandle OpenShape(int nFile, int nIndex, int nSide, int nPortion, int nTemplate, int nShapeType, ref double templateStation)
        {
            int flags = 0, leftCount = 0, rightCount = 0;
            // Single buffer reused as the feature output of the header and shape calls.
            byte[] tempFeatures = new byte[17];

            if (P3EngVcAPI.TM_GetHeaderTemplate(nFile, nIndex, nPortion, nTemplate, ref templateStation, ref flags, ref leftCount, ref rightCount, tempFeatures) != 0)
            {
                return null;
            }

            // Side 0 selects the left shape count; any other side value selects the right count.
            int shapeCount = (nSide == 0) ? leftCount : rightCount;
            for (int k = shapeCount - 1; k >= 0; k--)
            {
                double dblValue = UndefinedValue;
                int templateId = 0, shapeId = 0, returnIn = 0;

                // Only templateId and shapeId are used; the remaining outputs are collected in
                // shared throwaway variables.
                if (P3EngVcAPI.TM_GetShapeinTemplate(nFile, nIndex, nPortion, nTemplate, nSide, k,
                                                  ref dblValue, ref dblValue, ref dblValue, ref templateId, ref shapeId,
                                                  ref returnIn, ref returnIn, ref returnIn, ref returnIn, ref returnIn,
                                                  ref returnIn, ref returnIn, ref returnIn, ref returnIn, ref returnIn,
                                                  ref returnIn, ref returnIn, ref returnIn, ref returnIn, ref returnIn) != 0)
                {
                    continue;
                }

                int shapeType = 0, active = 0, pointCount = 0, lastValue = 0;
                if (P3EngVcAPI.TM_GetShapeHeader(templateId, shapeId, ref dblValue,
                                                ref returnIn, ref returnIn, ref shapeType, ref returnIn, ref returnIn, ref returnIn,
                                                ref active, ref returnIn, ref returnIn, ref returnIn, ref returnIn,
                                                ref pointCount, ref lastValue, tempFeatures) != 0
                    || nShapeType != shapeType)
                {
                    continue;
                }

                PolysegHandle tp = new PolysegHandle();
                if (tp.Handle <= 0)
                {
                    // A handle that failed to allocate holds -1, so there is no native polyseg to
                    // delete before moving on.
                    continue;
                }

                int numOfPnts = 0, tmPnts = 0;
                if (P3EngVcAPI.TM_GetShape(templateId, shapeId, tp.Handle,
                                        ref dblValue, ref returnIn, ref returnIn,
                                        ref numOfPnts, ref returnIn, ref returnIn, ref returnIn,
                                        ref tmPnts, ref returnIn, ref returnIn, ref returnIn, tempFeatures) == 0)
                {
                    return tp;
                }
                // Releases the polyseg of a shape that failed to load before trying the next lower
                // index.
                tp.Dispose();
            }
            return null;
        }
    }

    #endregion//Templates
}
