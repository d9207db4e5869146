// Stand-in for the maker's native road engine (P3EngVcAPI): reading a road. Its stations (the HAL's
// polyseg from first to last node), the plan alignment as chords, the station and offset of a point, the
// design elevation of its VAL, its surfaces and its cross-sections, all computed from the HAL, VAL and
// road tables (P3EngVcAPI.Alignments.cs). Lengths, stations and coordinates are in TM units except where a
// TMO_ call takes a LinearType: those hand over meters. The stand-in keeps no surfaces: a road has none.
// A cross-section's lines are the design surface of the road's template in effect
// at its station (TMO_GetXSection); the template's slopes are read from the template (P3EngVcAPI.Templates.cs).
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.ProData.IPC.Shared;
using static GeoAPI;

namespace Brimeto.SCS900.Data.ProData
{
    public static partial class P3EngVcAPI
    {
        public static int TM_GetNumberSurfaces(int road, ref int n)
        {
            if (RoadOf(road) == null)
            {
                return 1;
            }
            n = 0;
            return 0;
        }

        /// <summary>The road's surface of that index: there is none.</summary>
        public static int TM_GetSurface(int road, int index, ref int surfIndex, ref int horzAlign, ref int profile, ref int vertAlign,
            ref int includeM, byte[] layerName)
        {
            int count = 0;
            return TM_GetNumberSurfaces(road, ref count) != 0 || index < 0 || index >= count ? 1 : 0;
        }

        /// <summary>
        /// The stations of the road on its HAL's polyseg: s1 its first, s2 its last, s3 the current one (its
        /// first); whether the road has templates and, then, cross-sections on the HAL and road that are open.
        /// </summary>
        public static void TMO_InitStations(bool includeMinor, int road, int roadway, int hal, int halPolyseg, ref bool hasXSections,
            ref bool hasTemplate, ref double s1, ref double s2, ref double s3)
        {
            Road r = RoadOf(road);
            Polyseg p = PolysegOf(halPolyseg);
            if (r == null || p == null || p.First == 0)
            {
                return;
            }
            hasTemplate = r.Templates.Count > 0;
            hasXSections = hasTemplate && Ctx.XsectionHal == hal && Ctx.XsectionRoad == road && OpenXsections().Count > 0;
            s1 = s3 = Ctx.Nodes[p.First].Station;
            s2 = Ctx.Nodes[p.Last].Station;
        }

        /// <summary>
        /// The plan polyseg between two stations (meters) as chords in meters, no elevation: one per line,
        /// arcs and spirals cut so that no chord turns more than 2 degrees.
        /// </summary>
        public static void TMO_GetPolyline(TMFormatUnits.LinearType u, int halPolyseg, double startStation, double endStation, ref bool allRetrieved,
            ref PRO_SEGMENT[] segs)
        {
            Polyseg p = PolysegOf(halPolyseg);
            double start = TpUnitsApi.MetersToTpUnits(startStation, u), end = TpUnitsApi.MetersToTpUnits(endStation, u);
            allRetrieved = false;
            if (p == null || p.First == 0 || end <= start)
            {
                return;
            }
            List<double> stations = new List<double> { start };
            for (Node node = NodeOf(p.First); node != null && node.Next != 0; node = NodeOf(node.Next))
            {
                double length = SegmentLength(node);
                double turn = node.SegType == 3 ? length / Math.Max(node.R1, 1e-9) : node.SegType == 4 ? length * (Curvature(node.R1) + Curvature(node.R2)) / 2.0 : 0.0;
                int pieces = Math.Max(1, (int)Math.Ceiling(turn * 180.0 / Math.PI / 2.0));
                for (int i = 1; i <= pieces; i++)
                {
                    double station = node.Station + length * i / pieces;
                    if (station > start + 1e-9 && station < end - 1e-9)
                    {
                        stations.Add(station);
                    }
                }
            }
            stations.Add(end);
            segs = new PRO_SEGMENT[stations.Count - 1];
            for (int i = 0; i < segs.Length; i++)
            {
                segs[i] = new PRO_SEGMENT { Point1 = ProPointAt(p, stations[i], u), Point2 = ProPointAt(p, stations[i + 1], u) };
            }
            allRetrieved = true;
        }

