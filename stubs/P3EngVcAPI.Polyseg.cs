// Stand-in for the maker's native road engine (P3EngVcAPI): polysegs. A polyseg is a transient chain
// of nodes (doubly linked by node handle, 0 = none). The segment from a node to the next is kept on the
// node: a line (2), a circular arc around a centre (3), a clothoid spiral with its PI, start and end radii
// and length (4), or a vertical parabola with its VPI (5). Node stations are running lengths from the
// polyseg's start station; in a profile polyseg (x = station, y = elevation) the station is x.
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using static GeoAPI;

namespace Brimeto.SCS900.Data.ProData
{
    public static partial class P3EngVcAPI
    {
        internal class Polyseg
        {
            public int First;
            public int Last;
            public int Count;
            public bool IsProfile;
            public double StartStation;
        }

        internal class Node
        {
            public int Polyseg;
            public int Prev;
            public int Next;
            public double X, Y, Z, Station;
            public int[] Ints = new int[6];
            public int Xref;

            // the segment to the next node
            public int SegType = 2;
            public int Lr = 1;
            public double Lc, R1, R2;
            public double Cx, Cy;   // arc centre
            public double Px, Py;   // spiral PI, parabola VPI

            public Node CopySegmentFrom(Node other)
            {
                SegType = other.SegType;
                Lr = other.Lr;
                Lc = other.Lc;
                R1 = other.R1;
                R2 = other.R2;
                Cx = other.Cx;
                Cy = other.Cy;
                Px = other.Px;
                Py = other.Py;
                return this;
            }
        }

        private static Polyseg PolysegOf(int ps) => Ctx.Polysegs.TryGetValue(ps, out Polyseg p) ? p : null;

        private static Node NodeOf(int node) => Ctx.Nodes.TryGetValue(node, out Node n) ? n : null;

        private static int NewPolyseg(bool isProfile)
        {
            if (Ctx.Polysegs.Count >= Ctx.MaxPolysegs)
            {
                return 0;
            }
            int handle = Ctx.NextPolyseg++;
            Ctx.Polysegs[handle] = new Polyseg { IsProfile = isProfile };
            return handle;
        }

        /// <summary>Inserts a node after the node after (0 = at the front); the segments around it become lines.</summary>
        private static int InsertNode(int ps, int after, double x, double y, double z)
        {
            Polyseg p = PolysegOf(ps);
            Node prev = NodeOf(after);
            if (p == null || (after != 0 && (prev == null || prev.Polyseg != ps)))
            {
                return 0;
            }
            int handle = Ctx.NextNode++;
            Node node = new Node { Polyseg = ps, X = x, Y = y, Z = z, Prev = after, Next = after == 0 ? p.First : prev.Next };
            Ctx.Nodes[handle] = node;
            if (node.Next != 0)
            {
                Ctx.Nodes[node.Next].Prev = handle;
            }
            else
            {
                p.Last = handle;
            }
            if (after == 0)
            {
                p.First = handle;
            }
            else
            {
                prev.Next = handle;
                prev.SegType = 2;
            }
            p.Count++;
            Restation(p);
            return handle;
        }

        /// <summary>The length of the segment from the node to the next.</summary>
        private static double SegmentLength(Node node)
        {
            Node next = NodeOf(node.Next);
            if (next == null)
            {
                return 0.0;
            }
            switch (node.SegType)
            {
                case 3:
                    double radius = Math.Sqrt((node.X - node.Cx) * (node.X - node.Cx) + (node.Y - node.Cy) * (node.Y - node.Cy));
                    return radius * SweepOfArc(node.Lr, node.Cx, node.Cy, node.X, node.Y, next.X, next.Y) * Math.PI / 180.0;
                case 4:
                    return node.Lc;
                default:
                    return Math.Sqrt((next.X - node.X) * (next.X - node.X) + (next.Y - node.Y) * (next.Y - node.Y));
            }
        }

