/*
 * Opens a road design as a host would and prints it to the console. Run loads the document's
 * shapes into a ShapeStore and treats each loaded polyline as a roadway. For each one it activates
 * the roadway as the road alignment, walks its template stations and then its stations every 20 m,
 * and closes that alignment before moving to the next. Print and PrintSection are called only
 * while an alignment is active. Run returns 0 on success, and 1 when the file will not open or a
 * roadway will not activate.
 */
using System;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.Notelib.Units;
using Brimeto.SCS900.Data.ProData;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.WorkflowArgs;

namespace ProData.Example
{
    /// <summary>
    /// Opens a road design as the host does, prints its roadways, makes each the active alignment and
    /// prints its template stations with the cross-section there (its points and slopes) and its stations
    /// every 20 m: the point there, the station and offset found back from that point, and the design grade.
    /// </summary>
    public static class RoadHost
    {
        public static int Run(string file)
        {
            ProDocument document = new ProDocument(new HostApplication());
            if (!document.OpenDocument(file, true))
            {
                Console.Error.WriteLine($"cannot open {file}");
                return 1;
            }
            // LoadShapeObjects fills this store, and its Polylines list is then read as the
            // document's roadways.
            ShapeStore store = new ShapeStore();
            document.LoadShapeObjects(store, null);
            Console.WriteLine($"{file}: {store.Polylines.Count} roadway(s), unit {document.TMUnits}, SCS900 road {document.IsSCS900Road()}");

            // This setting is made once, before any alignment is activated, so every roadway below
            // is worked with the same value.
            StakeoutSettingArgs.TangentPointMethod.IntValue = 3;
            foreach (IGCPolyline line in store.Polylines)
            {
                // The cast throws if the document loaded any polyline that is not a
                // ProRoadwayPolyline.
                ProRoadwayPolyline roadway = (ProRoadwayPolyline)line;
                Console.WriteLine($"roadway {roadway}: {roadway.SegmentCount} chords, stations {roadway.StationOrigin:F3} to {roadway.EndStation:F3}, {roadway.GetTangentStations().Count} tangent points");

                IGCAlignment alignment = document.SetActiveRoadAlignment(roadway, false);
                if (alignment == null)
                {
                    Console.Error.WriteLine($"cannot activate {roadway}");
                    // On this failure path the document is closed before returning, just as it is
                    // on the success path.
                    document.CloseDocument();
                    return 1;
                }
                Console.WriteLine($"  alignment {alignment.FullName}: stations {alignment.StartStationPoint.Station:F3} to {alignment.EndStationPoint.Station:F3}, {alignment.GetNumberOfStationEquations()} station equation(s)");
                StationPoint template = null;
                string name = null;
                // template is passed both as the current station and as the ref that receives the
                // next one. The loop ends when the first or next call returns false.
                for (bool found = alignment.GetFirstTemplateStation(ref template, ref name); found; found = alignment.GetNextTemplateStation(template, ref template, ref name))
                {
                    Console.WriteLine($"  template {name} at station {template.Station:F3}  E {template.Point.x:F3}  N {template.Point.y:F3}");
                    PrintSection(alignment.GetXSection(template, true));
                }
                // The stepping below moves from the start station by this interval.
                alignment.StationInterval = 20.0;
                StationPoint station = alignment.StartStationPoint;
                while (true)
                {
                    Print(document, alignment, station);
                    StationPoint next = alignment.GetNextStation(station, false);
                    // The walk stops at the end, and also when the next station does not move
                    // forward, which would otherwise loop forever on the same station.
                    if (next == null || next.Station <= station.Station)
                    {
                        break;
                    }
                    station = next;
                }
                // The active alignment is closed before the next roadway is activated.
                document.CloseActiveRoadAlignment();
            }
            document.CloseDocument();
            return 0;
        }

        private static void Print(ProDocument document, IGCAlignment alignment, StationPoint station)
        {
            NLLocation point = station.Point;
            string back = "not found";
            // The station's own point is mapped back to a station and offset, so the printed
            // result shows where that round trip lands.
            if (alignment.GetStationOffsetOfPoint(point, out StationPoint found, out double offset, false))
            {
                // Offsets smaller than half a millimeter print as 0.000. Without this, a tiny
                // negative value such as -0.0001 would format as -0.000.
                back = $"station {found.Station:F3} offset {(Math.Abs(offset) < 5e-4 ? 0.0 : offset):F3}";
            }
            // The grade prints as none when the call fails or when it returns a missing elevation.
            string grade = document.GetGradeFromSurface(point, 0.0, ShapeOffsetType.NormalOffset, out double elevation) && !NLConstants.IsMissingValue(elevation)
                ? elevation.ToString("F3") : "none";
            string text = alignment.ToCustomString(station.Station, false, false, StationFormats.PlusThousand).ToString();
            Console.WriteLine($"    {text,10}  E {point.x,12:F3}  N {point.y,12:F3}  back: {back}  grade {grade}");
        }

        /// <summary>The section's points (name, offset, elevation) and its slopes (name, kind, grade, hinge).</summary>
        private static void PrintSection(IGCXSection section)
        {
            foreach (IGCPolyline line in section?.GetPolylines() ?? Enumerable.Empty<IGCPolyline>())
            {
                // A point that does not map onto the section plane adds an empty string to the
                // line. Each point is cast to ProPoint to read its name.
                Console.WriteLine("    section:" + string.Concat(Enumerable.Range(0, line.PointCount).Select(i =>
                    section.XSectionPlane.MapPointOntoXSection(line.GetPoint(i).Location, out NLLocation at) ? $"  {((ProPoint)line.GetPoint(i)).Name} ({at.x:F3}, {at.y:F3})" : "")));
            }
            // Slopes are read only from a ProXSection. For any other kind of section, or for null,
            // no slopes are printed.
            foreach (ProXSectionSlope slope in (section as ProXSection)?.GetProXSectionSlope() ?? Enumerable.Empty<ProXSectionSlope>())
            {
                NLLocation hinge = slope.XSectionSlope.HingePoint.Location;
                Console.WriteLine($"    slope {Describe(slope.XSectionSlope)} from ({hinge.x:F3}, {hinge.y:F3})");
            }
        }

        /// <summary>
        /// Cut/fill and conditional slopes describe their inner slopes recursively. A multi-node
        /// slope reports its locations minus one as segments, so 4 locations give 3 segments. Any
        /// unmatched slope prints only its name.
        /// </summary>
        private static string Describe(IXSectionSlope slope) => slope switch
        {
            CutFillXSectionSlope cutFill => $"{cutFill.Name}: fill {Describe(cutFill.FillSlope)}, cut {Describe(cutFill.CutSlope)}",
            ConditionalXSectionSlope conditional => $"{conditional.Name}: conditional of {string.Join(", ", conditional.Slopes.Select(Describe))}",
            MultiNodeXSectionSlope multi => $"{multi.Slope:F3} after {multi.Locations.Count - 1} segment(s)",
            SingleNodeXSectionSlope single => $"{single.Slope:F3}",
            _ => slope.Name.ToString(),
        };
    }
}