        private static PRO_POINT ProPointAt(Polyseg p, double station, TMFormatUnits.LinearType u)
        {
            PointAt(p, station, out double x, out double y, out _, out _);
            return new PRO_POINT
            {
                X = TpUnitsApi.TpUnitsToMeters(x, u), Y = TpUnitsApi.TpUnitsToMeters(y, u), Z = NLConstants.MissingValue,
                Station = TpUnitsApi.TpUnitsToMeters(station, u),
            };
        }

        /// <summary>
        /// The station and zone of the point of the HAL nearest to (easting, northing), and the point's offset
        /// from it (positive to the right). Before the HAL's start and past its end the HAL runs on along its
        /// tangent there, so those points get stations before the start or past the end. 0 when found.
        /// </summary>
        public static int TM_LocatePointPolysegHal(double easting, double northing, int hal, ref double offset, ref double station, ref int zone)
        {
            Hal h = HalOf(hal);
            double a = 0.0, b = 0.0;
            int ps = 0;
            if (h == null || TM_ComputePolysegRec(h.Rec, 1, 0.0, ref a, ref b, ref ps) != 0)
            {
                return 1;
            }
            Polyseg p = PolysegOf(ps);
            double Distance(double s)
            {
                PointAt(p, s, out double x, out double y, out _, out _);
                return (x - easting) * (x - easting) + (y - northing) * (y - northing);
            }
            double first = Ctx.Nodes[p.First].Station, last = Ctx.Nodes[p.Last].Station;
            double best = first;
            foreach (double end in new[] { first, last })
            {
                PointAt(p, end, out double x, out double y, out double az, out _);
                double along = (easting - x) * Math.Sin(az * Math.PI / 180.0) + (northing - y) * Math.Cos(az * Math.PI / 180.0);
                if ((end == first ? along < 0.0 : along > 0.0) && Distance(end + along) < Distance(best))
                {
                    best = end + along;
                }
            }
            for (Node node = NodeOf(p.First); node != null && node.Next != 0; node = NodeOf(node.Next))
            {
                // the nearest of samples along the segment, then narrowed down between its neighbours
                const int samples = 32;
                double length = SegmentLength(node), step = length / samples, lo = node.Station, min = double.MaxValue;
                for (int i = 0; i <= samples; i++)
                {
                    double d = Distance(node.Station + i * step);
                    if (d < min)
                    {
                        min = d;
                        lo = node.Station + Math.Max(0, i - 1) * step;
                    }
                }
                double hi = Math.Min(lo + 2.0 * step, node.Station + length);
                for (int i = 0; i < 60; i++)
                {
                    double m1 = lo + (hi - lo) * 0.382, m2 = lo + (hi - lo) * 0.618;
                    if (Distance(m1) < Distance(m2))
                    {
                        hi = m2;
                    }
                    else
                    {
                        lo = m1;
                    }
                }
                if (Distance((lo + hi) / 2.0) < Distance(best))
                {
                    best = (lo + hi) / 2.0;
                }
            }
            PointAt(p, best, out double footX, out double footY, out double footAz, out _);
            offset = (easting - footX) * Math.Cos(footAz * Math.PI / 180.0) - (northing - footY) * Math.Sin(footAz * Math.PI / 180.0);
            TM_DeletePolyseg(ps);
            return TM_LengthToStationHal(best, hal, ref station, ref zone);
        }

