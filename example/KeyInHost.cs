/*
 * Keys a road in from HAL and VAL tables, saves it, writes a template file and imports it at
 * station 50, then writes a road file under the project, site and design folders. It reads that
 * file into a new context, reloads the road into host tables, keys them in again and prints both
 * alignments as polylines with their station points. The static AllSiteSettings,
 * OpenWOWorkflowArgs and GlobalData.RoadContext carry state between steps, and a new builder is
 * made once the context is replaced. Each failing step prints to the error stream and returns 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.ProData;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Settings;
using Brimeto.SCS900.Framework.WorkflowArgs;

namespace ProData.Example
{
    /// <summary>Keys in a small road as the host does, saves it under a folder, loads it back and prints it.</summary>
    public static class KeyInHost
    {
        /// <summary>
        /// A segment whose azimuth is this value continues in the direction the previous element
        /// ends with.
        /// </summary>
        private const double Missing = NLConstants.MissingValue;

        public static int Run(string folder)
        {
            HostApplication application = new HostApplication();
            AllSiteSettings.ProjectPath = folder;
            OpenWOWorkflowArgs.SelectedSite.StringValue = "Site";
            OpenWOWorkflowArgs.SelectedDesign.StringValue = "Design";
            // This context is the road context the builder and editor below work on until the file
            // is read back.
            GlobalData.RoadContext = new TpContext(1000, application);

            KeyInProRoadBuilder road = new KeyInProRoadBuilder();
            RoadErrorInfo<HalElementData> halError = null;
            RoadErrorInfo<ValElementData> valError = null;
            // POB at station 0, northing 5000, easting 1000; a 100 m line due east (north azimuth
            // 90), a 30 m spiral into a 150 m right curve, a 60 m arc, a 30 m spiral out and an 80
            // m line: 300 m in all.
            IHalElement[] hal =
            {
                new HalPOBElement(0.0, 5000.0, 1000.0),
                new HalSegmentLine(road.GetDirectionFromNorthAzimuth(90.0), 100.0),
                new HalSegmentSpiralIn(Missing, 30.0, 150.0, CurveDirection.Right),
                new HalSegmentArc(Missing, 60.0, 150.0, CurveDirection.Right),
                new HalSegmentSpiralOut(Missing, 30.0, 150.0, CurveDirection.Right),
                new HalSegmentLine(Missing, 80.0),
            };
            // Read as station then elevation, the PIs give grades of +2.5% (3 over 120), -3% (3
            // over 100) and +2.5% (2 over 80), with a 60 m parabola at 220; the VAL ends at
            // station 300, as the HAL does.
            IValElement[] val =
            {
                new ValPOBElement(0.0, 100.0),
                new ValPIGradeBreak(120.0, 103.0),
                new ValPISymParabolaWithLength(220.0, 100.0, 60.0),
                new ValPIGradeBreak(300.0, 102.0),
            };
            // The || skips SetVal after a failing SetHal, leaving valError null; the ?. operators
            // print only the message that was set.
            if (!road.SetHal(hal, ref halError) || !road.SetVal(val, ref valError))
            {
                Console.Error.WriteLine($"not keyed in: {halError?.Message}{valError?.Message}");
                return 1;
            }
            // The HAL and VAL are saved under these names, and Road1 is the name LoadRoad uses
            // later.
            string halName = road.GetNextHalNameAvailable("HAL"), valName = road.GetNextValNameAvailable("VAL");
            if (!road.SaveRoad(halName, valName, "Road1", false))
            {
                Console.Error.WriteLine("the road was not saved");
                return 1;
            }

            // the host's saved template (a template file in the project folder) becomes the road's template at station 50
            Directory.CreateDirectory(AllSiteSettings.ProjectPath);
            // The template file is written before GetTemplateList so the list can include it;
            // ImportTemplate then finds it by name without the extension.
            File.WriteAllText(Path.Combine(AllSiteSettings.ProjectPath, "Crown" + P3EngVcAPI.TE_m_templateFileExt()),
                "P3ENG-STANDIN-ROD 1\nname\tCrown\nleft\t3.5\t-0.07\tEP\nleft\t4.5\t-0.12\tSH\nright\t3.5\t-0.07\tEP\n"
                + "right\t4.5\t-0.12\tSH\ncut\t0.5\t0.5\nfill\t-0.333\t-0.333\n");
            KeyInProTemplateEditor editor = new KeyInProTemplateEditor();
            List<string> templates = new List<string>();
            editor.GetTemplateList(templates);
            editor.Activate(0, 0, 50.0);
            if (!editor.ImportTemplate("Crown"))
            {
                Console.Error.WriteLine("the template was not imported");
                return 1;
            }
            Console.WriteLine($"template files: {string.Join(", ", templates)}; imported {editor.GetTemplateName()} as Road1's template at station 50");
            editor.UpdateXLinesAtStation();
            editor.Deactivate();

            string file = Path.Combine(AllSiteSettings.ProjectPath, OpenWOWorkflowArgs.SelectedSite.StringValue, OpenWOWorkflowArgs.SelectedDesign.StringValue, "keyin.pro");
            if (!ProDocument.SaveRoadFile(file))
            {
                Console.Error.WriteLine($"cannot write {file}");
                return 1;
            }
            Console.WriteLine($"saved road Road1 (HAL {halName}, VAL {valName}) to {file}");

            // The read context replaces the road context only after ReadFile succeeds.
            TpContext context = new TpContext(file, application);
            if (!context.ReadFile(file))
            {
                Console.Error.WriteLine($"cannot read {file}");
                return 1;
            }
            GlobalData.RoadContext = context;
            road = new KeyInProRoadBuilder();
            // LoadRoad fills all four tables; the HAL segments table and the VAL lengths table are
            // the ones printed and keyed in again below.
            ElementTable<IHalElement> segments = new ElementTable<IHalElement>(), pis = new ElementTable<IHalElement>();
            ElementTable<IValElement> lengths = new ElementTable<IValElement>(), radii = new ElementTable<IValElement>();
            if (!road.LoadRoad("Road1", false, segments, pis, lengths, radii))
            {
                Console.Error.WriteLine("Road1 was not loaded");
                return 1;
            }
            Console.WriteLine($"loaded road {road.GetLoadedRoadName()}: HAL {road.GetOriginalHalName()} by segments, VAL {road.GetOriginalValName()} by lengths");
            segments.Items.ForEach(element => Console.WriteLine("  HAL " + Describe(element)));
            lengths.Items.ForEach(element => Console.WriteLine("  VAL " + Describe(element)));

            if (!road.SetHal(segments.Items, ref halError) || !road.SetVal(lengths.Items, ref valError))
            {
                Console.Error.WriteLine("the loaded tables do not key in");
                return 1;
            }
            // Both start null and are filled through ref; points maps each station point to its
            // alignment point type.
            SCS900Polyline polyline = null;
            Dictionary<StationPoint, AlignmentPointType> points = null;
            road.ConvertHalToPolyline(ref polyline, ref points);
            Console.WriteLine($"HAL stations {road.GetHalStartStation():F3} to {road.GetHalEndStation():F3}: {polyline.GetHSegmentCount()} chords, length {polyline.Length:F3} m");
            foreach (StationPoint point in points.Keys)
            {
                Console.WriteLine($"  station {point.Station,9:F3}  E {point.Point.x:F3}  N {point.Point.y:F3}");
            }
            polyline = null;
            points = null;
            road.ConvertValToPolyline(ref polyline, ref points);
            // In the VAL polyline y holds elevation, so the boundary's y range runs from lowest to
            // highest elevation.
            Console.WriteLine($"VAL to station {road.GetValEndStation():F3}: {polyline.GetHSegmentCount()} chords, elevations {polyline.Boundary.MinLoc.y:F3} to {polyline.Boundary.MaxLoc.y:F3}");
            foreach (StationPoint point in points.Keys)
            {
                Console.WriteLine($"  station {point.Station,9:F3}  elevation {point.Point.y:F3}");
            }
            return 0;
        }

        /// <summary>
        /// NorthAzimuth is radians counter-clockwise from east, so 90 minus its degrees, wrapped
        /// into [0, 360), gives the north azimuth: 0 rad prints 90, pi/2 prints 0. A missing
        /// azimuth prints continues; curved segments add radius and direction.
        /// </summary>
        private static string Describe(IHalElement element)
        {
            switch (element)
            {
                case HalPOBElement pob:
                    return $"POB station {pob.Station:F3} N {pob.Northing:F3} E {pob.Easting:F3}";
                case HalSegment segment:
                    string azimuth = NLConstants.IsMissingValue(segment.NorthAzimuth) ? "continues"
                        : $"azimuth {NLMath.Mod360(90.0 - NLMath.RAD2DEG(segment.NorthAzimuth)):F4}";
                    string curve = segment is HalSegmentCurve c ? $" radius {c.Radius:F3} {c.Direction}" : "";
                    return $"{segment.GetType().Name} {azimuth} length {segment.Length:F3}{curve}";
                case HalEmptyElement _:
                    return "(empty)";
                default:
                    return element.GetType().Name;
            }
        }

        /// <summary>
        /// The parabola case comes before the general PI case so its length is printed; any other
        /// element prints (empty).
        /// </summary>
        private static string Describe(IValElement element)
        {
            switch (element)
            {
                case ValPISymParabolaWithLength parabola:
                    return $"{element.GetType().Name} station {parabola.Station:F3} elevation {parabola.Elevation:F3} length {parabola.Length:F3}";
                case ValPIBasedElement pi:
                    return $"{element.GetType().Name} station {pi.Station:F3} elevation {pi.Elevation:F3}";
                default:
                    return "(empty)";
            }
        }
    }
}