        /// <summary>The azimuth of the segment from the node at its start (atEnd false) or at its end.</summary>
        private static double SegmentAzimuth(Node node, bool atEnd)
        {
            Node next = NodeOf(node.Next);
            switch (node.SegType)
            {
                case 3:
                    double radial = atEnd ? Azimuth(node.Cx, node.Cy, next.X, next.Y) : Azimuth(node.Cx, node.Cy, node.X, node.Y);
                    return NLMath.Mod360(radial + 90.0 * node.Lr);
                case 4:
                case 5:
                    return atEnd ? Azimuth(node.Px, node.Py, next.X, next.Y) : Azimuth(node.X, node.Y, node.Px, node.Py);
                default:
                    return Azimuth(node.X, node.Y, next.X, next.Y);
            }
        }

        /// <summary>Stations the nodes from the start station (a profile's stations are its x).</summary>
        private static void Restation(Polyseg p)
        {
            double station = p.StartStation;
            for (Node node = NodeOf(p.First); node != null; node = NodeOf(node.Next))
            {
                node.Station = p.IsProfile ? node.X : station;
                station += SegmentLength(node);
            }
        }

        private static int CopyPolyseg(int src)
        {
            Polyseg from = PolysegOf(src);
            int dst = from == null ? 0 : NewPolyseg(from.IsProfile);
            if (dst == 0)
            {
                return 0;
            }
            Polyseg to = PolysegOf(dst);
            to.StartStation = from.StartStation;
            List<Node> nodes = new List<Node>();
            for (Node node = NodeOf(from.First); node != null; node = NodeOf(node.Next))
            {
                nodes.Add(node);
            }
            AppendNodes(dst, nodes);
            return dst;
        }

        /// <summary>Appends copies of the nodes, with their segments, and re-stations the polyseg.</summary>
        private static void AppendNodes(int ps, List<Node> nodes)
        {
            Polyseg p = PolysegOf(ps);
            List<int> handles = new List<int>();
            foreach (Node node in nodes)
            {
                handles.Add(InsertNode(ps, p.Last, node.X, node.Y, node.Z));
            }
            for (int i = 0; i < nodes.Count; i++)
            {
                Node copy = Ctx.Nodes[handles[i]].CopySegmentFrom(nodes[i]);
                copy.Xref = nodes[i].Xref;
                Array.Copy(nodes[i].Ints, copy.Ints, 6);
            }
            Restation(p);
        }

        public static int TM_NewPolyseg(ref int h)
        {
            h = NewPolyseg(false);
            return h == 0 ? 1 : 0;
        }

        public static void TM_DeletePolyseg(int h)
        {
            Polyseg p = PolysegOf(h);
            if (p == null)
            {
                return;
            }
            for (int node = p.First; node != 0;)
            {
                int next = Ctx.Nodes[node].Next;
                Ctx.Nodes.Remove(node);
                node = next;
            }
            Ctx.Polysegs.Remove(h);
        }

        public static int TM_CopyPolyseg(int src, ref int dst)
        {
            dst = CopyPolyseg(src);
            return dst == 0 ? 1 : 0;
        }

        /// <summary>
        /// The polyseg's header: its length, start station, length again, first and last station, and its
        /// node count as the second int (the other ints are 0).
        /// </summary>
        public static int TM_GetHeaderPolyseg(int ps, ref double length, ref double startStation, ref double totalLength,
            ref double beginStation, ref double endStation, ref int i1, ref int nodeCount, ref int i3, ref int i4, ref int i5, ref int i6)
        {
            Polyseg p = PolysegOf(ps);
            if (p == null)
            {
                return 1;
            }
            double first = p.First == 0 ? p.StartStation : Ctx.Nodes[p.First].Station;
            double last = p.Last == 0 ? p.StartStation : Ctx.Nodes[p.Last].Station;
            length = last - first;
            startStation = p.StartStation;
            totalLength = last - first;
            beginStation = first;
            endStation = last;
            i1 = i3 = i4 = i5 = i6 = 0;
            nodeCount = p.Count;
            return 0;
        }