        /// <summary>
        /// The elevation and grade (rise over run) of the profile record at the length: on its lines, its
        /// parabolas and its circular curves; 0 when the length lies within the profile.
        /// </summary>
        public static int TM_ComputeGradeVal(int valRec, double length, ref int flags, ref double elevation, ref double grade)
        {
            Record r = RecordOf(valRec);
            double a = 0.0, b = 0.0;
            int ps = 0;
            if (r == null || r.Profile == 0 || TM_ComputePolysegRec(valRec, 1, 0.0, ref a, ref b, ref ps) != 0)
            {
                return 1;
            }
            int result = 1;
            for (Node node = NodeOf(PolysegOf(ps).First); node != null && node.Next != 0; node = NodeOf(node.Next))
            {
                Node next = Ctx.Nodes[node.Next];
                if (length < node.X - 1e-9 || length > next.X + 1e-9)
                {
                    continue;
                }
                if (node.SegType == 5)
                {
                    // the parabola as a quadratic Bezier through its VPI: x(t) = length, then y(t)
                    double qa = node.X - 2.0 * node.Px + next.X, qb = 2.0 * (node.Px - node.X), qc = node.X - length;
                    double root = Math.Sqrt(Math.Max(0.0, qb * qb - 4.0 * qa * qc));
                    double t = Math.Abs(qa) < 1e-12 ? -qc / qb : (-qb + root) / (2.0 * qa);
                    t = t >= -1e-9 && t <= 1.0 + 1e-9 ? t : (-qb - root) / (2.0 * qa);
                    elevation = (1 - t) * (1 - t) * node.Y + 2.0 * (1 - t) * t * node.Py + t * t * next.Y;
                    grade = ((1 - t) * (node.Py - node.Y) + t * (next.Y - node.Py)) / ((1 - t) * (node.Px - node.X) + t * (next.X - node.Px));
                }
                else if (node.SegType == 3)
                {
                    double radius = Math.Sqrt((node.X - node.Cx) * (node.X - node.Cx) + (node.Y - node.Cy) * (node.Y - node.Cy));
                    double dy = Math.Sqrt(Math.Max(0.0, radius * radius - (length - node.Cx) * (length - node.Cx)));
                    elevation = node.Cy + (node.Y >= node.Cy ? dy : -dy);
                    grade = -(length - node.Cx) / (elevation - node.Cy);
                }
                else
                {
                    grade = (next.Y - node.Y) / (next.X - node.X);
                    elevation = node.Y + (length - node.X) * grade;
                }
                result = 0;
                break;
            }
            TM_DeletePolyseg(ps);
            return result;
        }

