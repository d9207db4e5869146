/*
 * Loads road cross sections from the native TM engine and turns them into managed ProXSection
 * objects. TryGetRoadXSections steps through the sections the engine reports, loading each one
 * through TryLoadXSection. That method consults bufferPool first unless skipCache is set, then
 * calls TMO_GetXSection and converts the returned polylines and segments into ProXSectionPolyline
 * objects on a CPBasedXSectionPlane. The meter-based entry points first turn a length into a
 * station and segment context. TryBuildPolylines separately walks a polyseg's linked nodes,
 * mapping each one from section coordinates onto the map.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;
using TMFormatUnits = Brimeto.SCS900.Data.ProData.TMFormatUnits;
using ProDataIPC = Brimeto.SCS900.ProData.IPC.Shared;

namespace Brimeto.SCS900.Data.ProData
{
  internal partial class CrossSectionReader
  {
    /// <summary>
    /// Builds at most one polyline from the polyseg's node chain. It returns false if there is no
    /// head node or if any node has type 3; in the type-3 case, output is left as an empty list
    /// rather than null.
    /// </summary>
    private bool TryBuildPolylines(
      int hal,
      int polyseg,
      double station,
      IXSectionPlane plane,
      bool omitCodes,
      out List<ProXSectionPolyline> output)
    {
      output = null;
      int head = 0;
      int headInfo = 0;
      // A zero head means the polyseg has no nodes, so output stays null.
      P3EngVcAPI.TM_PolysegHead(polyseg, ref head, ref headInfo);
      if (head == 0)
        return false;
      int previousNode = 0;
      int node = head;
      output = new List<ProXSectionPolyline>();
      NLLocation previousXsLoc = null;
      ProXSectionPolyline polyline = null;
      while (node != 0)
      {
        int unused = 0;
        int nodeType = 0;
        int nextNode = 0;
        double nodeX = 0.0;
        double nodeY = 0.0;
        double nodeZ = 0.0;
        double nodeStation = 0.0;
        P3EngVcAPI.TM_GetPointPolyseg(polyseg, node, 256, ref nodeX, ref nodeY, ref nodeZ, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, this.lookupTable);
        P3EngVcAPI.TM_PolysegNode(node, ref nodeType, ref unused, ref unused, ref unused, ref unused, ref unused, ref previousNode, ref nextNode, ref nodeX, ref nodeY, ref nodeZ, ref nodeStation);
        if (nodeType == 3)
          return false;
        // Coordinates are converted from TM units to meters before mapping. In section space, x is
        // the offset from center and y is the elevation, as the interpolation below relies on.
        NLLocation xsLoc = new NLLocation(this.Document.TMUnitsToMeters(nodeX), this.Document.TMUnitsToMeters(nodeY), this.Document.TMUnitsToMeters(nodeZ));
        NLLocation mapLoc;
        plane.MapXSectionPtOntoMap(xsLoc, out mapLoc);
        // This is 1 for nodes at or right of the center (x >= 0). Only the first node's value
        // reaches the polyline constructor.
        int present = nodeX >= 0.0 ? 1 : 0;
        ProXSectionPoint point = new ProXSectionPoint(this.Document, mapLoc, omitCodes ? null : this.lookupTable, station, 0);
        if (polyline == null)
        {
          polyline = new ProXSectionPolyline(this.Document, point, 0, present, -1, -1, 0);
        }
        else
        {
          // When consecutive nodes cross from left to right of center, a center point is inserted.
          // The 0.01 tolerance means nodes within that distance of center do not trigger it. For
          // example, nodes at (-2, 10) and (2, 12) give an elevation of 11 at x = 0.
          if (previousXsLoc != null && previousXsLoc.x < -0.01 && xsLoc.x > 0.01)
          {
            double centerElevation = NLMath.LinearInterpolate(previousXsLoc.x, xsLoc.x, 0.0, previousXsLoc.y, xsLoc.y);
            plane.MapXSectionPtOntoMap(new NLLocation(0.0, centerElevation), out mapLoc);
            // The inserted center point carries a fixed two-byte code unless omitCodes is set.
            ProXSectionPoint centerPoint = new ProXSectionPoint(this.Document, mapLoc, !omitCodes ? new byte[2]
            {
              67,
              76
            } : null, station, 0);
            polyline.AddPoint(centerPoint);
          }
          polyline.AddPoint(point);
        }
        previousNode = node;
        node = nextNode;
        previousXsLoc = xsLoc;
      }
      output.Add(polyline);
      return true;
    }

    /// <summary>
    /// Reports success but yields null output, not an empty list, so callers must check for null.
    /// </summary>
    private bool TryBuildEmptyPolylines(
      int hal,
      int polyseg,
      double station,
      IXSectionPlane plane,
      bool omitCodes,
      out List<ProXSectionPolyline> output)
    {
      output = null;
      return true;
    }

    /// <summary>
    /// Converts station and segment to a TM-unit length along the alignment, locates that length on
    /// the polyseg, and derives the azimuth from the returned normal. On failure, both outputs stay
    /// UndefinedValue.
    /// </summary>
    private bool TryLocateStation(int hal, int polyseg, double station, int segment, out double length, out double azimuth)
    {
      length = UndefinedValue;
      azimuth = UndefinedValue;
      int line = 0;
      P3EngVcAPIContants.tmPOINT3D pointContext = default(P3EngVcAPIContants.tmPOINT3D);
      double distance = 0.0;
      double normalX = 0.0;
      double normalY = 0.0;
      double tmLength = 0.0;
      if (P3EngVcAPI.TM_StationToLengthHal(station, segment, hal, ref tmLength) != 0 || P3EngVcAPI.TM_LocateStationOnPolyseg(polyseg, tmLength, ref line, ref pointContext, ref distance, ref normalX, ref normalY) != 0)
        return false;
      NLLocation origin = new NLLocation(0.0, 0.0);
      NLLocation normal = new NLLocation(normalX, normalY);
      // The azimuth is that of the vector from the origin to the normal, i.e. the normal's
      // direction.
      origin.Inverse(normal, out azimuth);
      length = tmLength;
      return true;
    }

    /// <summary>
    /// Identical to TryGetSectionAtStation except that it passes skipCache false, so results are
    /// read from and stored in bufferPool.
    /// </summary>
    private bool TryGetSectionAtMeters(int hal, int polyseg, double meters, bool hasTemplate, out ProXSection output)
    {
      output = null;
      int segmentContext = 0;
      double station = 0.0;
      if (P3EngVcAPI.TM_LengthToStationHal(this.Document.MetersToTMUnits(meters), hal, ref station, ref segmentContext) != 0)
        return false;
      return this.TryLoadXSection(hal, polyseg, station, segmentContext, hasTemplate, false, out output);
    }

    /// <summary>
    /// The meters value is converted to a station just as in TryGetSectionAtMeters, but the cache
    /// is bypassed and skipCache is also forwarded to the engine.
    /// </summary>
    private bool TryGetSectionAtStation(int hal, int polyseg, double meters, bool hasTemplate, out ProXSection output)
    {
      output = null;
      int segmentContext = 0;
      double station = 0.0;
      if (P3EngVcAPI.TM_LengthToStationHal(this.Document.MetersToTMUnits(meters), hal, ref station, ref segmentContext) != 0)
        return false;
      return this.TryLoadXSection(hal, polyseg, station, segmentContext, hasTemplate, true, out output);
    }

    private bool TryLoadXSection(
      int hal,
      int polyseg,
      double station,
      int segment,
      bool hasTemplate,
      bool skipCache,
      out ProXSection output)
    {
      output = null;
      if (!skipCache)
      {
        // Cache entries are keyed by hal, requested station and segment.
        output = this.bufferPool.Find(hal, station, segment);
        if (output != null)
          return true;
      }
      double sectionStation;
      NLLocation centerPoint;
      double direction;
      ProDataIPC.PRO_XSECTION_POLYLINE[] lines;
      List<ProDataIPC.PRO_XSECTION_SEGMENT[]> segments;
      // For this call, zero means failure; this is the reverse of the TM_ calls above, where
      // nonzero means failure.
      if (P3EngVcAPI.TMO_GetXSection((TMFormatUnits.LinearType) GlobalData.RoadContext.GetTMFormatUnitInt(), hal, polyseg, station, segment, hasTemplate, skipCache, out sectionStation, out centerPoint, out direction, out lines, out segments) == 0)
        return false;
      List<ProXSectionPolyline> sectionPolylineList;
      // Both branches start empty, so a result with no lines becomes a section without polylines
      // rather than a failure.
      if (lines.Length == 0)
      {
        sectionPolylineList = new List<ProXSectionPolyline>();
      }
      else
      {
        sectionPolylineList = new List<ProXSectionPolyline>();
        for (int lineIndex = 0; lineIndex < lines.Length; ++lineIndex)
        {
          ProDataIPC.PRO_XSECTION_POLYLINE line = lines[lineIndex];
          NLLocation firstLocation = new NLLocation(line.FirstPoint.X, line.FirstPoint.Y, line.FirstPoint.Z);
          // Each polyline's points are FirstPoint followed by every segment's Point2, in order.
          // segments must be indexed in step with lines.
          ProXSectionPoint pt = new ProXSectionPoint(this.Document, firstLocation, line.FirstPoint.Name, line.FirstPoint.Station, line.FirstPoint.Usage);
          // Points tied to ground are flagged hidden.
          pt.IsHidden = line.FirstPoint.TieToGround;
          ProXSectionPolyline polyline = new ProXSectionPolyline(this.Document, pt, line.RoadwayID, line.Side, line.TemplateIndex, line.SITIndex, line.Usage);
          polyline.SetTextBytes(line.Name);
          ProDataIPC.PRO_XSECTION_SEGMENT[] lineSegments = segments[lineIndex];
          for (int segmentIndex = 0; segmentIndex < lineSegments.Length; ++segmentIndex)
          {
            ProDataIPC.PRO_XSECTION_SEGMENT lineSegment = lineSegments[segmentIndex];
            NLLocation location = new NLLocation(lineSegment.Point2.X, lineSegment.Point2.Y, lineSegment.Point2.Z);
            ProXSectionPoint point = new ProXSectionPoint(this.Document, location, lineSegment.Point2.Name, lineSegment.Point2.Station, lineSegment.Point2.Usage);
            point.IsHidden = lineSegment.Point2.TieToGround;
            polyline.AddPoint(point);
          }
          sectionPolylineList.Add(polyline);
        }
      }
      // The plane uses the center and direction returned by the engine, not values derived from
      // the requested station.
      IXSectionPlane plane = new CPBasedXSectionPlane(centerPoint, direction, false);
      output = new ProXSection(this.Document, sectionStation, centerPoint, direction, plane, sectionPolylineList);
      // The entry is stored under the requested station rather than sectionStation, so a repeat
      // request with the same arguments finds it.
      if (!skipCache)
        this.bufferPool.Insert(output, hal, station, segment);
      return true;
    }

    /// <summary>
    /// Always returns true. Stations whose load fails are skipped without notice, so the list can
    /// be shorter than the number of sections found.
    /// </summary>
    public bool TryGetRoadXSections(
      ProRoadInfo roadInfo,
      Action progressCallback,
      ref ProXSections xSections)
    {
      xSections = null;
      this.GetXsectionCount();
      // Starting at double.MinValue lets the first find return the earliest section. Each later
      // call continues from the station and segment context returned previously.
      double station = double.MinValue;
      double lastLength = 0.0;
      int segmentContext = 0;
      int nextSegment = 0;
      int flags = 0;
      List<ProXSection> xSectionList = new List<ProXSection>();
      ulong loadedCount = 0;
      while (P3EngVcAPI.TM_FindXsection(station, segmentContext, 5, ref station, ref lastLength, ref segmentContext, ref nextSegment, ref flags) == 0)
      {
        ProXSection output;
        if (!this.TryLoadXSection(roadInfo.Hal, roadInfo.AlignmentPolySeg, station, segmentContext, roadInfo.HasTemplate, false, out output))
          continue;
        // Because of short-circuiting, the counter advances only when a callback exists. The
        // callback then fires on the 1st, 51st, 101st and later loaded sections.
        if (progressCallback != null && loadedCount++ % 50UL == 0UL)
          progressCallback();
        xSectionList.Add(output);
      }
      xSections = new ProXSections(xSectionList);
      return true;
    }

    private bool TryApplySlopes(int roadId, ProXSection xSection)
    {
      Dictionary<ulong, IXSectionSlope> slopeDictionary = new Dictionary<ulong, IXSectionSlope>();
      // The dictionary is filled by CollectSlopeRoadways and then consumed by AddPolylineSlopes,
      // which runs only if collection succeeded.
      return this.CollectSlopeRoadways(roadId, xSection, ref slopeDictionary) && this.AddPolylineSlopes(xSection, ref slopeDictionary);
    }
  }
}