        public static int TM_PolysegHead(int ps, ref int first, ref int last)
        {
            Polyseg p = PolysegOf(ps);
            if (p == null)
            {
                return 1;
            }
            first = p.First;
            last = p.Last;
            return 0;
        }

        public static int TM_PolysegNode(int node, ref int i1, ref int i2, ref int i3, ref int i4, ref int i5, ref int i6,
            ref int prev, ref int next, ref double x, ref double y, ref double z, ref double station)
        {
            Node n = NodeOf(node);
            if (n == null)
            {
                return 1;
            }
            i1 = n.Ints[0];
            i2 = n.Ints[1];
            i3 = n.Ints[2];
            i4 = n.Ints[3];
            i5 = n.Ints[4];
            i6 = n.Ints[5];
            prev = n.Prev;
            next = n.Next;
            x = n.X;
            y = n.Y;
            z = n.Z;
            station = n.Station;
            return 0;
        }

        /// <summary>
        /// Re-stations every node: the first gets startStation, the others the running length after it.
        /// </summary>
        public static int TM_StationPolyseg(double startStation, int ps, ref double firstStation)
        {
            Polyseg p = PolysegOf(ps);
            if (p == null || p.First == 0)
            {
                return (int)ReturnCode.Failed;
            }
            p.StartStation = startStation;
            Restation(p);
            firstStation = Ctx.Nodes[p.First].Station;
            return (int)ReturnCode.NormalReturn;
        }

        /// <summary>
        /// Rewrites the polyseg as chords: each arc (opts[3]), spiral (opts[4]) and parabola (opts[5]) becomes
        /// that many lines; the new nodes keep their stations along the curve.
        /// </summary>
        public static int TM_LinearizePolyseg(int[] opts, int unused, int ps)
        {
            Polyseg p = PolysegOf(ps);
            if (p == null)
            {
                return 1;
            }
            for (int handle = p.First; handle != 0 && Ctx.Nodes[handle].Next != 0;)
            {
                Node node = Ctx.Nodes[handle];
                int next = node.Next;
                int count = node.SegType == 3 ? opts[3] : node.SegType == 4 ? opts[4] : node.SegType == 5 ? opts[5] : 1;
                if (node.SegType != 2 && count > 1)
                {
                    double length = SegmentLength(node);
                    double az = SegmentAzimuth(node, false);
                    Node end = Ctx.Nodes[next];
                    int after = handle;
                    Node curve = new Node().CopySegmentFrom(node);
                    for (int i = 1; i < count; i++)
                    {
                        double f = (double)i / count;
                        double x, y;
                        if (curve.SegType == 3)
                        {
                            double radius = Math.Sqrt((node.X - curve.Cx) * (node.X - curve.Cx) + (node.Y - curve.Cy) * (node.Y - curve.Cy));
                            double bearing = (Azimuth(curve.Cx, curve.Cy, node.X, node.Y) + curve.Lr * f * length / radius * 180.0 / Math.PI) * Math.PI / 180.0;
                            x = curve.Cx + radius * Math.Sin(bearing);
                            y = curve.Cy + radius * Math.Cos(bearing);
                        }
                        else if (curve.SegType == 4)
                        {
                            SpiralPoint(node.X, node.Y, az, Curvature(curve.R1), Curvature(curve.R2), curve.Lc, curve.Lr, f * curve.Lc, out x, out y, out _);
                        }
                        else
                        {
                            x = (1 - f) * (1 - f) * node.X + 2 * (1 - f) * f * curve.Px + f * f * end.X;
                            y = (1 - f) * (1 - f) * node.Y + 2 * (1 - f) * f * curve.Py + f * f * end.Y;
                        }
                        after = InsertNode(ps, after, x, y, node.Z);
                        Ctx.Nodes[after].Station = p.IsProfile ? x : node.Station + f * length;
                    }
                    node.SegType = 2;
                }
                handle = next;
            }
            if (p.IsProfile)
            {
                Restation(p);
            }
            return 0;
        }