        /// <summary>
        /// The cross-section at a station and zone of the HAL: its length (meters), centre point (meters;
        /// the elevation from the VAL of the open road's first roadway) and plan direction (radians
        /// counter-clockwise from east, to the right of the alignment), and its lines: per roadway of the open
        /// road, the design surface of the template in effect (the last one at or before the station) from its
        /// left edge through the centre line ("CL") to its right edge, its elevations the roadway's VAL elevation
        /// plus the template's (usage 0, side 0, SIT index -1, named as the template). A node where the point
        /// before it lies adds no point; there are no lines before the first template or for a template with no
        /// nodes. Returns 1 when it gives a section, 0 when not (as its caller reads it).
        /// </summary>
        public static int TMO_GetXSection(TMFormatUnits.LinearType u, int hal, int polyseg, double station, int zone, bool hasTemplate, bool skipCache,
            out double sectionStation, out NLLocation center, out double direction, out PRO_XSECTION_POLYLINE[] lines, out List<PRO_XSECTION_SEGMENT[]> segs)
        {
            sectionStation = direction = NLConstants.MissingValue;
            center = NLLocation.GetInvalidLoc();
            lines = new PRO_XSECTION_POLYLINE[0];
            segs = new List<PRO_XSECTION_SEGMENT[]>();
            double length = 0.0, d = 0.0, nx = 0.0, ny = 0.0;
            int seg = 0;
            P3EngVcAPIContants.tmPOINT3D pt = default(P3EngVcAPIContants.tmPOINT3D);
            if (TM_StationToLengthHal(station, zone, hal, ref length) != 0 || TM_LocateStationOnPolyseg(polyseg, length, ref seg, ref pt, ref d, ref nx, ref ny) != 0)
            {
                return 0;
            }
            Road road = Ctx.XsectionsOpen ? RoadOf(Ctx.XsectionRoad) : null;
            double Elevation(int roadway)
            {
                double elevation = NLConstants.MissingValue, grade = 0.0;
                int valHal = 0, val = -1, i1 = 0, i2 = 0, i3 = 0, rec = 0, flags = 0;
                return road != null && TM_GetRoadway(Ctx.XsectionRoad, roadway, ref valHal, ref val, ref i1, ref i2, ref i3, null) == 0
                    && TM_GetVal(val, ref rec, ref flags, null) == 0 && TM_ComputeGradeVal(rec, length, ref flags, ref elevation, ref grade) == 0
                    ? elevation : NLConstants.MissingValue;
            }
            double centerElevation = Elevation(0);
            sectionStation = TpUnitsApi.TpUnitsToMeters(length, u);
            center = new NLLocation(TpUnitsApi.TpUnitsToMeters(pt.x, u), TpUnitsApi.TpUnitsToMeters(pt.y, u),
                NLConstants.IsMissingValue(centerElevation) ? centerElevation : TpUnitsApi.TpUnitsToMeters(centerElevation, u));
            direction = Math.Atan2(ny, nx);

            List<Template> templates = road == null ? new List<Template>() : TemplatesOf(Ctx.XsectionRoad);
            int index = templates.FindLastIndex(t => t.Station <= length + 1e-6);
            List<TemplateNode> nodes = new List<TemplateNode>();
            if (index >= 0)
            {
                List<TemplateNode> surface = templates[index].Nodes[0].ConvertAll(n => new TemplateNode { Offset = -n.Offset, Elevation = n.Elevation, Name = n.Name });
                surface.Reverse();
                surface.Add(new TemplateNode { Name = "CL" });
                surface.AddRange(templates[index].Nodes[1]);
                foreach (TemplateNode n in surface)
                {
                    TemplateNode last = nodes.Count == 0 ? null : nodes[nodes.Count - 1];
                    if (last == null || n.Offset != last.Offset || n.Elevation != last.Elevation)
                    {
                        nodes.Add(n);
                    }
                }
            }
            double meters = sectionStation;
            List<PRO_XSECTION_POLYLINE> found = new List<PRO_XSECTION_POLYLINE>();
            for (int roadway = 0; nodes.Count >= 2 && roadway < road.Roadways.Count; roadway++)
            {
                double elevation = Elevation(roadway);
                List<PRO_POINT> points = nodes.ConvertAll(n => new PRO_POINT
                {
                    X = TpUnitsApi.TpUnitsToMeters(pt.x + n.Offset * nx, u), Y = TpUnitsApi.TpUnitsToMeters(pt.y + n.Offset * ny, u),
                    Z = NLConstants.IsMissingValue(elevation) ? elevation : TpUnitsApi.TpUnitsToMeters(elevation + n.Elevation, u),
                    Station = meters, Name = NameBytes(n.Name),
                });
                found.Add(new PRO_XSECTION_POLYLINE { FirstPoint = points[0], RoadwayID = roadway, TemplateIndex = index, SITIndex = -1, Name = NameBytes(templates[index].Name) });
                segs.Add(points.GetRange(1, points.Count - 1).ConvertAll(p => new PRO_XSECTION_SEGMENT { Point2 = p }).ToArray());
            }
            lines = found.ToArray();
            return 1;
        }

        /// <summary>A name as NUL-ended bytes.</summary>
        private static byte[] NameBytes(string name)
        {
            byte[] bytes = new byte[System.Text.Encoding.Latin1.GetByteCount(name) + 1];
            PutName(name, bytes);
            return bytes;
        }

        /// <summary>A new cross-section buffer for x-designs (only a reader that nothing calls asks for one).</summary>
        public static int TM_InitXsection(ref int xs)
        {
            xs = Ctx.NextXsectionBuffer++;
            return 0;
        }

        /// <summary>The polyseg of a design's x-design at the station: the stand-in's roads have no x-designs.</summary>
        public static int TM_GetXDesign(double station, int xs, int design, int i1, int i2, ref double sectionStation, ref double a, ref double b, ref double c,
            ref int f1, ref int f2, ref int f3, ref int f4, ref int f5, ref int f6, ref int f7, ref int f8, ref int f9, ref int polyseg, ref int f10, ref int f11,
            IntPtr values)
        {
            return 1;
        }

        public static void TM_FreeXsection(int xs)
        {
        }
    }
}
