// Stand-in for the maker's native road engine (P3EngVcAPI): the record table of polylines. A record is
// a plan (x = easting, y = northing) or profile (x = station, y = elevation) polyline with a header
// (direction, start station, angle), made either from PIs or from a polyseg. A PI record keeps its
// control points (1-based) with a curve at each: 1 none, 3 symmetric vertical parabola (p[0] = length;
// two in a row make an asymmetric one), 5 circular arc (p[0] = radius), 11 spiral-arc-spiral (p[0] =
// radius, p[1], p[2] = spiral lengths). After every change the curves are fitted at their PIs in order:
// a curve must leave room on the leg behind it for the curve before it and, in plan, fit on the leg
// ahead; a vertical curve is held back only by the curve before it. A curve that does not fit keeps its
// asked value but its stored p[0] is cut down to the largest that fits (0 if none does). A record made
// from a polyseg keeps that polyseg's nodes and segments as they are.
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.ProData.P3EngVcAPIContants;
using static GeoAPI;

namespace Brimeto.SCS900.Data.ProData
{
    public static partial class P3EngVcAPI
    {
        internal class Record
        {
            public int Kind;
            public string Name = "";
            public int Layer;
            public int Profile;
            public int Color;
            public tpDIRECTION Direction;
            public double StartStation;
            public double Angle;
            public List<ControlPoint> Cps = new List<ControlPoint>();
            public List<Node> Geometry;
        }

        internal class ControlPoint
        {
            public double X, Y;
            public int CurveType = 1;
            public double[] Requested = new double[7];
            public double[] Params = new double[7];
        }

        private static Record RecordOf(int rec) => Ctx.Records.TryGetValue(rec, out Record r) ? r : null;

        private static ControlPoint CpOf(int rec, int cp)
        {
            Record r = RecordOf(rec);
            return r == null || r.Geometry != null || cp < 1 || cp > r.Cps.Count ? null : r.Cps[cp - 1];
        }

        private static int AddRecord(Record record)
        {
            int id = Ctx.NextRecord++;
            Ctx.Records[id] = record;
            return id;
        }

