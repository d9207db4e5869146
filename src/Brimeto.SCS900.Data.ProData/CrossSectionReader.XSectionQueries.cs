/*
 * Builds road cross-section data at a station by calling the P3EngVcAPI template and alignment
 * engine. Stations come in as meters and are converted to TM units for each engine call, then
 * results are converted back. CreateSlope finds a template at the station, or interpolates one
 * toward an extension template, and turns the engine's segment lists into single-node, multi-node
 * or conditional slope objects. The cross-section getters use stored sections where the road has
 * them and otherwise call BuildXSection, which locates the station's point and azimuth, creates an
 * empty section and inserts it into bufferPool. GetStationOffset and TryLocateStationPoint convert
 * between plan coordinates and station or offset.
 */
using System;
using System.Collections.Generic;

// common
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Data.ProData;

using Brimeto.SCS900.Data.ProData.P3EngVcAPIContants;
using Brimeto.SCS900.Data.ProData.TMFormatUnits;
namespace Brimeto.SCS900.Data.ProData;

internal partial class CrossSectionReader
{
    /// <summary>
    /// Creates a slope from the template found at the current station, or from the
    /// slope extension interpolated between the last template station and the current one.
    /// </summary>
    private IXSectionSlope CreateSlope(PolysegHandle sourceTemplate, double stationCurrent, int designIndex, int roadwayId, int subIndex, SlopeDirectionType slopeDirection, SlopeType slopeType, NLSmartString smartString, double originalExtensionsStation, int codeProperties)
    {
        // An invalid source handle yields no slope; the source is also the start template when
        // interpolating toward an extension below.
        if (sourceTemplate == null || sourceTemplate.Handle <= 0)
            return null;

        PolysegHandle resultTemplate = sourceTemplate;

        int found = 0;
        int resultIndex = -1;
        // The engine call must return 0 and report found == 1; any other result falls through to
        // the extension lookup.
        if (P3EngVcAPI.TM_FindTemplate(stationCurrent, designIndex, roadwayId, subIndex, 2, codeProperties, ref resultIndex, ref found) == 0 && found == 1)
        {
            // Cut maps to 1, Fill to 2, and any other slope type to 3; Left maps to direction 0
            // and every other direction to 1.
            int shapeType = 3;
            if (slopeType == SlopeType.Cut)
                shapeType = 1;
            else
            if (slopeType == SlopeType.Fill)
                shapeType = 2;

            double useStation = stationCurrent;
            resultTemplate = GetCachedSlope(designIndex, roadwayId,
                                            (slopeDirection == SlopeDirectionType.Left) ? 0 : 1,
                                            subIndex, resultIndex, shapeType, ref useStation);
        }
        else
        {
            int extensionFound = 0;
            int extensionIndex = -1;
            // The return code is ignored here; only extensionFound decides whether an extension
            // template is used.
            P3EngVcAPI.TM_FindTemplate(stationCurrent, designIndex, roadwayId, subIndex, 5, codeProperties, ref extensionIndex, ref extensionFound);

            if (extensionFound == 1)
            {
                double lastXSectionTemplateStation = originalExtensionsStation;
                // When the current station is within station tolerance of
                // originalExtensionsStation, the start is snapped to it so the interpolation
                // starts and ends at exactly the same station.
                if (NLMath.IsZeroStationDistance(stationCurrent - lastXSectionTemplateStation))
                    lastXSectionTemplateStation = stationCurrent;

                // GetCachedSlope may overwrite useStation by reference; its value afterwards is
                // passed as the extension station to TMO_CreateTemplateAtStation.
                double useStation = stationCurrent;
                int shapeType = 3;
                if (slopeType == SlopeType.Cut)
                    shapeType = 1;
                else
                    if (slopeType == SlopeType.Fill)
                    shapeType = 2;

                PolysegHandle currentTemplate = GetCachedSlope(designIndex, roadwayId,
                                                               (slopeDirection == SlopeDirectionType.Left) ? 0 : 1,
                                                               subIndex, extensionIndex, shapeType, ref useStation);
                if (currentTemplate != null && currentTemplate.Handle > 0)
                {
                    // The fresh handle receives the interpolated template and is adopted only when
                    // the engine returns 0 and reports the template complete; otherwise
                    // resultTemplate stays the source template.
                    PolysegHandle newTemplate = new PolysegHandle();
                    bool templateComplete = false;
                    if (P3EngVcAPI.TMO_CreateTemplateAtStation(newTemplate.Handle, sourceTemplate.Handle, currentTemplate.Handle,
                                                               lastXSectionTemplateStation, useStation, stationCurrent,
                                                               ref templateComplete) == 0 && templateComplete)
                    {
                        resultTemplate = newTemplate;
                    }
                }
            }
        }

        // Reached with null when GetCachedSlope returned null in the found-template branch.
        if (resultTemplate == null)
            return null;

        List<List<NLLocation>> polySections = null;
        // Segments are requested in the road context's current TM format units; a failed read
        // produces no slope.
        if (!P3EngVcAPI.TMO_GetTemplateSegments((LinearType)GlobalData.RoadContext.GetTMFormatUnitInt(), resultTemplate.Handle, ref polySections))
            return null;

        // All slopes share a hinge at the local origin, so their points are relative to the hinge.
        HingePoint hingePoint = new HingePoint(new NLLocation(0, 0));

        // One segment list gives a plain slope; zero lists, or two or more, go to the default
        // branch, so zero lists return an empty conditional slope.
        switch (polySections.Count)
        {
            case 1:
                if (polySections[0].Count >= 2)
                {
                    // The slope of the final leg comes from the last two points, e.g. for (0,0),
                    // (2,-1), (5,-2) it uses (5,-2) and (2,-1).
                    double lastSlopeFromHinge = NLMath.SlopeBetweenXSectionLoc(polySections[0][polySections[0].Count - 1], polySections[0][polySections[0].Count - 2], false);
                    // Two points form one straight leg; more points keep the whole polyline in a
                    // multi-node slope.
                    if (polySections[0].Count == 2)
                        return new SingleNodeXSectionSlope(smartString, hingePoint, lastSlopeFromHinge, slopeType, slopeDirection, false);
                    else
                        return new MultiNodeXSectionSlope(smartString, hingePoint, lastSlopeFromHinge, slopeType, slopeDirection, polySections[0], false);
                }
                // A single list with fewer than two points yields null at the end of the method.
                break;
            default:
                ConditionalXSectionSlope condSlope = new ConditionalXSectionSlope(smartString, hingePoint, slopeType, slopeDirection, false);
                // The condition counter advances only for usable lists, e.g. lists of 3, 1 and 2
                // points get conditions 0 and 1.
                int condition = 0;
                foreach (List<NLLocation> currentSlope in polySections)
                {
                    if (currentSlope.Count >= 2)
                    {
                        double lastSlopeFromHinge = NLMath.SlopeBetweenXSectionLoc(currentSlope[currentSlope.Count - 1], currentSlope[currentSlope.Count - 2], false);
                        // Each alternative gets its own label built from the fixed text, the
                        // parent smart string and its condition index.
                        NLSmartString newSmartString = NLSmartString.FromFixedText("visual inspection", smartString, NLSmartString.From(condition));
                        if (currentSlope.Count == 2)
                            condSlope.AddSlope(new SingleNodeXSectionSlope(newSmartString, hingePoint, lastSlopeFromHinge, slopeType, slopeDirection, false));
                        else
                            condSlope.AddSlope(new MultiNodeXSectionSlope(newSmartString, hingePoint, lastSlopeFromHinge, slopeType, slopeDirection, currentSlope, false));

                        condition++;
                    }
                }
                return condSlope;
        }
        return null;
    }