        private static double Curvature(double radius) => radius == 0.0 ? 0.0 : 1.0 / radius;

        /// <summary>
        /// The point and azimuth at a running station along a plan polyseg, and the node its segment starts
        /// at; before the first node and past the last along the tangent there. False for an empty polyseg.
        /// </summary>
        private static bool PointAt(Polyseg p, double station, out double x, out double y, out double az, out Node node)
        {
            x = y = az = 0.0;
            node = NodeOf(p.First);
            if (node == null || node.Next == 0)
            {
                x = node?.X ?? 0.0;
                y = node?.Y ?? 0.0;
                return node != null;
            }
            while (Ctx.Nodes[node.Next].Next != 0 && station > Ctx.Nodes[node.Next].Station)
            {
                node = Ctx.Nodes[node.Next];
            }
            double s = station - node.Station, length = SegmentLength(node);
            if (s < 0.0 || s > length || node.SegType == 2)
            {
                // on a line, or before the first node or past the last along the tangent there
                bool past = s > length;
                Node from = past ? Ctx.Nodes[node.Next] : node;
                az = SegmentAzimuth(node, past);
                x = from.X + (past ? s - length : s) * Math.Sin(az * Math.PI / 180.0);
                y = from.Y + (past ? s - length : s) * Math.Cos(az * Math.PI / 180.0);
                return true;
            }
            if (node.SegType == 3)
            {
                double radius = Math.Sqrt((node.X - node.Cx) * (node.X - node.Cx) + (node.Y - node.Cy) * (node.Y - node.Cy));
                double bearing = Azimuth(node.Cx, node.Cy, node.X, node.Y) + node.Lr * s / radius * 180.0 / Math.PI;
                x = node.Cx + radius * Math.Sin(bearing * Math.PI / 180.0);
                y = node.Cy + radius * Math.Cos(bearing * Math.PI / 180.0);
                az = NLMath.Mod360(bearing + 90.0 * node.Lr);
                return true;
            }
            SpiralPoint(node.X, node.Y, SegmentAzimuth(node, false), Curvature(node.R1), Curvature(node.R2), node.Lc, node.Lr, s, out x, out y, out az);
            az = NLMath.Mod360(az);
            return true;
        }

        /// <summary>
        /// The point at a running length along a plan polyseg (past its ends along their tangents), the
        /// 1-based segment and the length into it, and the unit normal to the right of the direction there
        /// (the direction of positive offsets). 0 when found.
        /// </summary>
        public static int TM_LocateStationOnPolyseg(int ps, double length, ref int seg, ref P3EngVcAPIContants.tmPOINT3D pt, ref double d, ref double nx, ref double ny)
        {
            Polyseg p = PolysegOf(ps);
            if (p == null || p.IsProfile || !PointAt(p, length, out double x, out double y, out double az, out Node node))
            {
                return 1;
            }
            seg = 1;
            for (Node n = NodeOf(p.First); n != node; n = NodeOf(n.Next))
            {
                seg++;
            }
            pt.x = x;
            pt.y = y;
            pt.z = node.Z;
            d = length - node.Station;
            nx = Math.Cos(az * Math.PI / 180.0);
            ny = -Math.Sin(az * Math.PI / 180.0);
            return 0;
        }

        /// <summary>Inserts the point after the node after (0 = first); newNode is its handle; 0 when done.</summary>
        public static int TM_InsertPointPolyseg(double x, double y, double z, int ps, int after, int i1, int i2, int i3, int i4, int i5, int i6,
            string code, ref int newNode, ref int err)
        {
            newNode = InsertNode(ps, after, x, y, z);
            err = newNode == 0 ? 3 : 0;
            return err;
        }