        private static double LegLength(Record r, int a, int b)
        {
            double dx = r.Cps[b].X - r.Cps[a].X, dy = r.Cps[b].Y - r.Cps[a].Y;
            return r.Profile != 0 ? dx : Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>Fits every curve of a PI record at its PI (see the top of the file).</summary>
        private static void Refit(Record r)
        {
            double used = 0.0;
            for (int i = 0; i < r.Cps.Count; i++)
            {
                ControlPoint cp = r.Cps[i];
                Array.Copy(cp.Requested, cp.Params, 7);
                if (i == 0 || cp.CurveType == 1 || cp.Requested[0] <= 0.0)
                {
                    used = 0.0;
                    continue;
                }
                if (i == r.Cps.Count - 1)
                {
                    cp.Params[0] = 0.0;
                    continue;
                }
                double back = LegLength(r, i - 1, i) - used;
                double ahead = r.Profile == 0 ? LegLength(r, i, i + 1) : double.MaxValue;
                bool Fits(double value) => BuildCurve(r, i, value, null, out double t1, out double t2) && t1 <= back + 1e-6 && t2 <= ahead + 1e-6;
                if (!Fits(cp.Requested[0]))
                {
                    double lo = 0.0, hi = cp.Requested[0];
                    for (int n = 0; n < 60; n++)
                    {
                        double mid = (lo + hi) / 2.0;
                        if (Fits(mid))
                        {
                            lo = mid;
                        }
                        else
                        {
                            hi = mid;
                        }
                    }
                    cp.Params[0] = lo;
                }
                used = BuildCurve(r, i, cp.Params[0], null, out _, out double used2) ? used2 : 0.0;
            }
        }

        /// <summary>
        /// Builds the curve at control point i (not the first or last) with p[0] = value: adds its nodes, from
        /// its first tangent point to its last, to nodes (when given) and gives the tangent lengths back and
        /// ahead (along the stations in a profile). False when there is no such curve.
        /// </summary>
        private static bool BuildCurve(Record r, int i, double value, List<Node> nodes, out double t1, out double t2)
        {
            t1 = t2 = 0.0;
            ControlPoint prev = r.Cps[i - 1], pi = r.Cps[i], next = r.Cps[i + 1];
            if (value <= 0.0)
            {
                return false;
            }
            if (pi.CurveType == 3)
            {
                if (r.Profile == 0 || pi.X <= prev.X || next.X <= pi.X)
                {
                    return false;
                }
                double g1 = (pi.Y - prev.Y) / (pi.X - prev.X), g2 = (next.Y - pi.Y) / (next.X - pi.X);
                t1 = t2 = value / 2.0;
                nodes?.Add(new Node { X = pi.X - t1, Y = pi.Y - g1 * t1, SegType = 5, Px = pi.X, Py = pi.Y, Lc = value });
                nodes?.Add(new Node { X = pi.X + t2, Y = pi.Y + g2 * t2 });
                return true;
            }
            double radius = value;
            double ls1 = pi.CurveType == 11 ? pi.Requested[1] : 0.0, ls2 = pi.CurveType == 11 ? pi.Requested[2] : 0.0;
            double azIn = Azimuth(prev.X, prev.Y, pi.X, pi.Y), azOut = Azimuth(pi.X, pi.Y, next.X, next.Y);
            double deflection = NLMath.Mod360(azOut - azIn);
            int dir = deflection > 180.0 ? -1 : 1;
            double delta = (dir > 0 ? deflection : 360.0 - deflection) * Math.PI / 180.0;
            double sweep = delta - ls1 / (2.0 * radius) - ls2 / (2.0 * radius);
            if (delta < 1e-9 || delta > Math.PI - 1e-9 || sweep < -1e-12)
            {
                return false;
            }

            // build it from the PI, then slide it back along the incoming tangent until it ends on the outgoing one
            List<Node> built = new List<Node> { new Node { X = pi.X, Y = pi.Y } };
            double az = azIn;
            if (ls1 > 0.0)
            {
                az = AddSpiral(built, az, 0.0, radius, ls1, dir);
            }
            if (sweep > 1e-12)
            {
                Node start = built[built.Count - 1];
                double toCenter = (az + 90.0 * dir) * Math.PI / 180.0;
                double cx = start.X + radius * Math.Sin(toCenter), cy = start.Y + radius * Math.Cos(toCenter);
                double bearing = (Azimuth(cx, cy, start.X, start.Y) + dir * sweep * 180.0 / Math.PI) * Math.PI / 180.0;
                start.SegType = 3;
                start.Lr = dir;
                start.Cx = cx;
                start.Cy = cy;
                start.R1 = start.R2 = radius;
                start.Lc = radius * sweep;
                built.Add(new Node { X = cx + radius * Math.Sin(bearing), Y = cy + radius * Math.Cos(bearing) });
                az += dir * sweep * 180.0 / Math.PI;
            }
            if (ls2 > 0.0)
            {
                AddSpiral(built, az, radius, 0.0, ls2, dir);
            }
            double inX = Math.Sin(azIn * Math.PI / 180.0), inY = Math.Cos(azIn * Math.PI / 180.0);
            double outX = Math.Sin(azOut * Math.PI / 180.0), outY = Math.Cos(azOut * Math.PI / 180.0);
            Node end = built[built.Count - 1];
            t1 = ((end.X - pi.X) * outY - (end.Y - pi.Y) * outX) / (inX * outY - inY * outX);
            foreach (Node node in built)
            {
                node.X -= t1 * inX;
                node.Y -= t1 * inY;
                node.Cx -= t1 * inX;
                node.Cy -= t1 * inY;
                node.Px -= t1 * inX;
                node.Py -= t1 * inY;
            }
            t2 = (end.X - pi.X) * outX + (end.Y - pi.Y) * outY;
            if (r.Profile != 0)
            {
                t1 *= inX;
                t2 *= outX;
            }
            nodes?.AddRange(built);
            return true;
        }

        /// <summary>Makes the last node the start of a spiral, adds its end and gives the azimuth there.</summary>
        private static double AddSpiral(List<Node> nodes, double az, double r1, double r2, double length, int dir)
        {
            Node start = nodes[nodes.Count - 1];
            SpiralPoint(start.X, start.Y, az, r1 == 0.0 ? 0.0 : 1.0 / r1, r2 == 0.0 ? 0.0 : 1.0 / r2, length, dir, length,
                out double x, out double y, out double endAz);
            double ux = Math.Sin(az * Math.PI / 180.0), uy = Math.Cos(az * Math.PI / 180.0);
            double vx = Math.Sin(endAz * Math.PI / 180.0), vy = Math.Cos(endAz * Math.PI / 180.0);
            double a = ((x - start.X) * vy - (y - start.Y) * vx) / (ux * vy - uy * vx);
            start.SegType = 4;
            start.Lr = dir;
            start.R1 = r1;
            start.R2 = r2;
            start.Lc = length;
            start.Px = start.X + a * ux;
            start.Py = start.Y + a * uy;
            nodes.Add(new Node { X = x, Y = y });
            return endAz;
        }

        public static int TM_ValidRec(int rec, int unused)
        {
            return RecordOf(rec) == null ? 1 : 0;
        }

        /// <summary>Only last is given: the number of control points (the 1-based index of the last).</summary>
        public static int TM_GetRecInfo(int rec, ref int type, ref int j, ref int i, ref int k, ref int h, ref int atFront, ref int curve,
            ref int m, ref int last)
        {
            Record r = RecordOf(rec);
            if (r == null)
            {
                return 1;
            }
            type = r.Kind;
            j = i = k = h = atFront = curve = m = 0;
            last = r.Geometry != null ? r.Geometry.Count : r.Cps.Count;
            return 0;
        }

        public static int TM_NewPlineRec(int layerIndex, int isProfile, int nPoints, tmPOINT[] pts, out int rec)
        {
            rec = 0;
            if (nPoints < 2 || nPoints > pts.Length)
            {
                return 1;
            }
            Record r = new Record { Layer = layerIndex, Profile = isProfile };
            for (int i = 0; i < nPoints; i++)
            {
                r.Cps.Add(new ControlPoint { X = pts[i].x, Y = pts[i].y });
            }
            Refit(r);
            rec = AddRecord(r);
            return 0;
        }

        public static int TM_PlineMoveCp(double x, double y, int rec, int cp)
        {
            ControlPoint point = CpOf(rec, cp);
            if (point == null)
            {
                return 1;
            }
            point.X = x;
            point.Y = y;
            Refit(RecordOf(rec));
            return 0;
        }

        /// <summary>Inserts a control point at cp (count + 1 appends).</summary>
        public static int TM_PlineAddCp(double x, double y, int rec, int cp)
        {
            Record r = RecordOf(rec);
            if (r == null || r.Geometry != null || cp < 1 || cp > r.Cps.Count + 1)
            {
                return 1;
            }
            r.Cps.Insert(cp - 1, new ControlPoint { X = x, Y = y });
            Refit(r);
            return 0;
        }

        public static int TM_PlineAddCurveCp(int rec, int cp, int curveType, double[] attrib)
        {
            ControlPoint point = CpOf(rec, cp);
            if (point == null || (curveType != 1 && curveType != 3 && curveType != 5 && curveType != 11))
            {
                return 1;
            }
            point.CurveType = curveType;
            Array.Clear(point.Requested, 0, 7);
            Array.Copy(attrib, point.Requested, Math.Min(7, attrib.Length));
            Refit(RecordOf(rec));
            return 0;
        }

        public static int TM_PlineCpCount(int rec, ref int count)
        {
            Record r = RecordOf(rec);
            if (r == null)
            {
                return 1;
            }
            count = r.Geometry != null ? r.Geometry.Count : r.Cps.Count;
            return 0;
        }

        /// <summary>The control point (of a polyseg record: its node).</summary>
        public static int TM_PlineGetCp(int rec, int cp, ref double x, ref double y)
        {
            Record r = RecordOf(rec);
            if (r != null && r.Geometry != null && cp >= 1 && cp <= r.Geometry.Count)
            {
                x = r.Geometry[cp - 1].X;
                y = r.Geometry[cp - 1].Y;
                return 0;
            }
            ControlPoint point = CpOf(rec, cp);
            if (point == null)
            {
                return 1;
            }
            x = point.X;
            y = point.Y;
            return 0;
        }

        /// <summary>The curve at the control point, with its fitted parameters (type 1 where there is none).</summary>
        public static int TM_PlineGetCurveCp(int rec, int cp, ref int curveType, double[] attrib)
        {
            Record r = RecordOf(rec);
            if (r != null && r.Geometry != null && cp >= 1 && cp <= r.Geometry.Count)
            {
                curveType = 1;
                Array.Clear(attrib, 0, attrib.Length);
                return 0;
            }
            ControlPoint point = CpOf(rec, cp);
            if (point == null)
            {
                return 1;
            }
            curveType = point.CurveType;
            Array.Copy(point.Params, attrib, Math.Min(7, attrib.Length));
            return 0;
        }

        public static int TM_PlineGetHeader(int rec, out tpDIRECTION dir, out double startStation, out double angle)
        {
            Record r = RecordOf(rec);
            dir = r?.Direction ?? tpDIRECTION.Forward;
            startStation = r?.StartStation ?? 0.0;
            angle = r?.Angle ?? 0.0;
            return r == null ? 1 : 0;
        }

        public static int TM_PlineSetHeader(int rec, tpDIRECTION dir, double startStation, double angle)
        {
            Record r = RecordOf(rec);
            if (r == null)
            {
                return 1;
            }
            r.Direction = dir;
            r.StartStation = startStation;
            r.Angle = angle;
            return 0;
        }

        public static void TM_PutRecName(int rec, int kind, byte[] name)
        {
            Record r = RecordOf(rec);
            if (r != null)
            {
                r.Kind = kind;
                r.Name = NameOf(name);
            }
        }

        /// <summary>Deletes a record; a HAL or VAL defined by it goes too (its index stays empty).</summary>
        public static int TM_DeleteRecs(int rec)
        {
            if (!Ctx.Records.Remove(rec))
            {
                return 1;
            }
            for (int i = 0; i < Ctx.Hals.Count; i++)
            {
                if (Ctx.Hals[i]?.Rec == rec)
                {
                    Ctx.Hals[i] = null;
                }
            }
            for (int i = 0; i < Ctx.Vals.Count; i++)
            {
                if (Ctx.Vals[i]?.Rec == rec)
                {
                    Ctx.Vals[i] = null;
                    foreach (Road road in Ctx.Roads)
                    {
                        road.Roadways.FindAll(w => w.Val == i).ForEach(w => w.Val = -1);
                    }
                }
            }
            return 0;
        }

        /// <summary>A plan record holding the polyseg's nodes and segments; its start station is the first node's.</summary>
        public static int TM_PolysegToRec(int polyseg, int i1, int i2, int i3, int color, int overwrite, int i6, int i7, int layerIndex,
            int i9, int i10, ref int rec)
        {
            Polyseg p = PolysegOf(polyseg);
            if (p == null || p.First == 0)
            {
                return 1;
            }
            Record r = new Record { Layer = layerIndex, Color = color, Geometry = new List<Node>(), StartStation = Ctx.Nodes[p.First].Station };
            for (Node node = NodeOf(p.First); node != null; node = NodeOf(node.Next))
            {
                r.Geometry.Add(new Node { X = node.X, Y = node.Y, Z = node.Z }.CopySegmentFrom(node));
            }
            rec = AddRecord(r);
            return 0;
        }

        /// <summary>A new polyseg of the record's geometry, stationed from its start station (a profile's by x).</summary>
        public static int TM_ComputePolysegRec(int rec, int mode, double offset, ref double a, ref double b, ref int polyseg)
        {
            Record r = RecordOf(rec);
            int ps = r == null ? 0 : NewPolyseg(r.Profile != 0);
            if (ps == 0)
            {
                return 1;
            }
            List<Node> nodes = r.Geometry;
            if (nodes == null)
            {
                nodes = new List<Node>();
                for (int i = 0; i < r.Cps.Count; i++)
                {
                    ControlPoint cp = r.Cps[i];
                    if (i == 0 || i == r.Cps.Count - 1 || cp.CurveType == 1 || !BuildCurve(r, i, cp.Params[0], nodes, out _, out _))
                    {
                        nodes.Add(new Node { X = cp.X, Y = cp.Y });
                    }
                }
            }
            PolysegOf(ps).StartStation = r.StartStation;
            AppendNodes(ps, nodes);
            polyseg = ps;
            return 0;
        }
    }
}