    /// <summary>
    /// Gets the cross-section at the station, building one when the road has no cross-sections.
    /// </summary>
    public bool TryGetXSection(ProRoadInfo roadInfo, StationPoint stationPoint, out ProXSection xSection)
    {
        xSection = null;
        // Roads without stored cross-sections get an empty section built at the station.
        if (!roadInfo.HasXSection)
            return BuildXSection(roadInfo, stationPoint, out xSection);

        // Unlike TryLoadXSection, a failed lookup here returns false rather than building a
        // section.
        return TryGetSectionAtStation(roadInfo.Hal, roadInfo.AlignmentPolySeg, stationPoint.Station, roadInfo.HasTemplate, out xSection);
    }

    /// <summary>
    /// Loads the cross-section at the station, falling back to building one.
    /// </summary>
    public bool TryLoadXSection(ProRoadInfo roadInfo, StationPoint stationPoint, out ProXSection xSection)
    {
        xSection = null;
        if (roadInfo.HasXSection && TryGetSectionAtMeters(roadInfo.Hal, roadInfo.AlignmentPolySeg, stationPoint.Station, roadInfo.HasTemplate, out xSection))
            return true;

        return BuildXSection(roadInfo, stationPoint, out xSection);
    }

    /// <summary>
    /// Loads the cross-section at the station and adds the template slopes when it has none,
    /// falling back to building one.
    /// </summary>
    public bool GetXSectionWithSlopes(ProRoadInfo roadInfo, StationPoint stationPoint, out ProXSection xSection)
    {
        xSection = null;
        if (roadInfo.HasXSection && TryGetSectionAtMeters(roadInfo.Hal, roadInfo.AlignmentPolySeg, stationPoint.Station, roadInfo.HasTemplate, out xSection))
        {
            // Template slopes are applied only when the road has templates and the loaded section
            // has none yet.
            if (roadInfo.HasTemplate && xSection.GetNumOfXSectionSlopes() == 0)
                TryApplySlopes(roadInfo.RoadID, xSection);

            return true;
        }

        return BuildXSection(roadInfo, stationPoint, out xSection);
    }

