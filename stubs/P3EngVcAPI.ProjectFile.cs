// Stand-in for the maker's native road engine (P3EngVcAPI): the project (.pro) file, in the stand-in's
// own plain format. TMO_SaveProToFile writes the current context to it, TM_ReadProject reads it back
// into the current context (the polysegs, being transient, are not in it).
//
// Bytes 0-63: the magic line "P3ENG-STANDIN-PRO 1", padded with spaces to a newline at byte 63.
// Bytes 64-83: five little-endian Int32 that size the next context (TpContext reads them): 0, the
// maximum object count, the maximum polyseg count, 0, the maximum cross-section count.
// Then a newline and UTF-8 text, one item a line, its fields separated by tabs; numbers are invariant
// ("R"), names are their bytes with '%', tab, newline and bytes outside 0x20-0x7e written as %XX:
//   units      <code 0 feet, 1 meters>  <g: 3 ints>  <t: 3 ints>  <TM_GetUnits value>
//   factor     <code>  <meters per unit>  <lateral>  <vertical>
//   cogo       <angle tolerance>  <mode from format direction azimuthZero precision uc>
//   xsettings  <spacing width rod height slope>  <option>
//   layer      <name>                         (the layers in index order)
//   curlayer   <name>
//   intvar     <name>  <value>
//   strvar     <name>  <type>  <value>
//   record     <id>  <kind>  <layer>  <profile 0|1>  <color>  <direction>  <start station>  <angle>  <name>
//   cp         <x>  <y>  <curve type>  <7 asked parameters>          (a control point of the record above)
//   node       <x y z>  <segType lr lc r1 r2 cx cy px py>             (a node of the record above)
//   hal        <index>  <start station>  <record>  <name>
//   equation   <back station>  <ahead station>  <direction>          (a station equation of the HAL above, in order)
//   val        <index>  <record>  <flags>  <name>
//   road       <index>  <hal>  <r2 r3 r4 r5>  <name>  <description>
//   roadway    <hal>  <val>  <3 ints>  <name>                        (of the road above)
//   template   <station>  <name>                                     (of the road above)
//   tnode      <side>  <offset>  <elevation>  <name>                 (a node of the template above, side 0 left, 1 right)
//   shape      <side>  <use>  <slope>  <name>                        (a shape of the template above)
//   spoint     <x>  <y>  <name>                                      (a point of the shape above)
//   xsection   <hal>  <station>  <zone>  <width>  <rod>  <HAL record>
// Only the records that a HAL or VAL uses are written; record ids and table indexes are kept. Station
// equations are in TM units; how they split a HAL into zones is told in P3EngVcAPI.Alignments.cs.
// Templates are told in P3EngVcAPI.Templates.cs; a shape gets a new id when read. The stand-in keeps no
// cross-section designs and no surfaces, so the file holds none.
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
        private const string ProMagic = "P3ENG-STANDIN-PRO 1";

        /// <summary>Writes the current context to dir/design/fileName; 0 when done.</summary>
        public static int TMO_SaveProToFile(string dir, string design, string fileName, string extra)
        {
            try
            {
                string path = Path.Combine(dir ?? "", design ?? "", fileName);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                using (FileStream fs = File.Create(path))
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    bw.Write(Encoding.ASCII.GetBytes(ProMagic.PadRight(63) + "\n"));
                    foreach (int value in new[] { 0, Ctx.MaxObjects, Ctx.MaxPolysegs, 0, Ctx.MaxXsections })
                    {
                        bw.Write(value);
                    }
                    bw.Write(Encoding.UTF8.GetBytes("\n" + ProjectText()));
                }
                return 0;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return 1;
            }
        }

        /// <summary>Reads a project file (path: NUL-ended bytes) into the current context; 0 when done.</summary>
        public static int TM_ReadProject(byte[] path, ref int project)
        {
            int length = Array.IndexOf(path, (byte)0);
            string fileName = Encoding.Default.GetString(path, 0, length < 0 ? path.Length : length);
            byte[] bytes;
            try
            {
                bytes = File.ReadAllBytes(fileName);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return 1;
            }
            if (bytes.Length < 84 || Encoding.ASCII.GetString(bytes, 0, ProMagic.Length) != ProMagic)
            {
                return 2;
            }
            Context read = new Context();
            try
            {
                ReadProjectText(Encoding.UTF8.GetString(bytes, 84, bytes.Length - 84), read);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is NullReferenceException || e is KeyNotFoundException)
            {
                return 3;
            }
            Context c = Ctx;
            c.ProjectUnits = read.ProjectUnits;
            c.G = read.G;
            c.T = read.T;
            c.Units = read.Units;
            c.Factors = read.Factors;
            c.AngleTolerance = read.AngleTolerance;
            c.Cogo = read.Cogo;
            c.XSettings = read.XSettings;
            c.XOption = read.XOption;
            c.Layers = read.Layers;
            c.CurrentLayer = read.CurrentLayer;
            c.IntVars = read.IntVars;
            c.StringVars = read.StringVars;
            c.Records = read.Records;
            c.NextRecord = read.Records.Count == 0 ? 1 : read.Records.Keys.Max() + 1;
            c.Hals = read.Hals;
            c.Vals = read.Vals;
            c.Roads = read.Roads;
            c.Xsections = read.Xsections;
            c.XsectionsOpen = false;
            project = c.Id;
            return 0;
        }

        private static string Num(double value) => value.ToString("R", CultureInfo.InvariantCulture);

        private static string Nums(IEnumerable<double> values) => string.Join(" ", values.Select(Num));

        private static string Ints(IEnumerable<int> values) => string.Join(" ", values);

        private static string Escape(string name)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in name)
            {
                sb.Append(c < 0x20 || c > 0x7e || c == '%' ? $"%{(int)c:X2}" : c.ToString());
            }
            return sb.ToString();
        }

        private static string Unescape(string text)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '%')
                {
                    sb.Append((char)int.Parse(text.Substring(i + 1, 2), NumberStyles.HexNumber));
                    i += 2;
                }
                else
                {
                    sb.Append(text[i]);
                }
            }
            return sb.ToString();
        }

        private static string ProjectText()
        {
            Context c = Ctx;
            StringBuilder sb = new StringBuilder();
            void Line(params object[] fields) => sb.Append(string.Join("\t", fields)).Append('\n');

            Line("units", c.ProjectUnits, Ints(c.G), Ints(c.T), c.Units);
            foreach (KeyValuePair<int, double[]> factor in c.Factors)
            {
                Line("factor", factor.Key, Num(factor.Value[0]), Num(factor.Value[1]), Num(factor.Value[2]));
            }
            Line("cogo", Num(c.AngleTolerance), Ints(c.Cogo));
            Line("xsettings", Nums(c.XSettings), c.XOption);
            c.Layers.ForEach(layer => Line("layer", Escape(layer)));
            Line("curlayer", Escape(c.CurrentLayer));
            foreach (KeyValuePair<string, int> intVar in c.IntVars)
            {
                Line("intvar", Escape(intVar.Key), intVar.Value);
            }
            foreach (KeyValuePair<string, KeyValuePair<int, string>> stringVar in c.StringVars)
            {
                Line("strvar", Escape(stringVar.Key), stringVar.Value.Key, Escape(stringVar.Value.Value));
            }
            HashSet<int> used = new HashSet<int>(c.Hals.Where(h => h != null).Select(h => h.Rec).Concat(c.Vals.Where(v => v != null).Select(v => v.Rec)));
            foreach (int id in used.Where(c.Records.ContainsKey).OrderBy(id => id))
            {
                Record r = c.Records[id];
                Line("record", id, r.Kind, r.Layer, r.Profile, r.Color, (int)r.Direction, Num(r.StartStation), Num(r.Angle), Escape(r.Name));
                r.Cps.ForEach(cp => Line("cp", Num(cp.X), Num(cp.Y), cp.CurveType, Nums(cp.Requested)));
                r.Geometry?.ForEach(n => Line("node", Nums(new[] { n.X, n.Y, n.Z }), $"{n.SegType} {n.Lr} " + Nums(new[] { n.Lc, n.R1, n.R2, n.Cx, n.Cy, n.Px, n.Py })));
            }
            for (int i = 0; i < c.Hals.Count; i++)
            {
                if (c.Hals[i] != null)
                {
                    Line("hal", i, Num(c.Hals[i].StartStation), c.Hals[i].Rec, Escape(c.Hals[i].Name));
                    c.Hals[i].Equations.ForEach(e => Line("equation", Num(e.Back), Num(e.Ahead), e.Dir));
                }
            }
            for (int i = 0; i < c.Vals.Count; i++)
            {
                if (c.Vals[i] != null)
                {
                    Line("val", i, c.Vals[i].Rec, c.Vals[i].Flags, Escape(c.Vals[i].Name));
                }
            }
            for (int i = 0; i < c.Roads.Count; i++)
            {
                Road road = c.Roads[i];
                Line("road", i, road.Hal, Ints(road.R), Escape(road.Name), Escape(road.Description));
                road.Roadways.ForEach(w => Line("roadway", w.Hal, w.Val, Ints(w.Ints), Escape(w.Name)));
                foreach (Template t in road.Templates)
                {
                    Line("template", Num(t.Station), Escape(t.Name));
                    for (int side = 0; side < 2; side++)
                    {
                        t.Nodes[side].ForEach(n => Line("tnode", side, Num(n.Offset), Num(n.Elevation), Escape(n.Name)));
                        foreach (Shape shape in t.Shapes[side])
                        {
                            Line("shape", side, shape.Use, Num(shape.Slope), Escape(shape.Name));
                            shape.Points.ForEach(p => Line("spoint", Num(p.Offset), Num(p.Elevation), Escape(p.Name)));
                        }
                    }
                }
            }
            c.Xsections.ForEach(x => Line("xsection", x.Hal, Num(x.Station), x.Zone, Num(x.Width), Num(x.Rod), x.HalRec));
            return sb.ToString();
        }

        private static void ReadProjectText(string text, Context c)
        {
            double D(string s) => double.Parse(s, CultureInfo.InvariantCulture);
            double[] Ds(string s) => s.Split(' ').Select(D).ToArray();
            int[] Is(string s) => s.Split(' ').Select(int.Parse).ToArray();
            void Put<T>(List<T> list, int index, T item) where T : class
            {
                while (list.Count <= index)
                {
                    list.Add(null);
                }
                list[index] = item;
            }

            c.Layers.Clear();
            c.Factors.Clear();
            Record record = null;
            Hal hal = null;
            Road road = null;
            Template template = null;
            Shape shape = null;
            foreach (string line in text.Split('\n'))
            {
                string[] f = line.Split('\t');
                switch (f[0])
                {
                    case "units":
                        c.ProjectUnits = int.Parse(f[1]);
                        c.G = Is(f[2]);
                        c.T = Is(f[3]);
                        c.Units = int.Parse(f[4]);
                        break;
                    case "factor":
                        c.Factors[int.Parse(f[1])] = new[] { D(f[2]), D(f[3]), D(f[4]) };
                        break;
                    case "cogo":
                        c.AngleTolerance = D(f[1]);
                        c.Cogo = Is(f[2]);
                        break;
                    case "xsettings":
                        c.XSettings = Ds(f[1]);
                        c.XOption = int.Parse(f[2]);
                        break;
                    case "layer":
                        c.Layers.Add(Unescape(f[1]));
                        break;
                    case "curlayer":
                        c.CurrentLayer = Unescape(f[1]);
                        break;
                    case "intvar":
                        c.IntVars[Unescape(f[1])] = int.Parse(f[2]);
                        break;
                    case "strvar":
                        c.StringVars[Unescape(f[1])] = new KeyValuePair<int, string>(int.Parse(f[2]), Unescape(f[3]));
                        break;
                    case "record":
                        record = new Record
                        {
                            Kind = int.Parse(f[2]), Layer = int.Parse(f[3]), Profile = int.Parse(f[4]), Color = int.Parse(f[5]),
                            Direction = (P3EngVcAPIContants.tpDIRECTION)int.Parse(f[6]), StartStation = D(f[7]), Angle = D(f[8]), Name = Unescape(f[9]),
                        };
                        c.Records[int.Parse(f[1])] = record;
                        break;
                    case "cp":
                        record.Cps.Add(new ControlPoint { X = D(f[1]), Y = D(f[2]), CurveType = int.Parse(f[3]), Requested = Ds(f[4]) });
                        Refit(record);
                        break;
                    case "node":
                        double[] p = Ds(f[1]);
                        string[] s = f[2].Split(' ');
                        double[] seg = s.Skip(2).Select(D).ToArray();
                        (record.Geometry ??= new List<Node>()).Add(new Node
                        {
                            X = p[0], Y = p[1], Z = p[2], SegType = int.Parse(s[0]), Lr = int.Parse(s[1]),
                            Lc = seg[0], R1 = seg[1], R2 = seg[2], Cx = seg[3], Cy = seg[4], Px = seg[5], Py = seg[6],
                        });
                        break;
                    case "hal":
                        hal = new Hal { StartStation = D(f[2]), Rec = int.Parse(f[3]), Name = Unescape(f[4]) };
                        Put(c.Hals, int.Parse(f[1]), hal);
                        break;
                    case "equation":
                        hal.Equations.Add(new Equation { Back = D(f[1]), Ahead = D(f[2]), Dir = int.Parse(f[3]) });
                        break;
                    case "val":
                        Put(c.Vals, int.Parse(f[1]), new Val { Rec = int.Parse(f[2]), Flags = int.Parse(f[3]), Name = Unescape(f[4]) });
                        break;
                    case "road":
                        road = new Road { Hal = int.Parse(f[2]), R = Is(f[3]), Name = Unescape(f[4]), Description = Unescape(f[5]) };
                        Put(c.Roads, int.Parse(f[1]), road);
                        break;
                    case "roadway":
                        road.Roadways.Add(new Roadway { Hal = int.Parse(f[1]), Val = int.Parse(f[2]), Ints = Is(f[3]), Name = Unescape(f[4]) });
                        break;
                    case "template":
                        template = new Template { Station = D(f[1]), Name = Unescape(f[2]) };
                        road.Templates.Add(template);
                        break;
                    case "tnode":
                        template.Nodes[int.Parse(f[1])].Add(new TemplateNode { Offset = D(f[2]), Elevation = D(f[3]), Name = Unescape(f[4]) });
                        break;
                    case "shape":
                        shape = new Shape { Use = int.Parse(f[2]), Slope = D(f[3]), Name = Unescape(f[4]) };
                        template.Shapes[int.Parse(f[1])].Add(shape);
                        break;
                    case "spoint":
                        shape.Points.Add(new TemplateNode { Offset = D(f[1]), Elevation = D(f[2]), Name = Unescape(f[3]) });
                        break;
                    case "xsection":
                        c.Xsections.Add(new Xsection
                        {
                            Hal = int.Parse(f[1]), Station = D(f[2]), Zone = int.Parse(f[3]), Width = D(f[4]), Rod = D(f[5]), HalRec = int.Parse(f[6]),
                        });
                        break;
                }
            }
        }
    }
}
