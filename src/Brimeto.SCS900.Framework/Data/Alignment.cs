using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Converter.Formatters;

namespace Brimeto.SCS900.Framework.Data
{
    /// <summary>
    /// A road alignment: stations (meters along it), offsets (positive to the right), cross-sections and
    /// design grade; station text through ICustomDoubleFormatter.
    /// </summary>
    public interface IGCAlignment : IGCShapeObject, ICustomDoubleFormatter
    {
        string Name { get; }
        string FullName { get; }
        bool IsOpen { get; }
        int RoadID { get; }
        int HalID { get; }

        /// <summary>The first and last stations of the road, and the range of its horizontal alignment.</summary>
        StationPoint StartStationPoint { get; }
        StationPoint EndStationPoint { get; }
        StationPoint HalStartStationPoint { get; }
        StationPoint HalEndStationPoint { get; }

        /// <summary>The interval stepping goes by.</summary>
        double StationInterval { get; set; }
        StationPoint GetNextStation(StationPoint currentStationPt, bool bUseOffsetPointForInCorner);
        StationPoint GetPreviousStation(StationPoint currentStationPt, bool bUseOffsetPointForInCorner);
        bool GetFirstTemplateStation(ref StationPoint firstTemplateStationPt, ref string firstTemplateName);
        bool GetNextTemplateStation(StationPoint currentStationPt, ref StationPoint nextTemplateStationPt, ref string nextTemplateName);
        bool GetPrevTemplateStation(StationPoint currentStationPt, ref StationPoint prevTemplateStationPt, ref string prevTemplateName);
        int GetNumberOfStationEquations();
        bool GetStationEquation(int ndx, ref double backStation, ref double aheadStation);

        NLLocation ConvertPlanCoordsToXS(double dStation, NLLocation mapLoc);
        NLLocation ConvertXSCoordsToPlan(double dStation, NLLocation xLoc);

        /// <summary>The plan direction of the cross-section at the station (radians counter-clockwise from east).</summary>
        bool GetStationAzimuth(double dStation, out double dXSectionAngle);
        bool GetOffsetLoc(StationPoint stationPt, double dOffset, out NLLocation offsetStationPt, out double dXSectionAngle);
        bool GetStationOffsetOfPoint(NLLocation loc, out StationPoint stationPt, out double dOffset, bool bAllowPastLineEnds);
        double GetSurfaceGradeFromXSection(NLLocation loc, double roadSubgrade, ShapeOffsetType subgradeType);
        IGCXSection GetXSection(StationPoint stationPt);
        IGCXSection GetXSection(StationPoint stationPt, bool bIncludeSlopes);
    }

    /// <summary>A document of road designs, one of whose alignments is active.</summary>
    public interface IGCShapeRoadDocument : IGCShapeObjectDocument
    {
    }
}
