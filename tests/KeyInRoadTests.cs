/*
 * Exercises the keyed-in road builder from input to file. HAL and VAL element lists are set on a
 * KeyInProRoadBuilder and checked through the coordinates, stations and tangent points it
 * computes. The roads are then saved into a project file and read back through a new TpContext.
 * Every builder works against the static GlobalData.RoadContext, which NewRoadBuilder replaces.
 * The project folder and the site and design names live in static settings that NewProject fills.
 * The save tests therefore run in this order: project, roads, SaveRoadFile, then OpenRoadFile.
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
using Brimeto.SCS900.Resources;
using ProData.Example;
using Xunit;

namespace ProData.Tests
{
    /// <summary>
    /// The tests share static state: the road context, the project path and the selected site and
    /// design. Each test resets that state through NewRoadBuilder or NewProject before keying
    /// anything in.
    /// </summary>
    public class KeyInRoadTests
    {
        /// <summary>
        /// Element fields given this value are left for the builder to derive; continuing segments
        /// pass it as their direction so they follow on from the element before.
        /// </summary>
        private const double Missing = NLConstants.MissingValue;
        /// <summary>
        /// One host serves every context these tests create, including contexts read from files.
        /// </summary>
        private static readonly HostApplication App = new HostApplication();

        /// <summary>
        /// A caller's context, such as one set to feet or read from a file, is installed as it is;
        /// otherwise a new one is made with the shared host.
        /// </summary>
        private static KeyInProRoadBuilder NewRoadBuilder(TpContext context = null)
        {
            // GlobalData.RoadContext is static and replaced here before the builder is created, so
            // each builder made afterwards sees this context.
            GlobalData.RoadContext = context ?? new TpContext(1000, App);
            return new KeyInProRoadBuilder();
        }

        /// <summary>Starts a project in a new folder (site Site, design Design) with the given road context, or a new one in meters.</summary>
        internal static KeyInProRoadBuilder NewProject(TpContext context = null)
        {
            // A folder named by a new GUID in its 32-digit "N" form gives every project its own
            // directory, so files saved by different tests do not mix.
            AllSiteSettings.ProjectPath = Path.Combine(Path.GetTempPath(), "ProDataTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(AllSiteSettings.ProjectPath);
            // The site and design names are static workflow arguments; SaveRoadFile and the
            // document tests build the path Project/Site/Design from them.
            OpenWOWorkflowArgs.SelectedSite.StringValue = "Site";
            OpenWOWorkflowArgs.SelectedDesign.StringValue = "Design";
            return NewRoadBuilder(context);
        }

        /// <summary>Keys in a HAL and a VAL and saves them as a road.</summary>
        internal static void SaveRoad(KeyInProRoadBuilder road, IEnumerable<IHalElement> hal, IEnumerable<IValElement> val, string halName, string valName, string roadName, bool overwrite = false)
        {
            // Both error holders start null and are passed by ref; on failure the builder fills
            // them, and the error tests read their Message, ElementIndex and Field.
            RoadErrorInfo<HalElementData> halError = null;
            RoadErrorInfo<ValElementData> valError = null;
            Assert.True(road.SetHal(hal, ref halError));
            Assert.True(road.SetVal(val, ref valError));
            // SaveRoad is reached only after both sets succeed, because a failing Assert throws.
            // The overwrite flag lets an existing road be replaced, as the load test does with
            // Road2.
            Assert.True(road.SaveRoad(halName, valName, roadName, overwrite));
        }

        // 100 m east from E1000 N5000, a quarter circle right (R 100), a combining spiral into R 50, an arc,
        // a spiral out, a line and a spiral in to the left; every element after the first line continues.
        private static List<IHalElement> Segments(KeyInProRoadBuilder road) => new List<IHalElement>
        {
            new HalPOBElement(100.0, 5000.0, 1000.0),
            new HalSegmentLine(road.GetDirectionFromNorthAzimuth(90.0), 100.0),
            new HalSegmentArc(Missing, 50.0 * Math.PI, 100.0, CurveDirection.Right),
            new HalSegmentCombiningSpiral(Missing, 20.0),
            new HalSegmentArc(Missing, 30.0, 50.0, CurveDirection.Right),
            new HalSegmentSpiralOut(Missing, 25.0, 50.0, CurveDirection.Right),
            new HalSegmentLine(Missing, 40.0),
            new HalSegmentSpiralIn(Missing, 20.0, 80.0, CurveDirection.Left),
        };

        /// <summary>
        /// The VAL starts at station 0 and elevation 100, with a grade break at 100 (elevation
        /// 102). A symmetric parabola 80 long sits about the VPI at 200 (elevation 98), so it runs
        /// from 160 to 240. A vertical arc of R 1000 follows at 300. An asymmetric parabola at 400
        /// (elevation 96) takes 40 in and 60 out, so it runs from 360 to 460. The VAL ends at 500
        /// (elevation 99).
        /// </summary>
        private static List<IValElement> Profile() => new List<IValElement>
        {
            new ValPOBElement(0.0, 100.0),
            new ValPIGradeBreak(100.0, 102.0),
            new ValPISymParabolaWithLength(200.0, 98.0, 80.0),
            new ValPIArc(300.0, 100.0, 1000.0),
            new ValPIAsymParabola(400.0, 96.0, 40.0, 60.0),
            new ValPIGradeBreak(500.0, 99.0),
        };

        /// <summary>
        /// Lists the stations in the dictionary's enumeration order; the asserts rely on that order
        /// running along the alignment.
        /// </summary>
        private static double[] Stations(Dictionary<StationPoint, AlignmentPointType> points) => points.Keys.Select(p => p.Station).ToArray();

        [Fact]
        public void HalBySegmentsGivesTheAlignmentInMeters()
        {
            KeyInProRoadBuilder road = NewRoadBuilder();
            List<IHalElement> elements = Segments(road);
            RoadErrorInfo<HalElementData> error = null;
            Assert.True(road.SetHal(elements, ref error));

            // SetHal writes the computed coordinates back into the element objects, so the keyed
            // list itself is read here.
            HalSegmentLine line = (HalSegmentLine)elements[1];
            HalSegmentArc arc = (HalSegmentArc)elements[2];
            // The first line runs 100 m east from E1000 N5000 and ends at E1100 N5000, station
            // 200. The 50π arc of R 100 turns right about a center at E1100 N4900 and ends at
            // E1200 N4900.
            Assert.Equal((5000.0, 1100.0), (Math.Round(line.Northing, 6), Math.Round(line.Easting, 6)));
            Assert.Equal((4900.0, 1200.0), (Math.Round(arc.Northing, 6), Math.Round(arc.Easting, 6)));
            // After the right quarter turn the road heads south; the combining spiral's
            // CalculatedAzimuth reports this heading as -π/2.
            Assert.Equal(-Math.PI / 2.0, ((HalSegment)elements[3]).CalculatedAzimuth, 9);
            Assert.Equal(100.0, road.GetHalStartStation());
            // The end station is the start 100, plus the 100 m line, the 50π arc and 20 + 30 + 25
            // + 40 + 20, which gives 335 + 50π.
            Assert.Equal(335.0 + 50.0 * Math.PI, road.GetHalEndStation(), 6);

            Dictionary<StationPoint, AlignmentPointType> points = new Dictionary<StationPoint, AlignmentPointType>();
            road.GetHalTangentPoints(points);
            // The first five tangent points are the start and the ends of the line, the arc, the
            // combining spiral and the R 50 arc: 100, 200, 200+50π, 220+50π and 250+50π. Rounding
            // to 6 places absorbs floating error in the π terms.
            Assert.Equal(new[] { 100.0, 200.0, 200.0 + 50.0 * Math.PI, 220.0 + 50.0 * Math.PI, 250.0 + 50.0 * Math.PI }.Select(s => Math.Round(s, 6)), Stations(points).Take(5).Select(s => Math.Round(s, 6)));

            SCS900Polyline polyline = null;
            Dictionary<StationPoint, AlignmentPointType> tangentPoints = null;
            Assert.True(road.ConvertHalToPolyline(ref polyline, ref tangentPoints));
            // There are eight points: the start plus one end for each of the seven segments.
            Assert.Equal(8, tangentPoints.Count);
            // Curves are chorded into many short pieces. The polyline's length therefore falls
            // just under the HAL's 235 + 50π, and the range allows it to be up to 0.1 short.
            Assert.True(polyline.GetHSegmentCount() > 100);
            Assert.InRange(polyline.Length, 234.9 + 50.0 * Math.PI, 235.0 + 50.0 * Math.PI);
            HalSegmentSpiralIn last = (HalSegmentSpiralIn)elements[7];
            NLLocation end = tangentPoints.Keys.Last().Point;
            // The last tangent point is the end of the left spiral in; x holds the easting and y
            // the northing.
            Assert.Equal((last.Easting, last.Northing), (end.x, end.y));
        }

        [Fact]
        public void HalByPIsFitsTheCurvesAndReportsOneThatDoesNotFit()
        {
            KeyInProRoadBuilder road = NewRoadBuilder();
            // In PI mode the elements are points of intersection, and the builder fits the curves
            // between them.
            road.SetHalSegmentEntryMethod(HalSegmentEntryMethods.HAL_SEGMENT_ENTRY_METHOD_PI);
            // The path forms a square. It runs north from E0 N0 to a PI at N200 E0 with an arc of
            // R 50. It turns east to a PI at N200 E200 with R 60 and spirals of 20, then south to
            // N0 E200. The empty element closes the table, as it does in a loaded one.
            List<IHalElement> elements = new List<IHalElement>
            {
                new HalPOBElement(0.0, 0.0, 0.0),
                new HalPIArc(200.0, 0.0, 50.0),
                new HalPISpiral(200.0, 200.0, 60.0, 20.0, 20.0),
                new HalPILine(0.0, 200.0),
                new HalEmptyElement(),
            };
            RoadErrorInfo<HalElementData> error = null;
            Assert.True(road.SetHal(elements, ref error));
            Dictionary<StationPoint, AlignmentPointType> points = new Dictionary<StationPoint, AlignmentPointType>();
            road.GetHalTangentPoints(points);
            StationPoint[] nodes = points.Keys.ToArray();
            // The start, the PC and PT of the arc, four points of the spiral curve and the end
            // make eight nodes.
            Assert.Equal(8, nodes.Length);
            // A 90° turn with R 50 has a tangent length of 50 × tan 45° = 50. The arc therefore
            // starts 50 before the PI, at N150 and station 150, and ends 50 past it at E50 N200
            // after a length of 25π.
            Assert.Equal((0.0, 150.0, 150.0), (Math.Round(nodes[1].Point.x, 6), Math.Round(nodes[1].Point.y, 6), Math.Round(nodes[1].Station, 6)));
            Assert.Equal((50.0, 200.0, Math.Round(150.0 + 25.0 * Math.PI, 6)), (Math.Round(nodes[2].Point.x, 6), Math.Round(nodes[2].Point.y, 6), Math.Round(nodes[2].Station, 6)));
            Assert.Equal((200.0, 0.0), (Math.Round(nodes[7].Point.x, 6), Math.Round(nodes[7].Point.y, 6)));
            Assert.Equal(nodes[7].Station, road.GetHalEndStation(), 9);

            // With R 500 the tangent length is 500, longer than the 200 m legs, so the arc cannot
            // fit; the error names element 1 and its Radius field.
            elements[1] = new HalPIArc(200.0, 0.0, 500.0);
            Assert.False(road.SetHal(elements, ref error));
            Assert.Equal((SCS900Strings.Err_CurveNotValid.ToString(), 1, HalElementData.Radius), (error.Message.ToString(), error.ElementIndex, error.Field));
        }

        [Fact]
        public void ValGivesStationsAndElevationsAndReportsCurvesThatDoNotFit()
        {
            KeyInProRoadBuilder road = NewRoadBuilder();
            RoadErrorInfo<ValElementData> error = null;
            Assert.True(road.SetVal(Profile(), ref error));
            // The VAL ends at its last PI, station 500.
            Assert.Equal(500.0, road.GetValEndStation(), 9);
            SCS900Polyline polyline = null;
            Dictionary<StationPoint, AlignmentPointType> points = null;
            Assert.True(road.ConvertValToPolyline(ref polyline, ref points));
            // These are the start at 0, the grade break at 100 and the parabola's ends at 200 ∓
            // 40.
            Assert.Equal(new[] { 0.0, 100.0, 160.0, 240.0 }, Stations(points).Take(4));
            // Indexes 4 and 5 belong to the vertical arc. After them the asymmetric parabola gives
            // 400 - 40, then its VPI station 400 twice, then 400 + 60, and finally the end at 500.
            Assert.Equal(new[] { 360.0, 400.0, 400.0, 460.0, 500.0 }, Stations(points).Skip(6).Select(s => Math.Round(s, 9)));
            NLBoundary box = polyline.Boundary;
            // The boundary's x spans stations and its y spans elevations. The low part lies on the
            // sag parabola about the VPI at 96, and the assert allows 96 to 98.6.
            Assert.Equal((0.0, 500.0), (box.MinLoc.x, box.MaxLoc.x));
            Assert.InRange(box.MinLoc.y, 96.0, 98.6);

            // In radius mode the symmetric parabola's length is derived. The grades of -0.02 and
            // +0.02 differ by 0.04, and 2000 × 0.04 = 80, so the curve runs from 60 to 140.
            road.SetValSymParabolaMethod(ValSymParabolaMethods.VAL_SYM_PARA_METHOD_RADIUS);
            Assert.True(road.SetVal(new IValElement[] { new ValPOBElement(0.0, 100.0), new ValPISymParabolaWithRadius(100.0, 98.0, 2000.0), new ValPIGradeBreak(200.0, 100.0) }, ref error));
            points = new Dictionary<StationPoint, AlignmentPointType>();
            road.GetValTangentPoints(points);
            Assert.Equal(new[] { 0.0, 60.0, 140.0, 200.0 }, Stations(points).Select(s => Math.Round(s, 9)));

            // A VPI at 50 with a length of 120 needs 60 before it, but the start is only 50 away,
            // so element 1's length field is rejected.
            Assert.False(road.SetVal(new IValElement[] { new ValPOBElement(0.0, 100.0), new ValPISymParabolaWithLength(50.0, 101.0, 120.0), new ValPIGradeBreak(200.0, 100.0) }, ref error));
            Assert.Equal((SCS900Strings.Err_CurveNotValid.ToString(), 1, ValElementData.ValCurveLength), (error.Message.ToString(), error.ElementIndex, error.Field));
            // Here the 80 m curve about 100 ends at 140, past the next PI at 120, so the error
            // falls on element 2's station.
            Assert.False(road.SetVal(new IValElement[] { new ValPOBElement(0.0, 100.0), new ValPISymParabolaWithLength(100.0, 101.0, 80.0), new ValPIGradeBreak(120.0, 100.0), new ValPIGradeBreak(200.0, 99.0) }, ref error));
            Assert.Equal((SCS900Strings.Err_StationDistanceGreaterThanBegin.ToString(), 2, ValElementData.ValStation), (error.Message.ToString(), error.ElementIndex, error.Field));
        }

        [Fact]
        public void FewerThanTwoPIsMakeNoAlignment()
        {
            KeyInProRoadBuilder road = NewRoadBuilder();
            road.SetHalSegmentEntryMethod(HalSegmentEntryMethods.HAL_SEGMENT_ENTRY_METHOD_PI);
            RoadErrorInfo<HalElementData> halError = null;
            RoadErrorInfo<ValElementData> valError = null;
            // A HAL of a single PI and a VAL of only a begin point and one arc PI both fail to
            // give an alignment.
            Assert.False(road.SetHal(new IHalElement[] { new HalPILine(10.0, 10.0), new HalEmptyElement() }, ref halError));
            Assert.False(road.SetVal(new IValElement[] { new ValPOBElement(0.0, 100.0), new ValPIArc(100.0, 101.0, 500.0) }, ref valError));
        }

        private static string SaveRoadFile(string name)
        {
            // Road files live under Project/Site. SaveProToFile takes that folder and the design
            // name and writes to Site/Design/name, which is the path returned.
            string site = Path.Combine(AllSiteSettings.ProjectPath, OpenWOWorkflowArgs.SelectedSite.StringValue);
            Assert.True(SCS900DxfUnmanaged.SCS900DxfUnmanagedLib.SaveProToFile(site, OpenWOWorkflowArgs.SelectedDesign.StringValue, name, ""));
            return Path.Combine(site, OpenWOWorkflowArgs.SelectedDesign.StringValue, name);
        }

        private static KeyInProRoadBuilder OpenRoadFile(string file)
        {
            // The road is read back through a context built from the saved file, not the one that
            // wrote it, so the tests see only what the file stored.
            TpContext context = new TpContext(file, App);
            Assert.True(context.ReadFile(file));
            return NewRoadBuilder(context);
        }

        /// <summary>Keys in and saves two roads, the second keyed in by PIs with VAL parabolas by radius; gives the file.</summary>
        private static string SaveTwoRoads(TpContext context = null)
        {
            // NewProject gives a fresh folder, so the name HAL is still free.
            KeyInProRoadBuilder road = NewProject(context);
            Assert.Equal("HAL", road.GetNextHalNameAvailable("HAL"));
            SaveRoad(road, Segments(road), Profile(), "HAL", "VAL", "Road1");

            road = new KeyInProRoadBuilder();
            road.SetHalSegmentEntryMethod(HalSegmentEntryMethods.HAL_SEGMENT_ENTRY_METHOD_PI);
            road.SetValSymParabolaMethod(ValSymParabolaMethods.VAL_SYM_PARA_METHOD_RADIUS);
            // Once HAL is saved, the next free name gains a number. The VAL name is chosen the
            // same way and comes out as VAL1, which the load test checks.
            Assert.Equal("HAL1", road.GetNextHalNameAvailable("HAL"));
            SaveRoad(road, new IHalElement[] { new HalPOBElement(10.0, 0.0, 0.0), new HalPIArc(200.0, 0.0, 50.0), new HalPILine(200.0, 200.0) },
                new IValElement[] { new ValPOBElement(10.0, 100.0), new ValPISymParabolaWithRadius(100.0, 98.0, 2000.0), new ValPIGradeBreak(200.0, 100.0) },
                "HAL1", road.GetNextValNameAvailable("VAL"), "Road2");
            Assert.Equal("HAL2", road.GetNextHalNameAvailable("HAL"));
            return SaveRoadFile("keyin.pro");
        }

        [Fact]
        public void SaveStoresTheRoadsInTheProjectFile()
        {
            // a new context reading the file finds the names in use
            KeyInProRoadBuilder road = OpenRoadFile(SaveTwoRoads());
            // The file holds HAL, HAL1, VAL and VAL1, so the next free names are HAL2 and VAL2.
            Assert.Equal(("HAL2", "VAL2"), (road.GetNextHalNameAvailable("HAL"), road.GetNextValNameAvailable("VAL")));
        }

        [Fact]
        public void LoadFillsTheTablesTheRoadsWereSavedFrom()
        {
            KeyInProRoadBuilder road = OpenRoadFile(SaveTwoRoads());
            ElementTable<IHalElement> segments = new ElementTable<IHalElement>(), pis = new ElementTable<IHalElement>();
            ElementTable<IValElement> lengths = new ElementTable<IValElement>(), radii = new ElementTable<IValElement>();
            // A road name that is not in the file loads nothing and returns false.
            Assert.False(road.LoadRoad("Road3", false, segments, pis, lengths, radii));
            // Road1 was keyed by segments, so its elements fill the segments and lengths tables
            // while the PI table stays empty.
            Assert.True(road.LoadRoad("Road1", false, segments, pis, lengths, radii));
            Assert.Equal(("HAL", "VAL", "Road1"), (road.GetOriginalHalName(), road.GetOriginalValName(), road.GetLoadedRoadName()));
            Assert.Empty(pis.Items);
            // The loaded table is the keyed list plus one trailing HalEmptyElement.
            Assert.Equal(Segments(road).Select(e => e.GetType()).Append(typeof(HalEmptyElement)), segments.Items.Select(e => e.GetType()));
            Assert.Equal(new[] { 100.0, Math.Round(50.0 * Math.PI, 6), 20.0, 30.0, 25.0, 40.0, 20.0 }, segments.Items.OfType<HalSegment>().Select(s => Math.Round(s.Length, 6)));
            // The first line's stored direction reads 0 here. The arc and the combining spiral
            // were keyed with Missing to continue, and they come back Missing.
            Assert.Equal(new[] { 0.0, Missing, Missing }, segments.Items.OfType<HalSegment>().Take(3).Select(s => Math.Round(s.NorthAzimuth, 9)));
            Assert.Equal(new[] { CurveDirection.Right, CurveDirection.Right, CurveDirection.Right, CurveDirection.Left }, segments.Items.OfType<HalSegmentCurve>().Select(s => s.Direction));
            Assert.Equal(new[] { typeof(ValPOBElement), typeof(ValPIGradeBreak), typeof(ValPISymParabolaWithLength), typeof(ValPIArc), typeof(ValPIAsymParabola), typeof(ValPIGradeBreak), typeof(ValEmptyElement) },
                lengths.Items.Select(e => e.GetType()));
            ValPIAsymParabola asym = (ValPIAsymParabola)lengths.Items[4];
            Assert.Equal((400.0, 96.0, 40.0, 60.0), (Math.Round(asym.Station, 9), Math.Round(asym.Elevation, 9), Math.Round(asym.ApproachCurveLength, 9), Math.Round(asym.DepartureCurveLength, 9)));

            // Road2 was keyed by PIs with VAL parabolas by radius, so it fills the pis and radii
            // tables; the same tables are reused from the Road1 load.
            Assert.True(road.LoadRoad("Road2", false, segments, pis, lengths, radii));
            Assert.Equal(("HAL1", "VAL1"), (road.GetOriginalHalName(), road.GetOriginalValName()));
            Assert.Equal(new[] { typeof(HalPOBElement), typeof(HalPIArc), typeof(HalPILine), typeof(HalEmptyElement) }, pis.Items.Select(e => e.GetType()));
            Assert.Equal((10.0, 50.0), (((HalPOBElement)pis.Items[0]).Station, ((HalPIArc)pis.Items[1]).Radius));
            Assert.Equal(2000.0, ((ValPISymParabolaWithRadius)radii.Items[1]).Radius, 6);

            // keyed in again and saved over: the file then holds the new alignments
            SaveRoad(road, new IHalElement[] { new HalPOBElement(10.0, 0.0, 0.0), new HalPIArc(300.0, 0.0, 80.0), new HalPILine(300.0, 300.0) },
                new IValElement[] { new ValPOBElement(10.0, 90.0), new ValPIGradeBreak(300.0, 95.0) }, "HAL1", "VAL1", "Road2", true);
            // The project file must be written again for the overwritten road to reach it, and it
            // is then read by a new context.
            road = OpenRoadFile(SaveRoadFile("keyin.pro"));
            Assert.True(road.LoadRoad("Road2", false, segments, pis, lengths, radii));
            Assert.Equal((300.0, 80.0), (((HalPIArc)pis.Items[1]).Northing, ((HalPIArc)pis.Items[1]).Radius));
            // ValPIBasedElement picks out the PI rows, so the two stations are those of the new
            // begin point and grade break.
            Assert.Equal(new[] { 10.0, 300.0 }, radii.Items.OfType<ValPIBasedElement>().Select(e => e.Station));
        }

        [Fact]
        public void AProjectInFeetConvertsEveryValue()
        {
            // The context is set to feet with azimuths in degrees, minutes and seconds, then
            // passed into SaveTwoRoads so both roads are keyed and saved under it.
            TpContext context = new TpContext(1000, App);
            context.UseUserUnit(SurveyUnits.Feet);
            context.SetAzimuthFormat(AzimuthFormats.DegreesMinutesSeconds);
            double tolerance = 0;
            int mode = 0, from = 0, format = 0, direction = 0, zero = 0, precision = 0, uc = 0;
            // The COGO settings are read back through the engine API after the context change;
            // only the format and direction values are checked.
            P3EngVcAPI.TM_GetCogoSettings(ref tolerance, ref mode, ref from, ref format, ref direction, ref zero, ref precision, ref uc);
            Assert.Equal((2, 1), (format, direction));

            KeyInProRoadBuilder road = OpenRoadFile(SaveTwoRoads(context));
            // Reading the file installs the reopened context, whose linear unit is international
            // feet.
            Assert.Equal(Brimeto.SCS900.Data.ProData.TMFormatUnits.LinearType.InternationalFoot, ((TpContext)GlobalData.RoadContext).GetTMFormatUnit());
            ElementTable<IHalElement> segments = new ElementTable<IHalElement>(), pis = new ElementTable<IHalElement>();
            ElementTable<IValElement> lengths = new ElementTable<IValElement>(), radii = new ElementTable<IValElement>();
            Assert.True(road.LoadRoad("Road1", false, segments, pis, lengths, radii));
            // The values keyed in feet come back unchanged: the begin station, northing and
            // easting, the arc radius and the parabola length.
            Assert.Equal((100.0, 5000.0, 1000.0), (((HalPOBElement)segments.Items[0]).Station, ((HalPOBElement)segments.Items[0]).Northing, ((HalPOBElement)segments.Items[0]).Easting));
            Assert.Equal(100.0, ((HalSegmentArc)segments.Items[2]).Radius, 9);
            Assert.Equal(80.0, ((ValPISymParabolaWithLength)lengths.Items[2]).Length, 9);
        }
    }
}