    /// <summary>
    /// Builds an empty cross-section at the station on the alignment and caches it.
    /// </summary>
    public bool BuildXSection(ProRoadInfo roadInfo, StationPoint stationPoint, out ProXSection xSection)
    {
        xSection = null;

        double station = 0;
        int equation = 0;
        // The meter length becomes a TM station plus equation index; the same pair keys the
        // bufferPool entry below.
        if (P3EngVcAPI.TM_LengthToStationHal(Document.MetersToTMUnits(stationPoint.Station), roadInfo.Hal, ref station, ref equation) != 0)
            return false;

        double locatedDistance;
        double azimuth;
        // The azimuth from this call orients the cross-section plane.
        if (!TryLocateStation(roadInfo.Hal, roadInfo.AlignmentPolySeg, station, equation, out locatedDistance, out azimuth))
            return false;

        NLLocation location;
        double normalAzimuth;
        if (!TryLocateStationPoint(roadInfo.RoadID, roadInfo.Hal, roadInfo.AlignmentPolySeg, stationPoint.Station, out location, out normalAzimuth))
            return false;

        // When the located point has no elevation, the caller's valid elevation is kept.
        if (!location.Is3d() && !ReferenceEquals(stationPoint.Point, null) && stationPoint.Point.IsVerticalValid())
            location = new NLLocation(location.x, location.y, stationPoint.Point.z);

        stationPoint = new StationPoint(location, stationPoint.Station);

        IXSectionPlane plane = new CPBasedXSectionPlane(stationPoint.Point, azimuth, false);
        // The section starts with no polylines.
        xSection = new ProXSection(Document, stationPoint.Station, stationPoint.Point, azimuth, plane, new List<ProXSectionPolyline>());
        bufferPool.Insert(xSection, roadInfo.Hal, station, equation);
        return true;
    }