        /// <summary>
        /// A new polyseg of the nodes moved square to their segments by the offset (positive to the right of
        /// the direction of travel; at an inner node along the bisector, so that the moved segments meet);
        /// every node's xref is the node it came from. The segments are taken as lines. 0 when done.
        /// </summary>
        public static int TM_OffsetPolyseg(int src, double offset, ref int dst)
        {
            Polyseg from = PolysegOf(src);
            int ps = from == null || from.First == 0 ? 0 : NewPolyseg(from.IsProfile);
            if (ps == 0)
            {
                return 1;
            }
            int after = 0;
            for (int handle = from.First; handle != 0; handle = Ctx.Nodes[handle].Next)
            {
                Node node = Ctx.Nodes[handle], prev = NodeOf(node.Prev), next = NodeOf(node.Next);
                RightNormal(prev ?? node, prev == null ? next ?? node : node, out double inX, out double inY);
                RightNormal(next == null ? prev ?? node : node, next ?? node, out double outX, out double outY);
                double scale = 1.0 + inX * outX + inY * outY;
                scale = scale < 1e-9 ? 0.0 : offset / scale;
                after = InsertNode(ps, after, node.X + (inX + outX) * scale, node.Y + (inY + outY) * scale, node.Z);
                Ctx.Nodes[after].Xref = handle;
            }
            dst = ps;
            return 0;
        }

        /// <summary>The unit normal to the right of the line from a to b (0, 0 when they meet).</summary>
        private static void RightNormal(Node a, Node b, out double nx, out double ny)
        {
            double length = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
            nx = length > 0.0 ? (b.Y - a.Y) / length : 0.0;
            ny = length > 0.0 ? -(b.X - a.X) / length : 0.0;
        }

        /// <summary>The node's point and its name (the stand-in's nodes have none: an empty name).</summary>
        public static void TM_GetPointPolyseg(int ps, int node, int size, ref double x, ref double y, ref double z,
            ref int i1, ref int i2, ref int i3, ref int i4, ref int i5, ref int i6, byte[] name)
        {
            Node n = NodeOf(node);
            if (n == null || n.Polyseg != ps)
            {
                return;
            }
            x = n.X;
            y = n.Y;
            z = n.Z;
            PutName("", name);
        }

        public static void TMO_MarshalPolysegHeader(int ps, out PolysegAPIConstants.POLYSEG_HEADER h)
        {
            Polyseg p = PolysegOf(ps);
            h = new PolysegAPIConstants.POLYSEG_HEADER();
            if (p != null)
            {
                h.first = p.First;
                h.last = p.Last;
                h.n = p.Count;
            }
        }

        /// <summary>A snapshot of the node; an empty one for node 0 or an unknown node.</summary>
        public static void TMO_MarshalPolysegNode(int node, out PolysegAPIConstants.POLYSEG_NODE n)
        {
            n = SnapshotOf(node) ?? new PolysegAPIConstants.POLYSEG_NODE();
        }

        private static PolysegAPIConstants.POLYSEG_NODE SnapshotOf(int handle)
        {
            Node node = NodeOf(handle);
            if (node == null)
            {
                return null;
            }
            return new PolysegAPIConstants.POLYSEG_NODE
            {
                station = node.Station,
                point = new DPT3D { x = node.X, y = node.Y, z = node.Z },
                prev = node.Prev,
                next = node.Next,
                xref = new IntPtr(node.Xref),
            };
        }

        /// <summary>Inserts a node after the node after (0 on an empty polyseg); rc is 0 when done.</summary>
        public static void PSEG_InsertNodePolyseg(int ps, int after, int unused, ref DPT3D pt, ref int rc)
        {
            rc = InsertNode(ps, after, pt.x, pt.y, pt.z) == 0 ? 3 : 0;
        }

