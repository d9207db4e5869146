// Stand-in for the maker's native road engine (P3EngVcAPI): the context and its settings. The engine
// keeps one current context in memory (the last one created); every call but TM_ContextCreate and
// TM_ContextDestroy works on it. A context holds the project's settings (units, conversion factors,
// cogo and x-line settings, layers, project variables), the record table of polylines
// (P3EngVcAPI.Records.cs), the transient polysegs (P3EngVcAPI.Polyseg.cs), the HAL, VAL and road tables
// with their roadways, templates and cross-sections (P3EngVcAPI.Alignments.cs, P3EngVcAPI.Templates.cs)
// and the template editor's session (P3EngVcAPI.TemplateEditor.cs); the project file
// (P3EngVcAPI.ProjectFile.cs) holds all of it but the polysegs and the session. Handles and record ids are ints > 0;
// HAL, VAL and road indexes start at 0. Lengths are in the project's unit (TM units), azimuths in
// degrees clockwise from north, names are byte strings up to their NUL.
using System;
using System.Collections.Generic;
using System.Text;

namespace Brimeto.SCS900.Data.ProData
{
    public static partial class P3EngVcAPI
    {
        /// <summary>Everything the engine keeps for one context.</summary>
        internal class Context
        {
            public int Id;
            public int MaxObjects = 10000;
            public int MaxPolysegs = 10000;
            public int MaxXsections = 10000;

            // units: the project's unit code (0 feet, 1 meters, other), its two unknown triples, the
            // conversion factors per code (meters per unit, lateral, vertical) and the TM_GetUnits value
            public int ProjectUnits = 1;
            public int[] G = new int[3];
            public int[] T = new int[3];
            public Dictionary<int, double[]> Factors = new Dictionary<int, double[]>
            {
                [0] = new[] { 0.3048, 1.0, 1.0 },
                [1] = new[] { 1.0, 1.0, 1.0 },
            };
            public int Units;

            // cogo: angle tolerance, then mode, from, format, direction, azimuth zero, precision, uc
            public double AngleTolerance;
            public int[] Cogo = { 0, 0, 1, 1, 0, 4, 0 };

            // x-lines: spacing, width, rod, height, slope; option
            public double[] XSettings = { 20.0, 50.0, 2.0, 0.0, 0.0 };
            public int XOption;

            public List<string> Layers = new List<string> { "0" };
            public string CurrentLayer = "0";
            public Dictionary<string, int> IntVars = new Dictionary<string, int>();
            public Dictionary<string, KeyValuePair<int, string>> StringVars = new Dictionary<string, KeyValuePair<int, string>>();

            public Dictionary<int, Record> Records = new Dictionary<int, Record>();
            public int NextRecord = 1;
            public Dictionary<int, Polyseg> Polysegs = new Dictionary<int, Polyseg>();
            public int NextPolyseg = 1;
            public Dictionary<int, Node> Nodes = new Dictionary<int, Node>();
            public int NextNode = 1;

            // a deleted HAL or VAL leaves a null, so that the indexes of the others stay
            public List<Hal> Hals = new List<Hal>();
            public List<Val> Vals = new List<Val>();
            public List<Road> Roads = new List<Road>();

            public List<Xsection> Xsections = new List<Xsection>();
            public int NextXsectionBuffer = 1;
            public bool XsectionsOpen;
            public int XsectionHal = -1;
            public int XsectionRoad = -1;

            // the template editor's session (P3EngVcAPI.TemplateEditor.cs)
            public TemplateSession Editor;
        }

        private static readonly Dictionary<int, Context> s_contexts = new Dictionary<int, Context>();
        private static int s_nextContext = 1;
        private static Context s_current;

        /// <summary>The current context.</summary>
        internal static Context Ctx => s_current ?? throw new InvalidOperationException("no road engine context: call TM_ContextCreate");

        /// <summary>A name as the engine keys it: its bytes up to the NUL, one char per byte.</summary>
        internal static string NameOf(byte[] text)
        {
            if (text == null)
            {
                return "";
            }
            int length = Array.IndexOf(text, (byte)0);
            return Encoding.Latin1.GetString(text, 0, length < 0 ? text.Length : length);
        }

        /// <summary>Writes a name into a caller's buffer: as many bytes as fit before a NUL.</summary>
        internal static void PutName(string name, byte[] buffer)
        {
            if (buffer == null || buffer.Length == 0)
            {
                return;
            }
            byte[] bytes = Encoding.Latin1.GetBytes(name ?? "");
            int length = Math.Min(bytes.Length, buffer.Length - 1);
            Array.Copy(bytes, buffer, length);
            Array.Clear(buffer, length, buffer.Length - length);
        }

        /// <summary>The index of the first b in the bytes; -1 when there is none.</summary>
        public static int IndexOfBytes(byte[] bytes, byte b)
        {
            return bytes == null ? -1 : Array.IndexOf(bytes, b);
        }

        /// <summary>Whether two names (bytes up to their NUL; null is no name) are the same.</summary>
        public static bool IsByteArrayEqual(byte[] a, byte[] b)
        {
            return NameOf(a) == NameOf(b);
        }

        public static int TM_ContextCreate(ref int ctx)
        {
            Context context = new Context { Id = s_nextContext++ };
            s_contexts[context.Id] = context;
            s_current = context;
            ctx = context.Id;
            return 0;
        }

        public static void TM_ContextDestroy(int ctx)
        {
            if (s_contexts.TryGetValue(ctx, out Context context))
            {
                s_contexts.Remove(ctx);
                if (s_current == context)
                {
                    s_current = null;
                }
            }
        }

