// Stand-in for the maker's native road engine (P3EngVcAPI): the read side of a road's templates. A
// template is addressed by (design = road index, roadway, portion, template index); the template index
// counts the road's templates in station order from 0. A template's shapes sit on its left (side 0) and
// right (side 1); the stand-in's templates have a station and a name and no shapes yet, so a template has
// no shapes on either side and there is no shape table to read from. A shape's geometry is a polyseg in
// cross-section coordinates from its hinge (x = offset, y = elevation); a conditional shape holds several
// branches, each starting again at the hinge.
using System;
using System.Collections.Generic;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Data.ProData
{
    public static partial class P3EngVcAPI
    {
        /// <summary>The road's templates in station order, when the roadway exists.</summary>
        private static List<Template> TemplatesOf(int road, int roadway)
        {
            Road r = RoadOf(road);
            if (r == null || roadway < 0 || roadway >= r.Roadways.Count)
            {
                return null;
            }
            List<Template> templates = new List<Template>(r.Templates);
            templates.Sort((a, b) => a.Station.CompareTo(b.Station));
            return templates;
        }

        /// <summary>The template's station, flags, shape counts left and right, and name.</summary>
        public static int TM_GetHeaderTemplate(int design, int roadway, int portion, int template, ref double station, ref int flags, ref int leftCount,
            ref int rightCount, byte[] name)
        {
            List<Template> templates = TemplatesOf(design, roadway);
            if (templates == null || template < 0 || template >= templates.Count)
            {
                return 1;
            }
            station = templates[template].Station;
            flags = 0;
            leftCount = rightCount = 0;
            PutName(templates[template].Name, name);
            return 0;
        }

        /// <summary>The position and shape reference of the template's shape on a side: fails past the side's shape count.</summary>
        public static int TM_GetShapeinTemplate(int design, int roadway, int portion, int template, int side, int index, ref double elev, ref double offset,
            ref double station, ref int shapeTable, ref int shapeIdx, ref int i1, ref int i2, ref int i3, ref int i4, ref int i5, ref int i6, ref int i7,
            ref int i8, ref int i9, ref int i10, ref int i11, ref int i12, ref int i13, ref int i14, ref int i15)
        {
            double templateStation = 0.0;
            int flags = 0, left = 0, right = 0;
            if (TM_GetHeaderTemplate(design, roadway, portion, template, ref templateStation, ref flags, ref left, ref right, null) != 0)
            {
                return 1;
            }
            return index < 0 || index >= (side == 0 ? left : right) ? 1 : 0;
        }

        /// <summary>The header of a shape of the shape table: there is no shape table yet.</summary>
        public static int TM_GetShapeHeader(int shapeTable, int shapeIdx, ref double offset, ref int i4, ref int i5, ref int type, ref int i7, ref int i8,
            ref int i9, ref int active, ref int i11, ref int i12, ref int i13, ref int i14, ref int pointCount, ref int last, byte[] name)
        {
            return 1;
        }

        /// <summary>Fills the polyseg with a shape of the shape table: there is no shape table yet.</summary>
        public static int TM_GetShape(int shapeTable, int shapeIdx, int dstPs, ref double d, ref int i5, ref int i6, ref int k7, ref int i8, ref int i9,
            ref int i10, ref int k11, ref int i12, ref int i13, ref int i14, byte[] buf)
        {
            return 1;
        }

        /// <summary>The template key of a cross-section line's SIT index: the stand-in's cross-sections have no lines.</summary>
        public static int TM_GetSitIndexXdesign(int sitDesign, int sitIndex, int sitSide, ref int design, ref int roadway, ref int portion, ref int template,
            ref int side, ref int shapeIdx)
        {
            return 1;
        }

        /// <summary>
        /// Mode 2: the template exactly at the station; mode 5: the last template at or before it (the one
        /// that extends to it). index is its template index and flag 1 when there is one (0 otherwise).
        /// </summary>
        public static int TM_FindTemplate(double station, int design, int roadway, int portion, int mode, int flags, ref int index, ref int flag)
        {
            List<Template> templates = TemplatesOf(design, roadway);
            flag = 0;
            if (templates == null)
            {
                return 1;
            }
            int found = templates.FindLastIndex(t => mode == 2 ? Math.Abs(t.Station - station) < 1e-6 : t.Station <= station + 1e-6);
            if (found >= 0)
            {
                index = found;
                flag = 1;
            }
            return 0;
        }

        /// <summary>
        /// The shape at the station between the previous template's shape (prevPs, at templStation) and the
        /// current one's (srcPs, at lastStation), node by node in proportion; past the current template, or
        /// when the two differ in nodes, the current one's. Fills dstPs; 0 when done.
        /// </summary>
        public static int TMO_CreateTemplateAtStation(int dstPs, int srcPs, int prevPs, double lastStation, double templStation, double station, ref bool complete)
        {
            Polyseg dst = PolysegOf(dstPs), src = PolysegOf(srcPs), prev = PolysegOf(prevPs);
            complete = false;
            if (dst == null || src == null || prev == null || dst.First != 0)
            {
                return 1;
            }
            double f = Math.Abs(lastStation - templStation) < 1e-9 ? 1.0 : Math.Min(1.0, Math.Max(0.0, (station - templStation) / (lastStation - templStation)));
            if (src.Count != prev.Count)
            {
                f = 1.0;
            }
            int after = 0;
            for (Node a = NodeOf(prev.First), b = NodeOf(src.First); b != null; a = NodeOf(a?.Next ?? 0), b = NodeOf(b.Next))
            {
                Node from = a ?? b;
                after = InsertNode(dstPs, after, from.X + f * (b.X - from.X), from.Y + f * (b.Y - from.Y), b.Z);
            }
            complete = true;
            return 0;
        }

        /// <summary>
        /// The shape polyseg as lists of points in meters from the hinge: a new list starts at every node
        /// back at the hinge (0, 0). False for no polyseg or an empty one.
        /// </summary>
        public static bool TMO_GetTemplateSegments(TMFormatUnits.LinearType u, int shapePs, ref List<List<NLLocation>> segs)
        {
            Polyseg p = PolysegOf(shapePs);
            if (p == null || p.First == 0)
            {
                return false;
            }
            segs = new List<List<NLLocation>>();
            for (Node node = NodeOf(p.First); node != null; node = NodeOf(node.Next))
            {
                if (segs.Count == 0 || (node.X == 0.0 && node.Y == 0.0))
                {
                    segs.Add(new List<NLLocation>());
                }
                segs[segs.Count - 1].Add(new NLLocation(TpUnitsApi.TpUnitsToMeters(node.X, u), TpUnitsApi.TpUnitsToMeters(node.Y, u)));
            }
            return true;
        }
    }
}