    /// <summary>
    /// Finds station and offset of a location on the alignment; outside the alignment's
    /// range both are invalid unless the range is ignored.
    /// </summary>
    public bool GetStationOffset(ProRoadInfo roadInfo, NLLocation location, out double station, out double offset, bool ignoreRange)
    {
        // Both outputs stay undefined on every early failure.
        station = UndefinedValue;
        offset = UndefinedValue;

        double easting = Document.MetersToTMUnits(location.x);
        double northing = Document.MetersToTMUnits(location.y);
        double tmStation = UndefinedValue;
        double tmOffset = UndefinedValue;
        int equation = 0;
        // The engine returns the offset before the station in argument order.
        if (P3EngVcAPI.TM_LocatePointPolysegHal(easting, northing, roadInfo.Hal, ref tmOffset, ref tmStation, ref equation) != 0)
            return false;

        // Converting station and equation back to a length gives a continuous distance comparable
        // with the alignment's start and end stations.
        if (P3EngVcAPI.TM_StationToLengthHal(tmStation, equation, roadInfo.Hal, ref station) != 0)
            return false;

        station = Document.TMUnitsToMeters(station);
        offset = Document.TMUnitsToMeters(tmOffset);
        if (ignoreRange)
            return true;

        // The range check is inclusive, e.g. with start 0 and end 500, 500.0 passes while 500.1
        // resets both outputs and returns false.
        if (station < roadInfo.HalStartStation.Station || station > roadInfo.HalEndStation.Station)
        {
            station = offset = UndefinedValue;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Locates the point of a station on the alignment, with its design elevation when available.
    /// </summary>
    public bool TryLocateStationPoint(int roadId, int hal, int polyseg, double station, out NLLocation location, out double normalAzimuth)
    {
        location = NLLocation.GetInvalidLoc();
        normalAzimuth = UndefinedValue;
        // The undefined sentinel is compared exactly; any other value goes to the engine.
        if (station == UndefinedValue)
            return false;

        double tmStation = UndefinedValue;
        int equation = 0;
        // Meters are converted to a station and then back to a TM-unit length, the measure that
        // TM_LocateStationOnPolyseg and TM_ComputeGradeVal take.
        if (P3EngVcAPI.TM_LengthToStationHal(Document.MetersToTMUnits(station), hal, ref tmStation, ref equation) != 0)
            return false;

        double length = UndefinedValue;
        if (P3EngVcAPI.TM_StationToLengthHal(tmStation, equation, hal, ref length) != 0)
            return false;

        int segment = 0;
        tmPOINT3D point = default(tmPOINT3D);
        double stationDirection = 0;
        double normalX = 0;
        double normalY = 0;
        if (P3EngVcAPI.TM_LocateStationOnPolyseg(polyseg, length, ref segment, ref point, ref stationDirection, ref normalX, ref normalY) != 0)
            return false;

        NLLocation origin = new NLLocation(0d, 0d);
        // The normal azimuth is the direction from the origin to the engine's normal vector.
        origin.Inverse(new NLLocation(normalX, normalY), out normalAzimuth);

        double x = Document.TMUnitsToMeters(point.x);
        double y = Document.TMUnitsToMeters(point.y);
        // Elevation stays undefined when no roadway profile is found or the grade computation
        // fails, yet the point is still returned with true.
        double elevation = UndefinedValue;

        // Only a non-negative index is used as a profile index.
        int valIndex = GetRoadwayVal(roadId, 0);
        if (valIndex >= 0)
        {
            int profile = 0;
            int profileType = 0;
            // The profile is read through the shared primaryBuffer.
            if (P3EngVcAPI.TM_GetVal(valIndex, ref profile, ref profileType, primaryBuffer) == 0)
            {
                double grade = UndefinedValue;
                if (P3EngVcAPI.TM_ComputeGradeVal(profile, length, ref profileType, ref elevation, ref grade) == 0)
                    elevation = Document.TMUnitsToMeters(elevation);
            }
        }

        location = new NLLocation(x, y, elevation);
        return true;
    }
}
