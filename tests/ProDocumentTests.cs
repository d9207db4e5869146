/*
 * Opens saved road files through ProDocument and checks what it provides. This covers the roadway
 * polylines and their tangent stations, and the active alignment's station, offset, azimuth and
 * grade queries. It also covers cross sections, stepping, station equations and unit handling.
 * Each test builds a project with KeyInRoadTests' helpers through SaveRoads, which writes
 * road.pro. Open then reads the file and loads its shapes into a ShapeStore. Activate makes one
 * roadway's alignment active, and tests finish with CloseDocument, which clears the static
 * GlobalData.RoadContext.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.Notelib.Units;
using Brimeto.SCS900.Data.ProData;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Settings;
using Brimeto.SCS900.Framework.WorkflowArgs;
using System.Text.RegularExpressions;
using ProData.Example;
using Xunit;
using LinearType = Brimeto.SCS900.Data.ProData.TMFormatUnits.LinearType;

namespace ProData.Tests
{
    /// <summary>
    /// Every test starts from a fresh project made by SaveRoads, so the road files of different
    /// tests never meet.
    /// </summary>
    public class ProDocumentTests
    {
        private const double Missing = NLConstants.MissingValue;
        private static readonly HostApplication App = new HostApplication();
        /// <summary>
        /// This is the station where Road1's quarter arc ends: the PC at 200 plus an arc of 50π (R
        /// 100, 90°), about 357.08.
        /// </summary>
        private static readonly double ArcEnd = Math.Round(200.0 + 50.0 * Math.PI, 6);

        // the low point of the VAL's parabola (from 210 to 290, grades -0.02 and 1/170)
        private static readonly double LowPoint = Math.Round(210.0 + 80.0 * 0.02 / (0.02 + 1.0 / 170.0), 6);

        /// <summary>
        /// Keys in and saves Road1 (from E1000 N5000 at station 100: 100 m east, then a quarter circle
        /// right, R 100, and a line) with its VAL, and Road2 (by PIs, from station 10); the HAL's text may
        /// be edited before it is written. Gives the file.
        /// </summary>
        private static string SaveRoads(TpContext context = null, Func<string, string> edit = null)
        {
            // Road1's VAL starts at 100 (elevation 100) and rises to 101 at 150. It falls at -0.02
            // to the VPI at 250 (elevation 99), whose 80 m parabola runs from 210 to 290. It then
            // climbs at 1/170 to 100 at station 420, past the HAL's end at ArcEnd + 50.
            KeyInProRoadBuilder road = KeyInRoadTests.NewProject(context);
            KeyInRoadTests.SaveRoad(road, new IHalElement[]
            {
                new HalPOBElement(100.0, 5000.0, 1000.0),
                new HalSegmentLine(road.GetDirectionFromNorthAzimuth(90.0), 100.0),
                new HalSegmentArc(Missing, 50.0 * Math.PI, 100.0, CurveDirection.Right),
                new HalSegmentLine(Missing, 50.0),
            }, new IValElement[]
            {
                new ValPOBElement(100.0, 100.0),
                new ValPIGradeBreak(150.0, 101.0),
                new ValPISymParabolaWithLength(250.0, 99.0, 80.0),
                new ValPIGradeBreak(420.0, 100.0),
            }, "HAL", "VAL", "Road1");
            // A second builder in the same project keys in Road2 by PIs, starting at station 10.
            road = new KeyInProRoadBuilder();
            road.SetHalSegmentEntryMethod(HalSegmentEntryMethods.HAL_SEGMENT_ENTRY_METHOD_PI);
            KeyInRoadTests.SaveRoad(road, new IHalElement[] { new HalPOBElement(10.0, 0.0, 0.0), new HalPIArc(200.0, 0.0, 50.0), new HalPILine(200.0, 200.0) },
                new IValElement[] { new ValPOBElement(10.0, 50.0), new ValPIGradeBreak(400.0, 60.0) }, "HAL1", "VAL1", "Road2");
            string file = SaveRoadFile();
            if (edit != null)
            {
                // The first 84 bytes are copied unchanged. The rest is decoded as UTF-8, passed
                // through the edit and encoded back, so edits touch only that text.
                byte[] bytes = File.ReadAllBytes(file);
                File.WriteAllBytes(file, bytes.Take(84).Concat(System.Text.Encoding.UTF8.GetBytes(edit(System.Text.Encoding.UTF8.GetString(bytes, 84, bytes.Length - 84)))).ToArray());
            }
            return file;
        }

        /// <summary>Saves the project's roads as its file road.pro through the document; gives the file.</summary>
        internal static string SaveRoadFile()
        {
            // The path must match the static site and design that NewProject set, since Open and
            // the other tests read this same file.
            string file = Path.Combine(AllSiteSettings.ProjectPath, "Site", "Design", "road.pro");
            Assert.True(ProDocument.SaveRoadFile(file));
            return file;
        }

        internal static ProDocument Open(string file, out List<ProRoadwayPolyline> roadways)
        {
            // OpenDocument must succeed before LoadShapeObjects can fill the store.
            ProDocument document = new ProDocument(App);
            Assert.True(document.OpenDocument(file, true));
            ShapeStore store = new ShapeStore();
            Assert.True(document.LoadShapeObjects(store, null));
            // Every loaded polyline is cast to a roadway, so the cast throws if any other kind
            // appears.
            roadways = store.Polylines.Cast<ProRoadwayPolyline>().ToList();
            return document;
        }

        private static IGCAlignment Activate(string file, out ProDocument document, int road = 0)
        {
            document = Open(file, out List<ProRoadwayPolyline> roadways);
            // The road index picks from the roadways in file order, with Road1 at 0.
            IGCAlignment alignment = document.SetActiveRoadAlignment(roadways[road], false);
            Assert.NotNull(alignment);
            return alignment;
        }

        /// <summary>
        /// Rounding to 6 places lets computed coordinates compare with exact tuples.
        /// </summary>
        private static (double, double, double) Round(NLLocation loc) => (Math.Round(loc.x, 6), Math.Round(loc.y, 6), Math.Round(loc.z, 6));

        [Fact]
        public void OpenListsTheRoadwaysAndCloses()
        {
            string file = SaveRoads();
            ProDocument document = Open(file, out List<ProRoadwayPolyline> roadways);
            Assert.Equal(new[] { "Road1", "Road2" }, roadways.Select(r => r.ToString()));
            ProRoadwayPolyline road1 = roadways[0];
            Assert.Equal("Road1", road1[PolylineAttributes.Description]);
            // Road1 runs from 100 to ArcEnd + 50, which includes the 50 m line after the arc.
            Assert.Equal((100.0, ArcEnd + 50.0), (road1.StationOrigin, Math.Round(road1.EndStation, 6)));
            // The POB has no elevation, so its z is Missing.
            Assert.Equal((1000.0, 5000.0, Missing), Round(road1.POB));
            // The roadway has 47 chords over the two lines and the arc. The first chord ends at
            // the PC, E1100 N5000, at station 200.
            Assert.Equal(47, road1.SegmentCount);
            Assert.Equal((1100.0, 5000.0), (road1.GetSegment(0).Point2.Location.x, road1.GetSegment(0).Point2.Location.y));
            Assert.Equal(200.0, ((ProPoint)road1.GetSegment(0).Point2).Station);
            Dictionary<StationPoint, AlignmentPointType> tangents = road1.GetTangentStations();
            // HAL and VAL tangent stations merge in station order. Both starts sit at 100, then
            // come the VAL break at 150, the PC at 200, and the parabola's 210, low point and 290.
            // After those come the PT at ArcEnd, the HAL end at ArcEnd + 50 and the VAL end at
            // 420.
            Assert.Equal(new[] { 100.0, 100.0, 150.0, 200.0, 210.0, LowPoint, 290.0, ArcEnd, ArcEnd + 50.0, 420.0 }.Select(s => Math.Round(s, 6)),
                tangents.Keys.Select(p => Math.Round(p.Station, 6)));
            // Four of the ten merged points are of radius type.
            Assert.Equal(4, tangents.Values.Count(t => t == AlignmentPointType.ALIGNMENT_POINT_TYPE_RADIUS));
            // The tangent point at 150 takes its elevation, 101, from the VAL.
            Assert.Equal(101.0, tangents.Keys.Single(p => p.Station == 150.0).Point.z, 9);
            Assert.Equal((LinearType.Meter, false), (document.TMUnits, document.IsSCS900Road()));
            Assert.Equal((true, false), (document.CheckTMUnitToSiteUnit(SurveyUnits.Meters), document.CheckTMUnitToSiteUnit(SurveyUnits.Feet)));
            // Closing the document clears the static road context.
            Assert.True(document.CloseDocument());
            Assert.Null(GlobalData.RoadContext);

            // A file of 100 'x' characters is not a road file, so opening it fails and leaves no
            // context behind.
            File.WriteAllText(file, new string('x', 100));
            Assert.False(new ProDocument(App).OpenDocument(file, true));
            Assert.Null(GlobalData.RoadContext);
            // A new context with no roads still saves a file, and the bare name lands in
            // Site/Design, but that file cannot be opened.
            GlobalData.RoadContext = new TpContext(1000, App);
            Assert.True(ProDocument.SaveRoadFile("empty.pro"));
            Assert.False(new ProDocument(App).OpenDocument(Path.Combine(AllSiteSettings.ProjectPath, "Site", "Design", "empty.pro"), true));
            Assert.Null(GlobalData.RoadContext);
        }

        [Fact]
        public void ActivateOpensTheAlignmentOfARoadway()
        {
            ProDocument document = Open(SaveRoads(), out List<ProRoadwayPolyline> roadways);
            // No alignment is active right after opening.
            Assert.Null(document.GetActiveRoadAlignment());
            IGCAlignment alignment = document.SetActiveRoadAlignment(roadways[0], false);
            Assert.Same(alignment, document.GetActiveRoadAlignment());
            // Setting the same roadway again gives back the same object.
            Assert.Same(alignment, document.SetActiveRoadAlignment(roadways[0], false));
            Assert.Equal(("Road1", "Road1 HAL", true, 0, 0), (alignment.Name, alignment.FullName, alignment.IsOpen, alignment.RoadID, alignment.HalID));
            Assert.Equal((100.0, ArcEnd + 50.0), (alignment.StartStationPoint.Station, Math.Round(alignment.EndStationPoint.Station, 6)));
            Assert.Equal((100.0, ArcEnd + 50.0), (alignment.HalStartStationPoint.Station, Math.Round(alignment.HalEndStationPoint.Station, 6)));
            // The start point's elevation of 100 comes from the VAL.
            Assert.Equal((1000.0, 5000.0, 100.0), Round(alignment.StartStationPoint.Point));
            // The point (1050, 5005) is 5 m north of the first line, which runs along N5000.
            Assert.Equal(5.0, alignment.DistanceFrom(new NLLocation(1050.0, 5005.0)), 9);
            Assert.Equal(0, document.GetRoadId());
            StationPoint low = roadways[0].GetTangentStations().Keys.Single(p => Math.Round(p.Station, 6) == LowPoint);
            // An offset of 0 at the low point's station lands on that tangent station's plan
            // point.
            Assert.True(alignment.GetOffsetLoc(low, 0.0, out NLLocation lowLoc, out _));
            Assert.Equal((Math.Round(lowLoc.x, 6), Math.Round(lowLoc.y, 6)), (Math.Round(low.Point.x, 6), Math.Round(low.Point.y, 6)));

            // Another roadway's alignment is built without changing the active one, and it is
            // disposed after use.
            IGCAlignment other = document.GetRoadAlignmentFromLine(roadways[1]);
            Assert.Equal(("Road2", 1, 1, 10.0), (other.Name, other.RoadID, other.HalID, other.StartStationPoint.Station));
            Assert.Same(alignment, document.GetActiveRoadAlignment());
            ((IDisposable)other).Dispose();
            Assert.Equal("Road2", document.SetActiveRoadAlignment(roadways[1], false).Name);
            Assert.Equal(1, document.GetRoadId());
            document.CloseActiveRoadAlignment();
            Assert.Null(document.GetActiveRoadAlignment());
            // A null roadway gives no alignment.
            Assert.Null(document.SetActiveRoadAlignment(null, false));
            document.CloseDocument();
        }

        [Fact]
        public void StationGeometryOnTheLineAndOnTheCurve()
        {
            IGCAlignment alignment = Activate(SaveRoads(), out ProDocument document);
            double arcMiddle = 200.0 + 25.0 * Math.PI;
            // Positive offsets go to the right. On the eastbound line at 150 that is south, at
            // E1050 N4995. Mid-arc the right side faces the center E1100 N4900, so the point lies
            // at radius 100 - 5 = 95, at 45°.
            foreach ((double station, double offset, double x, double y) in new[]
            {
                (150.0, 5.0, 1050.0, 4995.0),
                (arcMiddle, 5.0, 1100.0 + 95.0 * Math.Sqrt(0.5), 4900.0 + 95.0 * Math.Sqrt(0.5)),
            })
            {
                Assert.True(alignment.GetOffsetLoc(new StationPoint(null, station), offset, out NLLocation loc, out double angle));
                Assert.Equal((Math.Round(x, 6), Math.Round(y, 6)), (Math.Round(loc.x, 6), Math.Round(loc.y, 6)));
                // Inverting the point gives back the station and the offset.
                Assert.True(alignment.GetStationOffsetOfPoint(loc, out StationPoint found, out double foundOffset, false));
                Assert.Equal((Math.Round(station, 6), offset), (Math.Round(found.Station, 6), Math.Round(foundOffset, 6)));
                Assert.True(alignment.GetStationAzimuth(station, out double azimuth));
                // The angle returned with the offset point equals the azimuth of the station.
                Assert.Equal(Math.Round(angle, 9), Math.Round(azimuth, 9));

                // The cross-section frame puts the offset in x and keeps the elevation of 90 in y.
                // Converting back restores the plan x and y together with the 90.
                NLLocation xs = alignment.ConvertPlanCoordsToXS(station, new NLLocation(loc.x, loc.y, 90.0));
                Assert.Equal((offset, 90.0), (Math.Round(xs.x, 6), xs.y));
                Assert.Equal((Math.Round(loc.x, 6), Math.Round(loc.y, 6), 90.0), Round(alignment.ConvertXSCoordsToPlan(station, xs)));
            }
            Assert.True(alignment.GetStationAzimuth(150.0, out double south));
            Assert.Equal(-Math.PI / 2.0, south, 9);

            // The point lies 10 m before the start at E1000 and 2 m to the right of the line's
            // extension.
            NLLocation before = new NLLocation(990.0, 4998.0);
            Assert.False(alignment.GetStationOffsetOfPoint(before, out StationPoint none, out double noOffset, false));
            Assert.Equal((StationPoint.InvalidStationPoint, Missing), (none, noOffset));
            // With extension allowed, the point maps to station 100 - 10 = 90 at an offset of 2.
            Assert.True(alignment.GetStationOffsetOfPoint(before, out StationPoint past, out double pastOffset, true));
            Assert.Equal((90.0, 2.0), (Math.Round(past.Station, 6), Math.Round(pastOffset, 6)));
            document.CloseDocument();
        }

        [Fact]
        public void CrossSectionsOfARoadWithoutTemplatesAreEmpty()
        {
            IGCAlignment alignment = Activate(SaveRoads(), out ProDocument document);
            StationPoint station = new StationPoint(null, 150.0);
            foreach (IGCXSection section in new[] { alignment.GetXSection(station), alignment.GetXSection(station, true) })
            {
                // Without templates there are no polylines or slopes, but offsets still locate
                // points. An offset of 0 is the alignment point at 150 with the VAL elevation of
                // 101, and an offset of 8 lies 8 m south.
                Assert.Empty(section.GetPolylines());
                Assert.Empty(section.GetSlopes(QueryModeFlags.All));
                Assert.Equal((1050.0, 5000.0, 101.0), Round(section.GetOffsetLoc(0.0)));
                Assert.Equal((1050.0, 4992.0), (Math.Round(section.GetOffsetLoc(8.0).x, 6), Math.Round(section.GetOffsetLoc(8.0).y, 6)));
                // A point 3 m to the left maps back to x = -3 on the section plane.
                Assert.True(section.XSectionPlane.MapPointOntoXSection(section.GetOffsetLoc(-3.0), out NLLocation xs));
                Assert.Equal(-3.0, xs.x, 9);
            }
            document.CloseDocument();
        }

        [Fact]
        public void SteppingGoesByTheIntervalAndStopsAtCornersAndEnds()
        {
            IGCAlignment alignment = Activate(SaveRoads(), out ProDocument document);
            // Walks from one end and stops at 40 stations, at a null, or when a step repeats the
            // last station.
            List<double> Walk(bool forward)
            {
                List<double> stations = new List<double>();
                StationPoint at = forward ? alignment.StartStationPoint : alignment.EndStationPoint;
                for (StationPoint next = at; stations.Count < 40 && next != null && (stations.Count == 0 || Math.Round(next.Station, 6) != stations.Last()); next = forward ? alignment.GetNextStation(next, false) : alignment.GetPreviousStation(next, false))
                {
                    stations.Add(Math.Round(next.Station, 6));
                }
                return stations;
            }
            // Before StationInterval is set, stepping from the start gives the invalid station
            // point.
            Assert.Equal(StationPoint.InvalidStationPoint, alignment.GetNextStation(alignment.StartStationPoint, false));
            alignment.StationInterval = 50.0;
            StakeoutSettingArgs.TangentPointMethod.IntValue = 3;
            // With the setting at 3, the forward walk holds the multiples of 50 from 100 to 400,
            // then the end at ArcEnd + 50 ≈ 407.08. The backward walk is the same list reversed.
            Assert.Equal(new[] { 100.0, 150.0, 200.0, 250.0, 300.0, 350.0, 400.0, Math.Round(ArcEnd + 50.0, 6) }, Walk(true));
            Assert.Equal(new[] { Math.Round(ArcEnd + 50.0, 6), 400.0, 350.0, 300.0, 250.0, 200.0, 150.0, 100.0 }, Walk(false));
            StakeoutSettingArgs.TangentPointMethod.IntValue = 2;
            // With the setting at 2, the walk also stops at 210, the low point, 290 and the PT at
            // ArcEnd. Stations 150 and 200 already fall on the interval, and the VAL end at 420
            // lies past the alignment's end.
            Assert.Equal(new[] { 100.0, 150.0, 200.0, 210.0, 250.0, LowPoint, 290.0, 300.0, 350.0, Math.Round(ArcEnd, 6), 400.0, Math.Round(ArcEnd + 50.0, 6) }, Walk(true));
            // The first step from the start lands at station 150, E1050 N5000.
            Assert.Equal(0.0, new NLLocation(1050.0, 5000.0).Inverse(alignment.GetNextStation(alignment.StartStationPoint, false).Point), 6);

            StationPoint template = null;
            string name = null;
            // No templates exist, so every template search fails.
            Assert.False(alignment.GetFirstTemplateStation(ref template, ref name));
            Assert.False(alignment.GetNextTemplateStation(alignment.StartStationPoint, ref template, ref name));
            Assert.False(alignment.GetPrevTemplateStation(alignment.EndStationPoint, ref template, ref name));
            document.CloseDocument();
        }

        [Fact]
        public void DesignGradeComesFromTheVal()
        {
            IGCAlignment alignment = Activate(SaveRoads(), out ProDocument document);
            // a line to 150 (101), a parabola from 210 to 290 through its VPI at 250 (99; grades -0.02 and +0.00588...)
            double g2 = 1.0 / 170.0;
            // Station 130 is on the first grade: 100 + 30 × 0.02 = 100.6. Station 210 starts the
            // parabola: 101 - 60 × 0.02 = 99.8. At the VPI the curve sits L(g2 - g1)/8 = 10(g2 +
            // 0.02) above 99. At 270, 60 m in, the tangent gives 99.8 - 1.2 and the curve adds (g2
            // + 0.02)/160 × 60².
            foreach ((double station, double elevation) in new[] { (130.0, 100.6), (210.0, 99.8), (250.0, 99.0 + 10.0 * (g2 + 0.02)), (270.0, 99.8 - 1.2 + (g2 + 0.02) / 160.0 * 3600.0) })
            {
                Assert.True(alignment.GetOffsetLoc(new StationPoint(null, station), 0.0, out NLLocation loc, out _));
                // The document's surface grade and the alignment's cross-section grade both give
                // the VAL elevation at an offset of 0.
                Assert.True(document.GetGradeFromSurface(loc, 0.0, ShapeOffsetType.NormalOffset, out double grade));
                Assert.Equal(elevation, grade, 9);
                Assert.Equal(elevation, alignment.GetSurfaceGradeFromXSection(loc, 0.0, ShapeOffsetType.NormalOffset), 9);
            }
            document.CloseDocument();
        }

        [Fact]
        public void StationTextAndStationEquations()
        {
            IGCAlignment alignment = Activate(SaveRoads(), out ProDocument document);
            // Without equations a station prints as it is: 150 in plus-thousand form is 0+150.000.
            Assert.Equal("0+150.000", alignment.ToCustomString(150.0, false, false, StationFormats.PlusThousand).ToString());
            Assert.Equal("150.000", alignment.ToCustomString(150.0, true, false, 3, StationFormats.Decimal).ToString());
            Assert.Equal(150.0, alignment.FromCustomString("0+150.000", StationFormats.PlusThousand));
            Assert.Equal(0, alignment.GetNumberOfStationEquations());
            document.CloseDocument();

            // back 250 ahead 1000: lengths from 250 on are stations from 1000 on, in zone 2
            alignment = Activate(SaveRoads(edit: text => Regex.Replace(text, "\nhal\t0\t[^\n]*\n", "$0equation\t250\t1000\t1\n")), out document);
            double back = 0.0, ahead = 0.0;
            // The edit inserted one equation row after the row starting hal, tab, 0. Index 0 reads
            // it, and index 1 is out of range.
            Assert.Equal(1, alignment.GetNumberOfStationEquations());
            Assert.True(alignment.GetStationEquation(0, ref back, ref ahead));
            Assert.Equal((250.0, 1000.0), (back, ahead));
            Assert.False(alignment.GetStationEquation(1, ref back, ref ahead));
            // Station 300 is 50 past the back station 250, so it shows as 1000 + 50 = 1050 in zone
            // 2. Station 240 lies before the equation and stays in zone 1.
            Assert.Equal("1+050.000:2", alignment.ToCustomString(300.0, false, false, StationFormats.PlusThousand).ToString());
            Assert.Equal("240.000:1", alignment.ToCustomString(240.0, true, false, StationFormats.Decimal).ToString());
            // Parsing maps the zone-tagged text back to internal stations.
            Assert.Equal(300.0, alignment.FromCustomString("1+050.000:2", StationFormats.PlusThousand));
            Assert.Equal(240.0, alignment.FromCustomString("240.000:1", StationFormats.Decimal));
            // Zone 2 begins at 1000, so 240 has no place in it, and x is not a zone; both strings
            // parse to -9.99e27.
            Assert.Equal(-9.99e27, alignment.FromCustomString("240.000:2", StationFormats.Decimal));
            Assert.Equal(-9.99e27, alignment.FromCustomString("240.000:x", StationFormats.Decimal));
            alignment.StationInterval = 20.0;
            StakeoutSettingArgs.TangentPointMethod.IntValue = 3;
            // With an interval of 20, the next step from 240 is internal 270, which shows as 1020
            // in zone 2. Stepping back from 270 stops at 250, the equation point, and then at 240.
            Assert.Equal(270.0, alignment.GetNextStation(new StationPoint(null, 240.0), false).Station, 9);
            Assert.Equal(250.0, alignment.GetPreviousStation(new StationPoint(null, 270.0), false).Station, 9);
            Assert.Equal(240.0, alignment.GetPreviousStation(new StationPoint(null, 250.0), false).Station, 9);
            document.CloseDocument();
        }

        [Fact]
        public void AProjectInFeetConvertsToMeters()
        {
            TpContext context = new TpContext(1000, App);
            context.UseUserUnit(SurveyUnits.Feet);
            ProDocument document = Open(SaveRoads(context), out List<ProRoadwayPolyline> roadways);
            IGCAlignment alignment = document.SetActiveRoadAlignment(roadways[0], false);
            // The file's unit is international feet, which matches UK international feet but not
            // meters or US survey feet.
            Assert.Equal(LinearType.InternationalFoot, document.TMUnits);
            Assert.Equal((false, true, false), (document.CheckTMUnitToSiteUnit(SurveyUnits.Meters),
                document.CheckTMUnitToSiteUnit(SurveyUnits.UK_International_Feet), document.CheckTMUnitToSiteUnit(SurveyUnits.US_Survey_Feet)));
            // Elevations are kept as keyed, so the point at 150 still reads 101.
            Assert.Equal(101.0, roadways[0].GetTangentStations().Keys.Single(p => Math.Round(p.Station, 6) == 150.0).Point.z, 9);
            // One international foot is 0.3048 m.
            Assert.Equal((1.0, 0.3048), (Math.Round(document.MetersToTMUnits(0.3048), 12), document.TMUnitsToMeters(1.0)));
            // Stations, offsets and grades come out in the file's unit and equal the keyed
            // numbers.
            Assert.Equal((100.0, ArcEnd + 50.0), (Math.Round(alignment.StartStationPoint.Station, 9), Math.Round(alignment.EndStationPoint.Station, 6)));
            Assert.True(alignment.GetOffsetLoc(new StationPoint(null, 150.0), 5.0, out NLLocation loc, out _));
            Assert.Equal((1050.0, 4995.0), (Math.Round(loc.x, 6), Math.Round(loc.y, 6)));
            Assert.True(document.GetGradeFromSurface(new NLLocation(1030.0, 5000.0), 0.0, ShapeOffsetType.NormalOffset, out double grade));
            Assert.Equal(100.6, grade, 9);
            document.CloseDocument();

            // A context in US survey feet reads a TM unit of 0, and the file it writes matches US
            // survey feet, not UK international feet.
            context = new TpContext(1000, App);
            context.UseUserUnit(SurveyUnits.USSurveyFeet);
            Assert.Equal(0, context.GetTMUnit());
            document = Open(SaveRoads(context), out _);
            Assert.Equal((false, true), (document.CheckTMUnitToSiteUnit(SurveyUnits.UK_International_Feet), document.CheckTMUnitToSiteUnit(SurveyUnits.US_Survey_Feet)));
            document.CloseDocument();
        }
    }
}
