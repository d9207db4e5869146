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
    private bool TryBuildPolylines(
      int hal,
      int polyseg,
      double station,
      IXSectionPlane plane,
      bool omitCodes,
      out List<ProXSectionPolyline> output)
    {
      output = (List<ProXSectionPolyline>) null;
      int head = 0;
      int headInfo = 0;
      P3EngVcAPI.TM_PolysegHead(polyseg, ref head, ref headInfo);
      if (head == 0)
        return false;
      int previousNode = 0;
      int node = head;
      output = new List<ProXSectionPolyline>();
      NLLocation nlLocation1 = (NLLocation) null;
      ProXSectionPolyline polyline = (ProXSectionPolyline) null;
      while (node != 0)
      {
        int unused = 0;
        int nodeType = 0;
        int nextNode = 0;
        double num1 = 0.0;
        double num2 = 0.0;
        double num3 = 0.0;
        double num4 = 0.0;
        P3EngVcAPI.TM_GetPointPolyseg(polyseg, node, 256, ref num1, ref num2, ref num3, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, this.lookupTable);
        P3EngVcAPI.TM_PolysegNode(node, ref nodeType, ref unused, ref unused, ref unused, ref unused, ref unused, ref previousNode, ref nextNode, ref num1, ref num2, ref num3, ref num4);
        if (nodeType == 3)
          return false;
        double meters1 = this.Document.TMUnitsToMeters(num1);
        double meters2 = this.Document.TMUnitsToMeters(num2);
        double meters3 = this.Document.TMUnitsToMeters(num3);
        NLLocation input1 = new NLLocation(meters1, meters2, meters3);
        NLLocation output3;
        plane.MapXSectionPtOntoMap(input1, out output3);
        int present = num1 >= 0.0 ? 1 : 0;
        ProXSectionPoint proXsectionPoint1 = new ProXSectionPoint(this.Document, output3, omitCodes ? (byte[]) null : this.lookupTable, station, 0);
        if (polyline == null)
        {
          polyline = new ProXSectionPolyline(this.Document, proXsectionPoint1, 0, present, -1, -1, 0);
        }
        else
        {
          if (nlLocation1 != null && nlLocation1.x < -0.01 && input1.x > 0.01)
          {
            double num5 = NLMath.LinearInterpolate(nlLocation1.x, input1.x, 0.0, nlLocation1.y, input1.y);
            plane.MapXSectionPtOntoMap(new NLLocation(0.0, num5), out output3);
            ProXSectionPoint proXsectionPoint2 = new ProXSectionPoint(this.Document, output3, !omitCodes ? new byte[2]
            {
              (byte) 67,
              (byte) 76
            } : (byte[]) null, station, 0);
            polyline.AddPoint(proXsectionPoint2);
          }
          polyline.AddPoint(proXsectionPoint1);
        }
        previousNode = node;
        node = nextNode;
        nlLocation1 = input1;
      }
      output.Add(polyline);
      return true;
    }

    private bool TryBuildEmptyPolylines(
      int hal,
      int polyseg,
      double station,
      IXSectionPlane plane,
      bool omitCodes,
      out List<ProXSectionPolyline> output)
    {
      output = (List<ProXSectionPolyline>) null;
      return true;
    }

    private bool TryLocateStation(int hal, int polyseg, double station, int segment, out double length, out double azimuth)
    {
      length = -9.99e+27;
      azimuth = -9.99e+27;
      int line = 0;
      P3EngVcAPIContants.tmPOINT3D pointContext = default(P3EngVcAPIContants.tmPOINT3D);
      double distance = 0.0;
      double x = 0.0;
      double y = 0.0;
      double e = 0.0;
      if (P3EngVcAPI.TM_StationToLengthHal(station, segment, hal, ref e) != 0 || P3EngVcAPI.TM_LocateStationOnPolyseg(polyseg, e, ref line, ref pointContext, ref distance, ref x, ref y) != 0)
        return false;
      NLLocation nlLocation1 = new NLLocation(0.0, 0.0);
      NLLocation input = new NLLocation(x, y);
      nlLocation1.Inverse(input, out azimuth);
      length = e;
      return true;
    }

    private bool TryGetSectionAtMeters(int hal, int polyseg, double meters, bool hasTemplate, out ProXSection output)
    {
      output = (ProXSection) null;
      int segmentContext = 0;
      double distance = 0.0;
      if (P3EngVcAPI.TM_LengthToStationHal(this.Document.MetersToTMUnits(meters), hal, ref distance, ref segmentContext) != 0)
        return false;
      return this.TryLoadXSection(hal, polyseg, distance, segmentContext, hasTemplate, false, out output);
    }

    private bool TryGetSectionAtStation(int hal, int polyseg, double meters, bool hasTemplate, out ProXSection output)
    {
      output = (ProXSection) null;
      int segmentContext = 0;
      double distance = 0.0;
      if (P3EngVcAPI.TM_LengthToStationHal(this.Document.MetersToTMUnits(meters), hal, ref distance, ref segmentContext) != 0)
        return false;
      return this.TryLoadXSection(hal, polyseg, distance, segmentContext, hasTemplate, true, out output);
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
      output = (ProXSection) null;
      if (!skipCache)
      {
        output = this.bufferPool.Find(hal, station, segment);
        if (output != null)
          return true;
      }
      double sectionStation;
      NLLocation centerPoint;
      double direction;
      ProDataIPC.PRO_XSECTION_POLYLINE[] lines;
      List<ProDataIPC.PRO_XSECTION_SEGMENT[]> segments;
      if (P3EngVcAPI.TMO_GetXSection((TMFormatUnits.LinearType) GlobalData.RoadContext.GetTMFormatUnitInt(), hal, polyseg, station, segment, hasTemplate, skipCache, out sectionStation, out centerPoint, out direction, out lines, out segments) == 0)
        return false;
      List<ProXSectionPolyline> sectionPolylineList;
      if (lines.Length == 0)
      {
        sectionPolylineList = new List<ProXSectionPolyline>();
      }
      else
      {
        sectionPolylineList = new List<ProXSectionPolyline>();
        for (int index1 = 0; index1 < lines.Length; ++index1)
        {
          ProDataIPC.PRO_XSECTION_POLYLINE prQuotXsectionPolyline = lines[index1];
          NLLocation nlLocation1 = new NLLocation(prQuotXsectionPolyline.FirstPoint.X, prQuotXsectionPolyline.FirstPoint.Y, prQuotXsectionPolyline.FirstPoint.Z);
          ProXSectionPoint pt = new ProXSectionPoint(this.Document, nlLocation1, prQuotXsectionPolyline.FirstPoint.Name, prQuotXsectionPolyline.FirstPoint.Station, prQuotXsectionPolyline.FirstPoint.Usage);
          pt.IsHidden = prQuotXsectionPolyline.FirstPoint.TieToGround;
          ProXSectionPolyline output2 = new ProXSectionPolyline(this.Document, pt, prQuotXsectionPolyline.RoadwayID, prQuotXsectionPolyline.Side, prQuotXsectionPolyline.TemplateIndex, prQuotXsectionPolyline.SITIndex, prQuotXsectionPolyline.Usage);
          output2.SetTextBytes(prQuotXsectionPolyline.Name);
          ProDataIPC.PRO_XSECTION_SEGMENT[] prQuotXsectionSegmentArray = segments[index1];
          for (int index2 = 0; index2 < prQuotXsectionSegmentArray.Length; ++index2)
          {
            ProDataIPC.PRO_XSECTION_SEGMENT prQuotXsectionSegment = prQuotXsectionSegmentArray[index2];
            NLLocation output1 = new NLLocation(prQuotXsectionSegment.Point2.X, prQuotXsectionSegment.Point2.Y, prQuotXsectionSegment.Point2.Z);
            ProXSectionPoint proXsectionPoint = new ProXSectionPoint(this.Document, output1, prQuotXsectionSegment.Point2.Name, prQuotXsectionSegment.Point2.Station, prQuotXsectionSegment.Point2.Usage);
            proXsectionPoint.IsHidden = prQuotXsectionSegment.Point2.TieToGround;
            output2.AddPoint(proXsectionPoint);
          }
          sectionPolylineList.Add(output2);
        }
      }
      IXSectionPlane plane = new CPBasedXSectionPlane(centerPoint, direction, false);
      output = new ProXSection(this.Document, sectionStation, centerPoint, direction, plane, sectionPolylineList);
      if (!skipCache)
        this.bufferPool.Insert(output, hal, station, segment);
      return true;
    }

    public bool TryGetRoadXSections(
      ProRoadInfo i,
      Action n,
      ref ProXSections x)
    {
      x = (ProXSections) null;
      this.GetXsectionCount();
      double station = double.MinValue;
      double lastLength = 0.0;
      int segmentContext = 0;
      int nextSegment = 0;
      int flags = 0;
      List<ProXSection> proXsectionList = new List<ProXSection>();
      ulong num = 0;
      while (P3EngVcAPI.TM_FindXsection(station, segmentContext, 5, ref station, ref lastLength, ref segmentContext, ref nextSegment, ref flags) == 0)
      {
        ProXSection output;
        if (!this.TryLoadXSection(i.Hal, i.AlignmentPolySeg, station, segmentContext, i.HasTemplate, false, out output))
          continue;
        if (n != null && num++ % 50UL == 0UL)
          n();
        proXsectionList.Add(output);
      }
      x = new ProXSections(proXsectionList);
      return true;
    }

    private bool TryApplySlopes(int i, ProXSection n)
    {
      Dictionary<ulong, IXSectionSlope> x = new Dictionary<ulong, IXSectionSlope>();
      return this.CollectSlopeRoadways(i, n, ref x) && this.AddPolylineSlopes(n, ref x);
    }
  }
}
