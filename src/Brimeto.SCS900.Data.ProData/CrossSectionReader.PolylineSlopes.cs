/*
 * Turns a cross-section's polylines into slope objects and reconciles them with a caller-supplied
 * dictionary of roadway slopes keyed by packed roadway ID, side and point number.
 * AddPolylineSlopes handles each polyline first: hinge-only polylines record their left and right
 * hinge locations, and the rest go through BuildPolylineSlope, which maps points onto the section
 * plane and derives a slope, its type and its label. Cut and fill slopes are then paired by
 * CreateCutFillSlope with an opposite-type dictionary entry on the same roadway and side, and the
 * entry it uses is removed from the dictionary. Dictionary entries left after the loop are
 * re-hinged at the recorded hinge locations and added to the section too.
 */
using System.Collections.Generic;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.ProData;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Resources;
namespace Brimeto.SCS900.Data.ProData;

internal partial class CrossSectionReader
{
    #region Private

    /// <summary>
    /// Every path returns true. Apart from the single-leftover case, roadSlopes ends empty, because
    /// entries are removed as they are attached, paired or processed.
    /// </summary>
    private bool AddPolylineSlopes(ProXSection tblData, ref Dictionary<ulong, IXSectionSlope> roadSlopes) {
        // Hinge locations from polylines with TemplateUse of zero or less, keyed by PackTwoIndex
        // of the roadway ID with 0 for the left hinge and 1 for the right hinge. Dictionary.Add
        // throws if two such polylines give the same packed key.
        Dictionary<uint, NLLocation> newHingePts = new Dictionary<uint, NLLocation>();

        foreach (IGCPolyline polyline in tblData.GetPolylines(uint.MaxValue)) {
            ProXSectionPolyline poly = (ProXSectionPolyline)polyline;

            if (poly.TemplateUse <= 0) {
                newHingePts.Add(KeyPacker.PackTwoIndex(poly.RoadwayID, 0),
                    poly.LeftHingePoint.Location);
                newHingePts.Add(KeyPacker.PackTwoIndex(poly.RoadwayID, 1),
                    poly.RightHingePoint.Location);
                continue;
            }

            // Null when the hinge cannot be mapped onto the section plane or no points map; such
            // polylines are skipped.
            IXSectionSlope xSlope = BuildPolylineSlope(poly, tblData);

            if (xSlope == null) {
                continue;
            }

            // This is the same three-part key that roadSlopes uses, so a polyline with the same
            // roadway, SitIndex and side finds an existing entry.
            ulong key = KeyPacker.PackThreeIndex(poly.RoadwayID, poly.SitIndex, poly.LrSide);

            // A matching entry is attached to the new slope and removed, so the leftover stages
            // below do not add it a second time.
            if (roadSlopes.ContainsKey(key)) {
                ((BasedXSectionSlope)xSlope).AttachTemplateSlope(roadSlopes[key]);
                roadSlopes.Remove(key);
            }

            // Template slopes are added as they are, without looking for a partner.
            if (xSlope.SlopeType == SlopeType.Template) {
                tblData.AddXSectionSlope(new ProXSectionSlope(poly.RoadwayID, xSlope));
                continue;
            }

            // Looks among the remaining roadSlopes for an opposite-type slope on the same roadway
            // and side. When one is found, that entry is removed and a combined cut/fill slope
            // with the roadway ties label comes back. Otherwise the result is null and the slope
            // is added alone.
            var oldRoadSlope = CreateCutFillSlope(poly.RoadwayID, xSlope, ref roadSlopes,
                SCS900Strings.Lbl_RoadwayTiesFormat(NLSmartString.From(poly.RoadwayID),
                    (poly.LrSide == 0) ? SCS900Strings.Left : SCS900Strings.Right));

            if (oldRoadSlope != null) {
                tblData.AddXSectionSlope(new ProXSectionSlope(poly.RoadwayID,
                    oldRoadSlope));
            }
            else {
                tblData.AddXSectionSlope(new ProXSectionSlope(poly.RoadwayID, xSlope));
            }
        }

        // Each flag is true when GetSlopes(1) holds no slope whose direction value is 0 (first
        // flag) or 1 (second). They are read once here. The loop below clears a flag after it
        // enables one slope, so it enables at most one leftover slope per side value.
        bool lastRightSlopeApplied = (tblData.GetSlopes(1).Count(s => (int)s.SlopeDirection == 0) == 0);
        bool lastLeftSlopeApplied = (tblData.GetSlopes(1).Count(s => (int)s.SlopeDirection == 1) == 0);

        if (roadSlopes.Count == 0) {
            return true;
        }

        // With a single leftover entry, the slope is re-hinged and its Enable is set straight from
        // its side's flag, which can also switch it off. The entry stays in roadSlopes.
        if (roadSlopes.Count == 1) {
            var firstKV = roadSlopes.ElementAt(0);
            var templateSlope = firstKV.Value;

            if (templateSlope == null) {
                return true;
            }

            // track the right or left
            int lastRightLeft = (byte)(firstKV.Key >> 16) & 0x003;
            // Key layout as decoded in this file: roadway ID in the low 16 bits, side in bits
            // 16–17 and point number in bits 18–33. For key 0xD0007 the ID is 7, and 0xD0007 >> 16
            // is 13, so 13 & 3 gives side 1.
            int lastID = (int)(firstKV.Key & 0x0000FFFF);

            uint firstSampleIndexValue = KeyPacker.PackTwoIndex(lastID, lastRightLeft);

            // Only a roadway with a recorded hinge on that side gets the slope; otherwise nothing
            // is added.
            if (newHingePts.ContainsKey(firstSampleIndexValue)) {
                var location = newHingePts[firstSampleIndexValue];

                if (location != null) {
                    NLLocation newLocation;
                    tblData.XSectionPlane.MapPointOntoXSection(location, out newLocation);

                    var hinge = new HingePoint(newLocation);

                    // The stored slope is re-derived at the hinge after it is mapped onto this
                    // section's plane.
                    var newTempSlope = templateSlope.ComputeNewXSectionSlope(hinge);

                    ((BasedXSectionSlope)newTempSlope).Enable = (lastRightLeft == 0)
                                                                ? lastRightSlopeApplied
                                                                : lastLeftSlopeApplied;

                    tblData.AddXSectionSlope(new ProXSectionSlope(lastID, newTempSlope));
                }
            }

            return true;
        }

        // Each pass removes the first entry before handling it, and CreateCutFillSlope may also
        // remove its partner, so the loop ends once every entry has been taken. Null values and
        // entries without a recorded hinge are dropped.
        while (roadSlopes.Count > 0) {
            KeyValuePair<ulong, IXSectionSlope> firstPair = roadSlopes.ElementAt(0);

            ulong key = firstPair.Key;
            int lastID = (int)(key & 0x0000FFFF);
            int lastRightLeft = (byte)(key >> 16) & 0x003;
            IXSectionSlope slopeFind = roadSlopes[key];

            roadSlopes.Remove(key);

            if (slopeFind == null) {
                continue;
            }

            uint hingeKey = KeyPacker.PackTwoIndex(lastID, lastRightLeft);

            if (!newHingePts.ContainsKey(hingeKey)) {
                continue;
            }

            var location = newHingePts[hingeKey];

            if (location == null) {
                continue;
            }

            NLLocation newLocation;
            tblData.XSectionPlane.MapPointOntoXSection(location, out newLocation);

            var hinge = new HingePoint(newLocation);

            slopeFind = slopeFind.ComputeNewXSectionSlope(hinge);
            var renderTag = NLSmartString.From(lastID);
            var nameTag = SCS900Strings.Lbl_RoadwayTiesFormat(
                renderTag, (lastRightLeft == 0) ? SCS900Strings.Left
                                                : SCS900Strings.Right);

            // Template slopes are added alone. The first one per side value is enabled while that
            // side's flag is still set.
            if (slopeFind.SlopeType == SlopeType.Template) {
                if (lastRightLeft == 0) {
                    if (lastRightSlopeApplied) {
                        ((BasedXSectionSlope)slopeFind).Enable = true;
                        lastRightSlopeApplied = false;
                    }
                }

                if (lastRightLeft == 1) {
                    if (lastLeftSlopeApplied) {
                        ((BasedXSectionSlope)slopeFind).Enable = true;
                        lastLeftSlopeApplied = false;
                    }
                }

                tblData.AddXSectionSlope(new ProXSectionSlope(lastID, slopeFind));
            }
            else {
                // slopeFind is passed as the template, so its opposite-type partner is sought
                // among the entries still in roadSlopes with the same ID and side.
                IXSectionSlope sideSlope =
                    CreateCutFillSlope(lastID, slopeFind, ref roadSlopes, nameTag);

                // With no partner, slopeFind is added alone and enabled per side in the same way.
                if (sideSlope == null) {
                    if (lastRightLeft == 0) {
                        if (lastRightSlopeApplied) {
                            ((BasedXSectionSlope)slopeFind).Enable = true;
                            lastRightSlopeApplied = false;
                        }
                    }

                    if (lastRightLeft == 1) {
                        if (lastLeftSlopeApplied) {
                            ((BasedXSectionSlope)slopeFind).Enable = true;
                            lastLeftSlopeApplied = false;
                        }
                    }

                    tblData.AddXSectionSlope(new ProXSectionSlope(lastID, slopeFind));
                }
                else {
                    // With a partner, Enable is set on slopeFind, which is one of the two slopes
                    // handed to the combined slope, and the combined slope is what is added.
                    if (lastRightLeft == 0) {
                        if (lastRightSlopeApplied) {
                            ((BasedXSectionSlope)slopeFind).Enable = true;
                            lastRightSlopeApplied = false;
                        }
                    }

                    if (lastRightLeft == 1) {
                        if (lastLeftSlopeApplied) {
                            ((BasedXSectionSlope)slopeFind).Enable = true;
                            lastLeftSlopeApplied = false;
                        }
                    }

                    tblData.AddXSectionSlope(new ProXSectionSlope(lastID,
                                                 sideSlope));
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Returns null when slopes is empty, when no entry matches tieID and the template's side, or
    /// when no matching entry has the opposite type. Otherwise it removes the chosen entry,
    /// re-hinges it at the template's hinge and wraps both slopes in a CutFillXSectionSlope named
    /// tieName.
    /// </summary>
    private IXSectionSlope CreateCutFillSlope(int tieID, IXSectionSlope templateSlope,
                                              ref Dictionary<ulong, IXSectionSlope> slopes, NLSmartString tieName) {

        if (slopes.Count <= 0) {
            return null;
        }

        var sType = templateSlope.SlopeType;
        // The partner type sought is Fill for a Cut template and Cut for any other type, including
        // Template.
        SlopeType type = (sType == SlopeType.Cut) ? SlopeType.Fill : SlopeType.Cut;

        var sDir = templateSlope.SlopeDirection;
        // Left stays Left and any other direction becomes Right. Its byte value is compared with
        // the side bits of each key.
        SlopeDirectionType direction = (sDir == SlopeDirectionType.Left) ? SlopeDirectionType.Left :
                                           SlopeDirectionType.Right;

        // Sift through dictionary finding all entries
        var hingePoints = new List<ulong>();

        // Collects every key whose side and roadway ID match, without changing slopes.
        for (int i = 0; i < slopes.Count; i++) {
            KeyValuePair<ulong, IXSectionSlope> pair = slopes.ElementAt(i);

            int lastRightLeft = (byte)(pair.Key >> 16) & 0x003;
            ulong tag = pair.Key;
            int lastID = (int)(tag & 0x0000FFFF);

            if ((lastRightLeft == (byte)direction) && (lastID == tieID)) {
                // match
                hingePoints.Add(tag);
            }
        }

        if (hingePoints.Count == 0) {
            return null;
        }

        IXSectionSlope retSlope = null;

        // isolate the list to a single item
        if (hingePoints.Count == 1) {
            // A single candidate is used only if it is non-null and of the wanted type, and only
            // then is it removed.
            retSlope = slopes[hingePoints[0]];

            if ((retSlope != null) && (retSlope.SlopeType == type)) {
                retSlope = retSlope.ComputeNewXSectionSlope(templateSlope.HingePoint);
                slopes.Remove(hingePoints[0]);
            }
            else {
                retSlope = null;
            }
        }
        else {
            // We need to really do some work, this is bad...
            int maxIndex = -1;
            int lowestPtNum = int.MaxValue;

            // Among several candidates, the one of the wanted type with the lowest point number
            // from bits 18–33 wins. On a tie the earlier one is kept because the test is strict.
            // For point numbers 5 and 2, the entry with 2 is chosen.
            for (int i = 0; i < hingePoints.Count; i++) {
                retSlope = slopes[hingePoints[i]];

                if ((retSlope != null) && (retSlope.SlopeType == type)) {
                    int ptNum = (int)((hingePoints[i] >> 18) & 0xFFFF);

                    if (ptNum < lowestPtNum) {
                        lowestPtNum = ptNum;
                        maxIndex = i;
                    }
                }
            }

            // Nothing is removed when no candidate has the wanted type.
            if (maxIndex >= 0) {
                retSlope = slopes[hingePoints[maxIndex]];
                slopes.Remove(hingePoints[maxIndex]);

                retSlope = retSlope.ComputeNewXSectionSlope(templateSlope.HingePoint);
            }
            else {
                retSlope = null;
            }
        }

        if (retSlope == null) {
            return null;
        }

        // For a Cut or Fill template, this order always puts the Fill slope first and the Cut
        // slope second. Hinge and direction come from the template.
        if (templateSlope.SlopeType != SlopeType.Cut) {
            return new CutFillXSectionSlope(templateSlope, retSlope, tieName,
                                            templateSlope.HingePoint, templateSlope.SlopeDirection);
        }

        return new CutFillXSectionSlope(retSlope, templateSlope, tieName,
                                        templateSlope.HingePoint, templateSlope.SlopeDirection);
    }

    /// <summary>
    /// Returns null for a null polyline, a TemplateUse of zero or less, a hinge that fails to map,
    /// or when no points map. Points that fail to map are dropped without notice.
    /// </summary>
    private IXSectionSlope BuildPolylineSlope(ProXSectionPolyline slopeLine, ProXSection section) {
        if (slopeLine == null) {
            return null;
        }

        if (slopeLine.TemplateUse <= 0) {
            return null;
        }

        List<NLLocation> locs = new List<NLLocation>();
        NLLocation hingeLoc;

        // On side 0, points 0 to PointCount−2 are mapped in order and the right hinge is used.
        // Otherwise, points PointCount−1 down to 1 are mapped and the left hinge is used. For four
        // points, side 0 gives p0, p1, p2 and the other side gives p3, p2, p1.
        if (slopeLine.LrSide == 0) {
            for (int i = 0; i < slopeLine.PointCount - 1; i++) {
                NLLocation newLoc;

                if (section.XSectionPlane.MapPointOntoXSection(slopeLine.GetPoint(i).Location,
                                                               out newLoc)) {
                    locs.Add(newLoc);
                }
            }

            if (!section.XSectionPlane.MapPointOntoXSection(slopeLine.RightHingePoint.Location,
                                                            out hingeLoc)) {
                return null;
            }
        }
        else {
            for (int i = slopeLine.PointCount - 1; i > 0; i--) {
                NLLocation newLoc;

                if (section.XSectionPlane.MapPointOntoXSection(slopeLine.GetPoint(i).Location,
                                                               out newLoc)) {
                    locs.Add(newLoc);
                }
            }

            if (!section.XSectionPlane.MapPointOntoXSection(slopeLine.LeftHingePoint.Location,
                                                            out hingeLoc)) {
                return null;
            }
        }

        if (locs.Count < 1) {
            return null;
        }

        NLLocation loc0;
        NLLocation loc1;

        // The slope comes from the first two mapped points, or from the only mapped point and the
        // hinge.
        if (locs.Count == 1) {
            loc0 = locs[0];
            loc1 = hingeLoc;
        }
        else {
            loc0 = locs[0];
            loc1 = locs[1];
        }

        double slope = NLMath.SlopeBetweenXSectionLoc(loc0, loc1, slopeLine.LrSide == 0);

        SlopeType type;

        // TemplateUse 3 gives Template and 1 gives Cut. Every other positive value, such as 2,
        // gives Fill.
        switch (slopeLine.TemplateUse) {
            case 3:
                type = SlopeType.Template;
                break;

            case 1:
                type = SlopeType.Cut;
                break;

            default:
                type = SlopeType.Fill;
                break;
        }

        // LrSide 0 is Left and any other value is Right, matching the hinge and point order chosen
        // above.
        SlopeDirectionType direction = (slopeLine.LrSide == 0) ? SlopeDirectionType.Left : SlopeDirectionType.Right;

        NLSmartString name = NLSmartString.Empty;

        NLSmartString sideName = ((direction == SlopeDirectionType.Left) ? SCS900Strings.Left : SCS900Strings.Right);

        // Template labels carry the polyline's display text after the side name; cut and fill
        // labels carry the Cut or Fill label instead.
        if (slopeLine.TemplateUse == 3) {
            name = SCS900Strings.Lbl_RoadwayTieFormat(
                NLSmartString.From(slopeLine.RoadwayID), NLSmartString.FromFixedText("", sideName,
                                                             NLSmartString.FromFixedText(slopeLine.DisplayText)));
        }
        else {
            NLSmartString ctOrFillName = (type == SlopeType.Cut) ? SCS900Strings.Lbl_Cut : SCS900Strings.Lbl_Fill;

            NLSmartString sideTag = NLSmartString.FromFixedText("", sideName, ctOrFillName);

            name = SCS900Strings.Lbl_RoadwayTieFormat(NLSmartString.From(
                                                          slopeLine.RoadwayID),
                                                      sideTag);
        }

        // We have all data in order to create our slope

        if (locs.Count == 1) {
            // A single mapped point yields a single-node slope that holds only the hinge and the
            // slope value.
            return new SingleNodeXSectionSlope(name, new HingePoint(hingeLoc), slope, type,
                                               direction);
        }

        // The node list is a reversed copy, so for four points it runs p2, p1, p0 on side 0 and
        // p1, p2, p3 on the other side; locs itself is left unchanged.
        List<NLLocation> freshLocs = new List<NLLocation>(locs);
        freshLocs.Reverse();

        return new MultiNodeXSectionSlope(name, new HingePoint(hingeLoc), slope, type, direction,
                                          freshLocs);
    }

    #endregion
}