        /// <summary>Appends a point after the node after, joined by a line; null with err 3 when that fails.</summary>
        public static PolysegAPIConstants.POLYSEG_NODE PSEG_InsertPointPolyseg(int ps, int after, ref DPT3D pt, int i1, int i2, int i3, int i4, int i5,
            string code, ref int err)
        {
            int node = InsertNode(ps, after, pt.x, pt.y, pt.z);
            err = node == 0 ? 3 : 0;
            return SnapshotOf(node);
        }

        /// <summary>Appends the end point of an arc around center from the node after, turning in direction dir.</summary>
        public static PolysegAPIConstants.POLYSEG_NODE PSEG_InsertArcPolyseg(int unused, int ps, int after, ref DPT3D center, ref DPT3D end, int dir,
            int i1, int i2, int i3, int i4, int i5, string code, ref int err)
        {
            Node start = NodeOf(after);
            int node = start == null || dir == 0 ? 0 : InsertNode(ps, after, end.x, end.y, end.z);
            err = node == 0 ? 3 : 0;
            if (node == 0)
            {
                return null;
            }
            start.SegType = 3;
            start.Lr = dir;
            start.Cx = center.x;
            start.Cy = center.y;
            start.R1 = start.R2 = Math.Sqrt((start.X - center.x) * (start.X - center.x) + (start.Y - center.y) * (start.Y - center.y));
            start.Lc = SegmentLength(start);
            Restation(PolysegOf(ps));
            return SnapshotOf(node);
        }

        /// <summary>Makes the segment from startNode a spiral (type 4) with its PI, radii (0 = tangent) and length.</summary>
        public static void PSEG_FormSegmentPolyseg(int ps, int startNode, int type, int dir, int unused, ref DPT3D pi, ref double r1, ref double r2,
            ref double len, ref int err)
        {
            Node node = NodeOf(startNode);
            if (node == null || node.Polyseg != ps || node.Next == 0 || type != 4)
            {
                err = 3;
                return;
            }
            node.SegType = 4;
            node.Lr = dir;
            node.Px = pi.x;
            node.Py = pi.y;
            node.R1 = r1;
            node.R2 = r2;
            node.Lc = len;
            Restation(PolysegOf(ps));
            err = 0;
        }

        /// <summary>The segment from the node to the next; segType 1 when there is none.</summary>
        public static void PSEG_GetSegmentPolyseg(int ps, int node, out PolysegAPIConstants.POLYSEG_SEGMENT s)
        {
            s = new PolysegAPIConstants.POLYSEG_SEGMENT { segType = 1 };
            Node n = NodeOf(node);
            Node next = n == null ? null : NodeOf(n.Next);
            if (next == null)
            {
                return;
            }
            s.segType = n.SegType;
            s.pt1 = new DPT2D { x = n.X, y = n.Y };
            s.pt2 = new DPT2D { x = next.X, y = next.Y };
            s.lr = n.Lr;
            s.lc = SegmentLength(n);
            s.r1 = n.SegType == 2 ? 0.0 : n.R1;
            s.r2 = n.SegType == 2 ? 0.0 : n.R2;
        }

        /// <summary>
        /// The tangent azimuth at the node: dir +1 looking ahead (the start of the segment leaving it), -1 looking
        /// back (the end of the segment arriving, turned round). Left as it is where there is no such segment.
        /// </summary>
        public static void PSEG_AzimuthRateOfPolyseg(int ps, int node, int dir, ref double az, ref double rate, ref double x)
        {
            Node n = NodeOf(node);
            if (n == null)
            {
                return;
            }
            if (dir > 0 && n.Next != 0)
            {
                az = SegmentAzimuth(n, false);
                rate = 0.0;
            }
            else if (dir < 0 && n.Prev != 0)
            {
                az = NLMath.Mod360(SegmentAzimuth(Ctx.Nodes[n.Prev], true) + 180.0);
                rate = 0.0;
            }
        }
    }
}
