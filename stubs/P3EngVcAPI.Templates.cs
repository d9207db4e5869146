// Stand-in for the maker's native road engine (P3EngVcAPI): a road's templates and their read side. A
// template is addressed by (design = road index, roadway, portion, template index); the template index
// counts the road's templates in station order from 0, and every roadway of the road has the road's
// templates. The template in effect at a station is the last one at or before it (TM_FindTemplate mode 5).
// Lengths are in TM units. A template has a station (a running length), a name and, on its left (side 0)
// and right (side 1):
//  - its nodes, from the centre line outward: each with its offset (>= 0, away from the alignment) and
//    elevation from the centre line point, and a name; the finished-grade surface runs from the centre line
//    through them, and the last one is the side's hinge;
//  - its shapes, in order from the hinge: each with a use (0 a plain shape, 1 cut, 2 fill, 3 conditional), a
//    name, its points from the hinge (x = offset away from the alignment, y = elevation; a point back at
//    (0, 0) starts another branch of a conditional shape) and a slope (rise over run away from the
//    alignment, -9999 for none) on which it runs on from its last point to the ground. The template editor
//    (P3EngVcAPI.TemplateEditor.cs) keeps the cut and fill tie slopes as the side's first cut and fill
//    shape, with no points and the slope.
// The shapes are the engine's shape table: a shape is referred to by (road index, shape id), its id unique in
// the process. Its polyseg (TM_GetShape) runs from the hinge (0, 0) through its points and, when it has a
// slope, on to one unit of run past its last point along the slope.
using System;
using System.Collections.Generic;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Data.ProData
{
    public static partial class P3EngVcAPI
    {
        internal const double NoSlope = -9999.0;

        private static int s_nextShape = 1;

        /// <summary>A node of a template side (from the centre line) or a point of a shape (from its hinge).</summary>
        internal class TemplateNode
        {
            public double Offset;
            public double Elevation;
            public string Name = "";
        }

        /// <summary>A shape of a template side (see the top of the file).</summary>
        internal class Shape
        {
            public int Id = s_nextShape++;
            public int Use;
            public string Name = "";
            public List<TemplateNode> Points = new List<TemplateNode>();
            public double Slope = NoSlope;

            /// <summary>The same shape (same id), its points copied.</summary>
            public Shape Copy() => new Shape
            {
                Id = Id, Use = Use, Name = Name, Slope = Slope,
                Points = Points.ConvertAll(p => new TemplateNode { Offset = p.Offset, Elevation = p.Elevation, Name = p.Name }),
            };
        }

        /// <summary>The road's templates in station order; null for no road.</summary>
        internal static List<Template> TemplatesOf(int road)
        {
            Road r = RoadOf(road);
            if (r == null)
            {
                return null;
            }
            List<Template> templates = new List<Template>(r.Templates);
            templates.Sort((a, b) => a.Station.CompareTo(b.Station));
            return templates;
        }

        /// <summary>The road's templates in station order, when the roadway exists.</summary>
        private static List<Template> TemplatesOf(int road, int roadway)
        {
            Road r = RoadOf(road);
            return r == null || roadway < 0 || roadway >= r.Roadways.Count ? null : TemplatesOf(road);
        }

        /// <summary>The road's template of that index (station order); null for none.</summary>
        internal static Template TemplateOf(int road, int index)
        {
            List<Template> templates = TemplatesOf(road);
            return templates == null || index < 0 || index >= templates.Count ? null : templates[index];
        }

        private static Shape ShapeOf(int road, int id)
        {
            foreach (Template t in RoadOf(road)?.Templates ?? new List<Template>())
            {
                Shape shape = t.Shapes[0].Find(s => s.Id == id) ?? t.Shapes[1].Find(s => s.Id == id);
                if (shape != null)
                {
                    return shape;
                }
            }
            return null;
        }

        /// <summary>The shape's polyseg points from the hinge (see the top of the file).</summary>
        private static List<TemplateNode> PolysegPoints(Shape shape)
        {
            List<TemplateNode> points = new List<TemplateNode> { new TemplateNode() };
            points.AddRange(shape.Points);
            if (shape.Slope != NoSlope)
            {
                TemplateNode last = points[points.Count - 1];
                points.Add(new TemplateNode { Offset = last.Offset + 1.0, Elevation = last.Elevation + shape.Slope });
            }
            return points;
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
            leftCount = templates[template].Shapes[0].Count;
            rightCount = templates[template].Shapes[1].Count;
            PutName(templates[template].Name, name);
            return 0;
        }

        /// <summary>
        /// The template's shape on a side: its hinge's elevation and offset, the template's station, and its shape
        /// reference (the road index and the shape's id); fails past the side's shape count.
        /// </summary>
        public static int TM_GetShapeinTemplate(int design, int roadway, int portion, int template, int side, int index, ref double elev, ref double offset,
            ref double station, ref int shapeTable, ref int shapeIdx, ref int i1, ref int i2, ref int i3, ref int i4, ref int i5, ref int i6, ref int i7,
            ref int i8, ref int i9, ref int i10, ref int i11, ref int i12, ref int i13, ref int i14, ref int i15)
        {
            List<Template> templates = TemplatesOf(design, roadway);
            if (templates == null || template < 0 || template >= templates.Count || side < 0 || side > 1 || index < 0 || index >= templates[template].Shapes[side].Count)
            {
                return 1;
            }
            Template t = templates[template];
            List<TemplateNode> nodes = t.Nodes[side];
            elev = nodes.Count == 0 ? 0.0 : nodes[nodes.Count - 1].Elevation;
            offset = nodes.Count == 0 ? 0.0 : nodes[nodes.Count - 1].Offset;
            station = t.Station;
            shapeTable = design;
            shapeIdx = t.Shapes[side][index].Id;
            return 0;
        }

        /// <summary>The header of a shape of the shape table: its type (use), active (1), its polyseg's point count and its name.</summary>
        public static int TM_GetShapeHeader(int shapeTable, int shapeIdx, ref double offset, ref int i4, ref int i5, ref int type, ref int i7, ref int i8,
            ref int i9, ref int active, ref int i11, ref int i12, ref int i13, ref int i14, ref int pointCount, ref int last, byte[] name)
        {
            Shape shape = ShapeOf(shapeTable, shapeIdx);
            if (shape == null)
            {
                return 1;
            }
            type = shape.Use;
            active = 1;
            pointCount = PolysegPoints(shape).Count;
            PutName(shape.Name, name);
            return 0;
        }

        /// <summary>Fills the empty polyseg with a shape of the shape table (see the top of the file); k7 is its type (use).</summary>
        public static int TM_GetShape(int shapeTable, int shapeIdx, int dstPs, ref double d, ref int i5, ref int i6, ref int k7, ref int i8, ref int i9,
            ref int i10, ref int k11, ref int i12, ref int i13, ref int i14, byte[] buf)
        {
            Shape shape = ShapeOf(shapeTable, shapeIdx);
            Polyseg dst = PolysegOf(dstPs);
            if (shape == null || dst == null || dst.First != 0)
            {
                return 1;
            }
            int after = 0;
            PolysegPoints(shape).ForEach(p => after = InsertNode(dstPs, after, p.Offset, p.Elevation, 0.0));
            k7 = shape.Use;
            return 0;
        }

        /// <summary>The template key of a cross-section line's SIT index: the stand-in's lines are design surfaces, of no shape (SIT index -1).</summary>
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
