// Stand-in for the maker's native road engine (P3EngVcAPI): the template editor (TE_) and its template
// files. The editor has one session at a time on a road's template (P3EngVcAPI.Templates.cs):
// TE_TemplateEditor2 opens one of the road's templates, TE_TemplateEditor1 starts a new one at a station,
// which joins the road's templates at its first change (name, nodes, slopes, import); TE_DeleteTemplate
// takes the template out of the road (the session goes on with a new one at its station); TE_Dispose ends
// the session. The TE_ calls take meters (stations are running lengths) and, when the session starts, the
// file's unit (an int of TMFormatUnits.LinearType) that turns them into TM units; the user's unit is not
// used. TE_InsertNode gives a node as the step from the node before it on its side (offset away from the
// alignment, elevation): the nodes after it keep their steps. Cut and fill tie slopes are rise over run
// away from the alignment, -9999 for none.
//
// A template file, <name><TE_m_templateFileExt()> in the folder given, holds one template in meters, in
// UTF-8 text, one item a line, its fields separated by tabs, numbers invariant:
//   P3ENG-STANDIN-ROD 1                          (the first line)
//   name      <name>
//   station   <station it was exported at>       (not read: an import keeps the editor's station)
//   left      <offset>  <elevation>  <name>      (a node of the left side from the centre line, outward in order)
//   right     <offset>  <elevation>  <name>      (a node of the right side)
//   cut       <left slope>  <right slope>
//   fill      <left slope>  <right slope>
// Blank lines are skipped. Any other line, a bad number, a negative offset or one less than the node's
// before make the file malformed: the import then fails and changes nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Brimeto.SCS900.Data.ProData
{
    public static partial class P3EngVcAPI
    {
        private const string RodMagic = "P3ENG-STANDIN-ROD 1";

        /// <summary>The template editor's session: the road, the template and the file's unit.</summary>
        internal class TemplateSession
        {
            public int Road;
            public Template Template;
            public TMFormatUnits.LinearType Unit;
        }

        public static string TE_m_templateFileExt()
        {
            return ".rod";
        }

        /// <summary>Mode 2: the index of the road's template at the station (meters); mode 5: of the last one at or before it. -1 for none.</summary>
        public static int TE_FinishedGradeTemplateExists(int road, int hal, double station, int mode, int fileUnit, int userUnit)
        {
            double length = TpUnitsApi.MetersToTpUnits(station, (TMFormatUnits.LinearType)fileUnit);
            return TemplatesOf(road)?.FindLastIndex(t => mode == 2 ? Math.Abs(t.Station - length) < 1e-6 : t.Station <= length + 1e-6) ?? -1;
        }

        /// <summary>Opens the road's template of that index (station order); no session when there is none.</summary>
        public static void TE_TemplateEditor2(int road, int hal, int templateId, int fileUnit, int userUnit)
        {
            Template t = TemplateOf(road, templateId);
            Ctx.Editor = t == null ? null : new TemplateSession { Road = road, Template = t, Unit = (TMFormatUnits.LinearType)fileUnit };
        }

        /// <summary>Starts a new template of the road at the station (meters); no session when there is no road.</summary>
        public static void TE_TemplateEditor1(int road, int hal, double station, string name, int fileUnit, int userUnit)
        {
            TMFormatUnits.LinearType unit = (TMFormatUnits.LinearType)fileUnit;
            Ctx.Editor = RoadOf(road) == null ? null : new TemplateSession
            {
                Road = road, Unit = unit, Template = new Template { Station = TpUnitsApi.MetersToTpUnits(station, unit), Name = name ?? "" },
            };
        }

        public static void TE_Dispose()
        {
            if (s_current != null)
            {
                s_current.Editor = null;
            }
        }

        /// <summary>The session's template, put among the road's templates when it is not yet; null without a session.</summary>
        private static Template EditedTemplate()
        {
            TemplateSession e = Ctx.Editor;
            Road r = RoadOf(e?.Road ?? -1);
            if (r == null)
            {
                return null;
            }
            if (!r.Templates.Contains(e.Template))
            {
                r.Templates.Add(e.Template);
            }
            return e.Template;
        }

        public static string TE_TemplateName()
        {
            return Ctx.Editor?.Template.Name ?? "";
        }

        public static void TE_UpdateName(string name)
        {
            Template t = EditedTemplate();
            if (t != null)
            {
                t.Name = name ?? "";
            }
        }

        public static void TE_DeleteTemplate()
        {
            TemplateSession e = Ctx.Editor;
            if (e != null)
            {
                RoadOf(e.Road)?.Templates.Remove(e.Template);
                e.Template = new Template { Station = e.Template.Station };
            }
        }

        /// <summary>Clears the nodes of both sides.</summary>
        public static void TE_DeleteNodes()
        {
            Template t = EditedTemplate();
            t?.Nodes[0].Clear();
            t?.Nodes[1].Clear();
        }

        /// <summary>Inserts a node at the index of the side (-1 or past the last: after the last), its offset and elevation in meters from the node before.</summary>
        public static void TE_InsertNode(int side, int index, double dOffset, double dElev, string name)
        {
            Template t = side == 0 || side == 1 ? EditedTemplate() : null;
            if (t == null)
            {
                return;
            }
            List<TemplateNode> nodes = t.Nodes[side];
            TMFormatUnits.LinearType unit = Ctx.Editor.Unit;
            double offset = TpUnitsApi.MetersToTpUnits(dOffset, unit), elevation = TpUnitsApi.MetersToTpUnits(dElev, unit);
            int at = index < 0 || index > nodes.Count ? nodes.Count : index;
            for (int i = at; i < nodes.Count; i++)
            {
                nodes[i].Offset += offset;
                nodes[i].Elevation += elevation;
            }
            TemplateNode before = at == 0 ? new TemplateNode() : nodes[at - 1];
            nodes.Insert(at, new TemplateNode { Offset = before.Offset + offset, Elevation = before.Elevation + elevation, Name = name ?? "" });
        }

        public static void TE_SaveCutTieSlopes(double cutLeft, double cutRight, double fillLeft, double fillRight)
        {
            Template t = EditedTemplate();
            if (t != null)
            {
                SetTieSlope(t, 0, 1, cutLeft);
                SetTieSlope(t, 1, 1, cutRight);
                SetTieSlope(t, 0, 2, fillLeft);
                SetTieSlope(t, 1, 2, fillRight);
            }
        }

        /// <summary>Sets the slope of the side's first shape of the use (1 cut, 2 fill): adds one, or takes it out for no slope.</summary>
        private static void SetTieSlope(Template t, int side, int use, double slope)
        {
            Shape shape = t.Shapes[side].Find(s => s.Use == use);
            if (slope == NoSlope)
            {
                t.Shapes[side].Remove(shape);
            }
            else if (shape != null)
            {
                shape.Slope = slope;
            }
            else
            {
                t.Shapes[side].Add(new Shape { Use = use, Name = use == 1 ? "Cut" : "Fill", Slope = slope });
            }
        }

        private static double TieSlope(Template t, int side, int use)
        {
            return t.Shapes[side].Find(s => s.Use == use)?.Slope ?? NoSlope;
        }

        /// <summary>Writes the session's template to dir/name + extension (see the top of the file); false without a session or when it cannot be written.</summary>
        public static bool TE_ExportTemplate(string name, string dir, double startStation)
        {
            TemplateSession e = Ctx.Editor;
            if (e == null)
            {
                return false;
            }
            string M(double value) => TpUnitsApi.TpUnitsToMeters(value, e.Unit).ToString("R", CultureInfo.InvariantCulture);
            Template t = e.Template;
            StringBuilder sb = new StringBuilder(RodMagic + "\n");
            sb.Append($"name\t{t.Name}\nstation\t{startStation.ToString("R", CultureInfo.InvariantCulture)}\n");
            for (int side = 0; side < 2; side++)
            {
                t.Nodes[side].ForEach(n => sb.Append($"{(side == 0 ? "left" : "right")}\t{M(n.Offset)}\t{M(n.Elevation)}\t{n.Name}\n"));
            }
            sb.Append(FormattableString.Invariant($"cut\t{TieSlope(t, 0, 1):R}\t{TieSlope(t, 1, 1):R}\nfill\t{TieSlope(t, 0, 2):R}\t{TieSlope(t, 1, 2):R}\n"));
            try
            {
                File.WriteAllText(Path.Combine(dir ?? "", name + TE_m_templateFileExt()), sb.ToString());
                return true;
            }
            catch (Exception x) when (x is IOException || x is UnauthorizedAccessException || x is ArgumentException || x is NotSupportedException)
            {
                return false;
            }
        }

        /// <summary>Reads dir/name + extension into the session's template (see the top of the file); false, nothing changed, when it is missing or malformed.</summary>
        public static bool TE_ImportTemplate(string name, string dir)
        {
            TemplateSession e = Ctx.Editor;
            string[] lines;
            try
            {
                lines = File.ReadAllLines(Path.Combine(dir ?? "", name + TE_m_templateFileExt()));
            }
            catch (Exception x) when (x is IOException || x is UnauthorizedAccessException || x is ArgumentException || x is NotSupportedException)
            {
                return false;
            }
            if (e == null || lines.Length == 0 || lines[0] != RodMagic)
            {
                return false;
            }
            string read = null;
            List<TemplateNode>[] nodes = { new List<TemplateNode>(), new List<TemplateNode>() };
            double[] cut = { NoSlope, NoSlope }, fill = { NoSlope, NoSlope }, outmost = { 0.0, 0.0 };
            foreach (string line in lines.Skip(1).Where(l => l.Trim().Length > 0))
            {
                string[] f = line.Split('\t');
                bool Numbers(int count, out double[] values)
                {
                    values = new double[count];
                    for (int i = 0; i < count; i++)
                    {
                        if (f.Length <= i + 1 || !double.TryParse(f[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                int side = f[0] == "left" ? 0 : f[0] == "right" ? 1 : -1;
                double[] v;
                if (f[0] == "name" && f.Length == 2)
                {
                    read = f[1];
                }
                else if (f[0] == "station" && f.Length == 2 && Numbers(1, out v))
                {
                }
                else if (side >= 0 && f.Length == 4 && Numbers(2, out v) && v[0] >= outmost[side])
                {
                    outmost[side] = v[0];
                    nodes[side].Add(new TemplateNode { Offset = TpUnitsApi.MetersToTpUnits(v[0], e.Unit), Elevation = TpUnitsApi.MetersToTpUnits(v[1], e.Unit), Name = f[3] });
                }
                else if ((f[0] == "cut" || f[0] == "fill") && f.Length == 3 && Numbers(2, out v))
                {
                    Array.Copy(v, f[0] == "cut" ? cut : fill, 2);
                }
                else
                {
                    return false;
                }
            }
            Template t = EditedTemplate();
            t.Name = read ?? t.Name;
            t.Nodes = nodes;
            TE_SaveCutTieSlopes(cut[0], cut[1], fill[0], fill[1]);
            return true;
        }
    }
}