        public static void TM_GetMaxObjects(ref int objects, ref int polysegs, ref int xsections)
        {
            objects = Ctx.MaxObjects;
            polysegs = Ctx.MaxPolysegs;
            xsections = Ctx.MaxXsections;
        }

        public static int TM_SetMaxObjects(int unused, int objects, int polysegs, int xsections)
        {
            if (objects <= 0 || polysegs <= 0 || xsections < 0 || polysegs < Ctx.Polysegs.Count)
            {
                return 1;
            }
            Ctx.MaxObjects = objects;
            Ctx.MaxPolysegs = polysegs;
            Ctx.MaxXsections = xsections;
            return 0;
        }

        // Closing the project and the current polyseg and cross-section: the stand-in keeps no such state
        // (nothing reads it back); TpContext.Dispose calls them before it destroys the context.
        public static void TM_CloseProject()
        {
        }

        public static void TM_SetCurrPoly(int poly, int unused)
        {
        }

        public static void TM_SetCurrXsection(int xsection, int unused1, int unused2)
        {
        }

        public static void TM_GetProjectUnits(ref int units, int[] g, int[] t)
        {
            units = Ctx.ProjectUnits;
            Array.Copy(Ctx.G, g, Math.Min(3, g.Length));
            Array.Copy(Ctx.T, t, Math.Min(3, t.Length));
        }

        public static void TM_SetProjectUnits(int units, int[] g, int[] t)
        {
            Ctx.ProjectUnits = units;
            Array.Copy(g, Ctx.G, Math.Min(3, g.Length));
            Array.Copy(t, Ctx.T, Math.Min(3, t.Length));
        }

        public static void TM_GetConversionFactors(int units, ref double factor, ref double lateral, ref double vertical)
        {
            if (Ctx.Factors.TryGetValue(units, out double[] f))
            {
                factor = f[0];
                lateral = f[1];
                vertical = f[2];
            }
        }

        public static void TM_SetConversionFactors(int units, double factor, double lateral, double vertical)
        {
            Ctx.Factors[units] = new[] { factor, lateral, vertical };
        }

        public static void TM_GetUnits(ref int units)
        {
            units = Ctx.Units;
        }

        public static int TM_GetCogoSettings(ref double angleTol, ref int mode, ref int from, ref int format, ref int direction,
            ref int azimuthZero, ref int precision, ref int uc)
        {
            int[] c = Ctx.Cogo;
            angleTol = Ctx.AngleTolerance;
            mode = c[0];
            from = c[1];
            format = c[2];
            direction = c[3];
            azimuthZero = c[4];
            precision = c[5];
            uc = c[6];
            return 0;
        }

        /// <summary>Sets how the engine formats angles (format 2 = DMS); the API's angles stay decimal degrees.</summary>
        public static void TM_SetCogoSettings(double angleTol, int mode, int from, int format, int direction, int azimuthZero, int precision, int uc)
        {
            Ctx.AngleTolerance = angleTol;
            Ctx.Cogo = new[] { mode, from, format, direction, azimuthZero, precision, uc };
        }

        public static void TM_GetXSettings(ref double spacing, ref double width, ref double rod, ref double height, ref double slope, ref int option)
        {
            double[] x = Ctx.XSettings;
            spacing = x[0];
            width = x[1];
            rod = x[2];
            height = x[3];
            slope = x[4];
            option = Ctx.XOption;
        }

        /// <summary>Writes the current layer's name into an 18-byte buffer.</summary>
        public static int TM_GetCurrentLayer(byte[] layer)
        {
            PutName(Ctx.CurrentLayer, layer);
            return 0;
        }

        /// <summary>The index of a layer by name; an unknown name leaves index as it is.</summary>
        public static void TM_GetLayerIndex(byte[] layer, ref int index)
        {
            int found = Ctx.Layers.IndexOf(NameOf(layer));
            if (found >= 0)
            {
                index = found;
            }
        }

        /// <summary>Adds or replaces an int project variable.</summary>
        public static int TM_AddIntProjVar(byte[] name, int value)
        {
            string key = NameOf(name);
            if (key.Length == 0)
            {
                return 1;
            }
            Ctx.IntVars[key] = value;
            return 0;
        }

        /// <summary>found = 1 and the value when the variable exists, else found = 0.</summary>
        public static void TM_GetIntProjVar(byte[] name, ref int value, ref int found)
        {
            found = 0;
            if (Ctx.IntVars.TryGetValue(NameOf(name), out int v))
            {
                value = v;
                found = 1;
            }
        }

        /// <summary>The type and value (written into a buffer of size bytes) of a string project variable; type is left when there is none.</summary>
        public static int TM_GetStringProjVar(byte[] name, int size, ref int type, byte[] value)
        {
            if (!Ctx.StringVars.TryGetValue(NameOf(name), out KeyValuePair<int, string> v))
            {
                return 1;
            }
            type = v.Key;
            PutName(v.Value.Length < size ? v.Value : v.Value.Substring(0, size - 1), value);
            return 0;
        }

        /// <summary>The DTM information of a layer: the stand-in's layers have none (zeros).</summary>
        public static void TM_GetDtmInfo(int layer, ref int dtmLayers, ref int align, ref int place)
        {
            if (layer >= 0 && layer < Ctx.Layers.Count)
            {
                dtmLayers = align = place = 0;
            }
        }
    }
}
