/*
 * Turns template-based cross-section data into slope objects stored in a shared dictionary keyed
 * by roadway, slope index and side. CollectSlopeRoadways walks the cross-section's polylines and
 * calls BuildHeaderSlopes once per roadway. BuildHeaderSlopes reads the template header (per-side
 * slope counts, template station, flags) and fills the dictionary through AddSlopesForOffset for
 * SCS900 roads or AddSlopesForStation otherwise. Both loops fetch each slope's shape through
 * GetCachedTemplateSlope, which keeps opened handles and slope kinds in designCaches so repeated
 * reads reuse them. Entries go in with Add, so a key already in the dictionary would throw.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Data;
using Brimeto.SCS900.Data.ProData;
using Brimeto.SCS900.Data.ProData.TMFormatUnits;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Resources;
namespace Brimeto.SCS900.Data.ProData;

/// <summary>
/// Reads cross-section slopes from template based cross-sections
/// </summary>
internal partial class CrossSectionReader
{
    /// <summary>
    /// Reads the slopes of every roadway found in the given cross-section.
    /// </summary>
    /// <param name="designIndex"></param>
    /// <param name="xSection"></param>
    /// <param name="slopeDictionary"></param>
    /// <returns></returns>
    private bool CollectSlopeRoadways(int designIndex, ProXSection xSection, ref Dictionary<ulong, IXSectionSlope> slopeDictionary)
    {
        // Vars
        Dictionary<int, bool> checkedRoadwayDict = new Dictionary<int, bool>();

        // Several polylines can carry the same RoadwayID; the dictionary below makes sure each
        // roadway's slopes are built only once per cross-section.
        foreach (ProXSectionPolyline polyline in xSection.GetPolylines(1u))
        {
            // each roadway is read only once
            if (checkedRoadwayDict.Count != 0 && checkedRoadwayDict.ContainsKey(polyline.RoadwayID) && checkedRoadwayDict[polyline.RoadwayID])
                continue;

            // Only true is ever stored, so reaching this line means the key is absent and Add
            // cannot throw.
            checkedRoadwayDict.Add(polyline.RoadwayID, true);
            // The station is converted from meters to TM units here; only the offset path in
            // BuildHeaderSlopes uses it.
            BuildHeaderSlopes(Document.MetersToTMUnits(xSection.Station), designIndex, polyline.RoadwayID, polyline.TemplateIndex, ref slopeDictionary);
        }

        // Always true; a roadway whose header cannot be read is skipped silently rather than
        // failing the call.
        return true;
    }

    /// <summary>
    /// Reads the template header and the left/right slopes of the given roadway.
    /// </summary>
    /// <param name="station"></param>
    /// <param name="designIndex"></param>
    /// <param name="roadwayId"></param>
    /// <param name="templateIndex"></param>
    /// <param name="slopeDictionary"></param>
    private void BuildHeaderSlopes(double station, int designIndex, int roadwayId, int templateIndex, ref Dictionary<ulong, IXSectionSlope> slopeDictionary)
    {
        // vars
        int rightSlopeCount = 0;
        double templateStation;
        int flags = 0;
        int portion = 0;
        int leftSlopeCount = 0;

        // Starts as UndefinedValue and is then filled by ref from the header call.
        templateStation = UndefinedValue;

        // get template details from TGM
        if (P3EngVcAPI.TM_GetHeaderTemplate(designIndex, roadwayId, portion, templateIndex, ref templateStation, ref flags, ref leftSlopeCount, ref rightSlopeCount, primaryBuffer) != 0)
            return;

        // Reaching here means TM_GetHeaderTemplate returned zero; any nonzero result adds nothing
        // for this roadway. Side 0 is left and 1 is right, matching the direction mapping in the
        // add methods.
        if (Document.IsSCS900Road())
        {
            AddSlopesForOffset(station, designIndex, roadwayId, 0, templateIndex, leftSlopeCount, templateStation, flags, ref slopeDictionary);

            AddSlopesForOffset(station, designIndex, roadwayId, 1, templateIndex, rightSlopeCount, templateStation, flags, ref slopeDictionary);
        }
        else
        {
            AddSlopesForStation(designIndex, roadwayId, 0, templateIndex, leftSlopeCount, ref slopeDictionary);

            AddSlopesForStation(designIndex, roadwayId, 1, templateIndex, rightSlopeCount, ref slopeDictionary);
        }
    }

    /// <summary>
    /// Builds the slopes on one side from the template alone. Slope kind 3 gives a conditional
    /// slope labelled with the side only, kind 1 gives cut, and any other kind gives fill. Shapes
    /// that come back null are skipped, and CreateSlope may also return null, in which case nothing
    /// is added.
    /// </summary>
    private void AddSlopesForStation(int designIndex, int roadwayId, int side, int templateIndex, int slopeCount, ref Dictionary<ulong, IXSectionSlope> slopeDictionary)
    {
        // local variables to hold the labels
        NLSmartString lbl_line_0, lbl_line_1;
        NLSmartString emptyText = NLSmartString.Empty;
        // Stays 0 for every slope read here.
        int subIndex = 0;

        // Walks indices from last to first, e.g. slopeCount 3 gives 2, 1, 0; a count of zero or
        // less runs no iterations.
        for (int slopeIndex = slopeCount - 1; slopeIndex >= 0; slopeIndex--)
        {
            int slopeKind = 0;
            PolysegHandle shape = GetCachedTemplateSlope(designIndex, roadwayId, side, subIndex, templateIndex, slopeIndex, ref slopeKind);
            if (shape == null)
                continue;

            IXSectionSlope slope = null;
            SlopeDirectionType direction = side == 0 ? SlopeDirectionType.Left : SlopeDirectionType.Right;
            NLSmartString sideText = direction == SlopeDirectionType.Left ? SCS900Strings.Left : SCS900Strings.Right;

            if (slopeKind == 3)
            {
                // conditional slope
                lbl_line_1 = NLSmartString.FromFixedText("", sideText, emptyText);
                lbl_line_0 = SCS900Strings.Lbl_RoadwayTieFormat(NLSmartString.From(roadwayId), lbl_line_1);
                slope = CreateSlope(shape, direction, SlopeType.Conditional, lbl_line_0);
            }
            else
            {
                // Every kind other than 1 falls to fill here, including a kind left at 0 by the
                // shape lookup.
                SlopeType slopeType = slopeKind == 1 ? SlopeType.Cut : SlopeType.Fill;
                NLSmartString typeText = slopeType == SlopeType.Cut ? SCS900Strings.Lbl_Cut : SCS900Strings.Lbl_Fill;
                lbl_line_1 = NLSmartString.FromFixedText("", sideText, typeText);
                lbl_line_0 = SCS900Strings.Lbl_RoadwayTieFormat(NLSmartString.From(roadwayId), lbl_line_1);
                slope = CreateSlope(shape, direction, slopeType, lbl_line_0);
            }

            // add slopes to the dictionary
            if (slope != null)
                slopeDictionary.Add(KeyPacker.PackThreeIndex(roadwayId, slopeIndex, side), slope);
        }
    }

    /// <summary>
    /// Creates a slope from the segments of the given template shape.
    /// </summary>
    /// <param name="shape"></param>
    /// <param name="direction"></param>
    /// <param name="type"></param>
    /// <param name="labelText"></param>
    /// <returns></returns>
    private IXSectionSlope CreateSlope(PolysegHandle shape, SlopeDirectionType direction, SlopeType type, NLSmartString labelText)
    {
        HingePoint hingePoint;
        NLSmartString segmentLabel;

        // A handle of zero or below is treated as not open.
        if (shape == null || shape.Handle <= 0)
            return null;

        List<List<NLLocation>> slopeLocs = null;
        // Segments are read in the road context's TM format unit; if the call reports failure no
        // slope is built.
        if (!P3EngVcAPI.TMO_GetTemplateSegments((LinearType)GlobalData.RoadContext.GetTMFormatUnitInt(), shape.Handle, ref slopeLocs))
            return null;

        IXSectionSlope xSlope = null;
        // One hinge at the origin is shared by the slope and every sub-slope created below.
        hingePoint = new HingePoint(new NLLocation(0d, 0d));

        // a single segment gives a single or multi node slope
        if (slopeLocs.Count == 1)
        {
            // A lone segment with fewer than two points cannot give a gradient, so no slope is
            // produced.
            if (slopeLocs[0].Count < 2)
                return null;

            // The gradient comes from the last two points only; e.g. a two-point segment gives a
            // single-node slope, while a four-point one gives a multi-node slope that keeps all
            // four points but still takes its value from the final pair.
            double slope = NLMath.SlopeBetweenXSectionLoc(slopeLocs[0][slopeLocs[0].Count - 1], slopeLocs[0][slopeLocs[0].Count - 2], false);
            if (slopeLocs[0].Count == 2)
                xSlope = new SingleNodeXSectionSlope(labelText, hingePoint, slope, type, direction, false);
            else
                xSlope = new MultiNodeXSectionSlope(labelText, hingePoint, slope, type, direction, slopeLocs[0], false);
            return xSlope;
        }

        // several segments give a conditional slope
        xSlope = new ConditionalXSectionSlope(labelText, hingePoint, type, direction, false);
        // Counts only segments actually added, so labels stay consecutive: segments of 3, 1 and 2
        // points become sub-slopes 0 and 1.
        int i = 0;
        foreach (List<NLLocation> segment in slopeLocs)
        {
            if (segment.Count < 2)
                continue;

            // Each sub-slope's gradient also comes from the last two points of its own segment.
            double slopeCDSC = NLMath.SlopeBetweenXSectionLoc(segment[segment.Count - 1], segment[segment.Count - 2], false);
            segmentLabel = NLSmartString.FromFixedText("", labelText, NLSmartString.From(i));

            // NOTE: order of insertion is important
            if (segment.Count == 2)
                ((ConditionalXSectionSlope)xSlope).AddSlope(new SingleNodeXSectionSlope(segmentLabel,
                                                                hingePoint, slopeCDSC,
                                                                type,
                                                                direction,
                                                                false));
            else
                ((ConditionalXSectionSlope)xSlope).AddSlope(new MultiNodeXSectionSlope(segmentLabel,
                                                                hingePoint, slopeCDSC,
                                                                type,
                                                                direction,
                                                                segment,
                                                                false));
            i++;
        }

        return xSlope;
    }

    /// <summary>
    /// Same loop, labels and cut/fill/conditional choice as AddSlopesForStation, but hands the
    /// converted station, design, roadway, sub index, template station and flags to the CreateSlope
    /// overload that takes them.
    /// </summary>
    private void AddSlopesForOffset(double station, int designIndex, int roadwayId, int side, int templateIndex, int slopeCount, double templateStation, int flags, ref Dictionary<ulong, IXSectionSlope> slopeDictionary)
    {
        // local variables to hold the labels
        NLSmartString lbl_line_0, lbl_line_1;
        NLSmartString emptyText = NLSmartString.Empty;
        int subIndex = 0;

        for (int slopeIndex = slopeCount - 1; slopeIndex >= 0; slopeIndex--)
        {
            int slopeKind = 0;
            PolysegHandle shape = GetCachedTemplateSlope(designIndex, roadwayId, side, subIndex, templateIndex, slopeIndex, ref slopeKind);
            if (shape == null)
                continue;

            IXSectionSlope slope = null;
            SlopeDirectionType direction = side == 0 ? SlopeDirectionType.Left : SlopeDirectionType.Right;
            NLSmartString sideText = direction == SlopeDirectionType.Left ? SCS900Strings.Left : SCS900Strings.Right;

            if (slopeKind == 3)
            {
                // conditional slope
                lbl_line_1 = NLSmartString.FromFixedText("", sideText, emptyText);
                lbl_line_0 = SCS900Strings.Lbl_RoadwayTieFormat(NLSmartString.From(roadwayId), lbl_line_1);
                slope = CreateSlope(shape, station, designIndex, roadwayId, subIndex, direction, SlopeType.Conditional, lbl_line_0, templateStation, flags);
            }
            else
            {
                SlopeType slopeType = slopeKind == 1 ? SlopeType.Cut : SlopeType.Fill;
                NLSmartString typeText = slopeType == SlopeType.Cut ? SCS900Strings.Lbl_Cut : SCS900Strings.Lbl_Fill;
                lbl_line_1 = NLSmartString.FromFixedText("", sideText, typeText);
                lbl_line_0 = SCS900Strings.Lbl_RoadwayTieFormat(NLSmartString.From(roadwayId), lbl_line_1);
                slope = CreateSlope(shape, station, designIndex, roadwayId, subIndex, direction, slopeType, lbl_line_0, templateStation, flags);
            }

            // add slopes to the dictionary
            if (slope != null)
                slopeDictionary.Add(KeyPacker.PackThreeIndex(roadwayId, slopeIndex, side), slope);
        }
    }

    /// <summary>
    /// Memoises shapes by design, roadway, side, sub index, template and shape type, and returns
    /// the stored template station through the ref argument on a hit.
    /// </summary>
    private PolysegHandle GetCachedSlope(int designIndex, int roadwayId, int side, int subIndex, int templateIndex, int shapeType, ref double templateStation)
    {
        CacheEntry entry;
        CacheKey key = new CacheKey(designIndex, roadwayId, side, subIndex, templateIndex, shapeType);
        if (sectionSlopeCache.ContainsKey(key))
        {
            entry = sectionSlopeCache[key];
            templateStation = entry.Station;
            return entry.Shape;
        }

        PolysegHandle shape = PolysegHandle.OpenShape(designIndex, roadwayId, side, subIndex, templateIndex, shapeType, ref templateStation);
        // The result is stored even when OpenShape returned null, so a failed open is not retried
        // for the same key.
        sectionSlopeCache[key] = new CacheEntry(shape, templateStation);
        return shape;
    }

    /// <summary>
    /// Like GetCachedSlope but keyed by slope index, and it returns the slope kind by ref. A cached
    /// null shape comes back as null on every later call, which the callers skip.
    /// </summary>
    private PolysegHandle GetCachedTemplateSlope(int designIndex, int roadwayId, int side, int subIndex, int templateIndex, int slopeIndex, ref int slopeKind)
    {
        DesignEntry entry;
        DesignKey key = new DesignKey(designIndex, roadwayId, side, subIndex, templateIndex, slopeIndex);
        if (designCaches.ContainsKey(key))
        {
            entry = designCaches[key];
            slopeKind = entry.SlopeKind;
            return entry.Shape;
        }

        PolysegHandle shape = PolysegHandle.OpenShape(designIndex, roadwayId, side, subIndex, templateIndex, slopeIndex, ref slopeKind);
        designCaches[key] = new DesignEntry(shape, slopeKind);
        return shape;
    }
}
