// DxfNativeMethods, writer part: stand-in for the writing side of the maker's native DXF library (SCS900DxfUnmanaged
// native DLL): NativeWorkToDXFWriter_* (the host's work, as points, point blocks, polylines, arcs, circles and layers,
// into an in-memory NativeDxfFile) and NativeDxfWriter (a NativeDxfFile to an ASCII DXF file).
//  - StartConversion(unit, precision, file) binds the writer to the file and sets the file's unit (the $INSUNITS code,
//    as SetDocUnit) and the decimals of the reals WriteToFile writes (negative: as many as a round trip needs). Until
//    then, or once the file is deleted, every call returns false (AddLayerToDxf: null).
//  - Layers named in the calls are created in the file (colour 7) when it lacks them; SetLayerColor creates one too.
//  - Point record: a POINT with XDATA "SCS900" name and description. Point block: an INSERT of block "SCS900_POINT"
//    (a POINT at its base; added to the file's blocks when missing) with ATTRIBs NAME and DESC, as GetDxfPointBlock
//    reads them back.
//  - Polyline: a 3D polyline (WCS) of the vertices written between Start and End; End drops it and returns false
//    when it has fewer than two vertices (or none was started).
//  - Arc: the radius point is the centre; radius: the plan distance from it to the start. Left: counter-clockwise
//    from start to end; right: clockwise, kept as the DXF (counter-clockwise) arc from end to start. Elevation: the
//    centre's z. A zero radius returns false. Arc and circle names go to XDATA "SCS900": GetDxfArcBlock,
//    GetDxfCircleBlock and GetName give them back.
// WriteToFile writes R12-style ASCII DXF (no handles): HEADER ($ACADVER, $INSUNITS), TABLES (LAYER: colour, negative
// when off, frozen flag 70 bit 1, layer "0" always; APPID SCS900), BLOCKS, ENTITIES, EOF. Polylines go out as
// POLYLINE/VERTEX/SEQEND: 3D (flag 8) when the extrusion is +z, no vertex has a bulge and their z differ, else 2D at
// the first vertex's elevation. Characters other than printable ASCII are written \U+XXXX. bIsXNorthing writes the
// drawing mirrored in the plane x = y, as the reader with that flag reads it back (the drawing itself is untouched).
// Returns 0 ok, 1 the file could not be written, 3 bad handle (writer or drawing gone), 4 binary DXF asked for
// (refused: not written here).
// ConvertSurfaceDxfToTTM writes the drawing's 3DFACEs (model space, all layers) in the stand-in's own text form of the
// maker's surface file: line 1 "TTM 1"; line 2 the vertex and triangle counts; one line "x y z" per vertex (corners
// equal in x, y and z are one vertex); one line "a b c" per triangle (0-based vertex numbers, counter-clockwise in
// plan). A face gives triangles 1-2-3 and 1-3-4; those with no plan area (a triangle's repeated fourth corner, a
// vertical face) are left out. It returns false when no triangle is left or the file cannot be written.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

internal static partial class DxfNativeMethods
{
    internal const int WriteOk = 0, WriteFailed = 1, WriteBadHandle = 3, WriteBinary = 4;
    const string PointBlockName = "SCS900_POINT";

    sealed class WorkWriter : Native
    {
        internal FileData F;
        internal PLine Open;
        internal string OpenLayer;
        internal FileData File => F != null && !F.Dead ? F : null;
    }

    sealed class DxfWriter : Native { internal FileData F; internal string Path; internal bool Binary, XNorthing; }

    // Adds the entity that make gives (null: nothing to add) to the writer's file, on the named layer.
    static bool Put(IntPtr self, string layer, Func<FileData, Ent> make) => With<WorkWriter, bool>(self, w => w.File != null && Add(w.File, layer, make(w.File)));

    static bool Add(FileData f, string layer, Ent e)
    {
        if (e == null) return false;
        (e.Doc, e.Layer) = (f, f.LayerFor(layer));
        f.Ents.Add(e);
        return true;
    }

    // ---- NativeWorkToDXFWriter
    internal static IntPtr new_NativeWorkToDXFWriter() => New(new WorkWriter());
    internal static void delete_NativeWorkToDXFWriter(IntPtr self) => Delete<WorkWriter>(self);

    internal static bool NativeWorkToDXFWriter_StartConversion(IntPtr self, int dxfUnit, int precision, IntPtr dxfFile) =>
        With<WorkWriter, FileData, bool>(self, dxfFile, (w, f) => { (w.F, w.Open, f.Unit, f.Precision) = (f, null, dxfUnit, precision); return true; });

    internal static IntPtr NativeWorkToDXFWriter_AddLayerToDxf(IntPtr self, string layer) => With<WorkWriter, IntPtr>(self, w => H(w.File?.LayerFor(layer)));
    internal static bool NativeWorkToDXFWriter_SetLayerColor(IntPtr self, int color, string layer) =>
        With<WorkWriter, bool>(self, w => { var l = w.File?.LayerFor(layer); if (l != null) l.Color = color; return l != null; });

    internal static bool NativeWorkToDXFWriter_WritePointRecordToDxf(IntPtr self, string name, string desc, double x, double y, double z, string layer) =>
        Put(self, layer, f => new Point { P = new V(x, y, z), Name = name ?? "", Desc = desc ?? "" });

    internal static bool NativeWorkToDXFWriter_WritePointBlockToDxf(IntPtr self, string name, string desc, double x, double y, double z, string layer) =>
        Put(self, layer, f =>
        {
            if (!f.Blocks.Exists(b => b.Name.Equals(PointBlockName, StringComparison.OrdinalIgnoreCase)))
            {
                var b = new Block { Name = PointBlockName };
                b.Ents.Add(new Point { Doc = f, Layer = f.LayerFor("0") });
                f.Blocks.Add(b);
            }
            var ins = new Insert { Block = PointBlockName, P = new V(x, y, z) };
            ins.Attribs.Add(("NAME", name ?? ""));
            ins.Attribs.Add(("DESC", desc ?? ""));
            return ins;
        });

    internal static bool NativeWorkToDXFWriter_StartWritePolylineRecordToDxf(IntPtr self, string layer) =>
        With<WorkWriter, bool>(self, w => { (w.Open, w.OpenLayer) = (w.File == null ? null : new PLine(), layer); return w.Open != null; });

    internal static bool NativeWorkToDXFWriter_WritePolylineVertex(IntPtr self, double x, double y, double z) =>
        With<WorkWriter, bool>(self, w => { w.Open?.Vx.Add(new Vx(new V(x, y, z), 0)); return w.Open != null; });

    internal static bool NativeWorkToDXFWriter_EndWritePolylineRecordToDxf(IntPtr self) => With<WorkWriter, bool>(self, w =>
    {
        var (p, layer) = (w.Open, w.OpenLayer);
        w.Open = null;
        return p != null && p.Vx.Count >= 2 && w.File != null && Add(w.File, layer, p);
    });

    internal static bool NativeWorkToDXFWriter_WriteArcToDxf(IntPtr self, string name, double sx, double sy, double sz, double ex, double ey, double ez,
        double cx, double cy, double cz, bool bLeft, string layer) => Put(self, layer, f =>
    {
        double r = Hypot(sx - cx, sy - cy), a = Deg(Math.Atan2(sy - cy, sx - cx)), b = Deg(Math.Atan2(ey - cy, ex - cx));
        return r > 0 ? new Arc { C = new V(cx, cy, cz), R = r, A0 = bLeft ? a : b, A1 = bLeft ? b : a, Name = name ?? "" } : null;
    });

    internal static bool NativeWorkToDXFWriter_WriteCircleToDxf(IntPtr self, string name, double cx, double cy, double cz, double radius, string layer) =>
        Put(self, layer, f => radius > 0 ? new Circle { C = new V(cx, cy, cz), R = radius, Name = name ?? "" } : null);

    // ---- NativeDxfWriter
    internal static IntPtr new_NativeDxfWriter(IntPtr dxfFile, string fileName, bool bBinary, bool bIsXNorthing)
    {
        lock (Gate) return H(new DxfWriter { F = Get<FileData>(dxfFile), Path = fileName, Binary = bBinary, XNorthing = bIsXNorthing });
    }

    internal static void delete_NativeDxfWriter(IntPtr self) => Delete<DxfWriter>(self);

    internal static int NativeDxfWriter_WriteToFile(IntPtr self)
    {
        string text, path;
        lock (Gate)
        {
            var w = Get<DxfWriter>(self);
            if (w == null || w.F == null || w.F.Dead) return WriteBadHandle;
            if (w.Binary) return WriteBinary;
            (text, path) = (Dxf(w.F, w.XNorthing), w.Path);
        }
        try { File.WriteAllText(path, text, Encoding.ASCII); return WriteOk; } // the file is written outside the lock
        catch (Exception) { return WriteFailed; }
    }

    // ---- NativeDxfFile.ConvertSurfaceDxfToTTM
    internal static bool NativeDxfFile_ConvertSurfaceDxfToTTM(IntPtr self, string ttmFileName)
    {
        var points = new List<V>();
        var numbers = new Dictionary<V, int>();
        var triangles = new List<(int, int, int)>();
        int Number(V v) { if (!numbers.TryGetValue(v, out int n)) { numbers[v] = n = points.Count; points.Add(v); } return n; }
        lock (Gate)
        {
            foreach (var face in Get<FileData>(self)?.Ents.OfType<Face>() ?? Enumerable.Empty<Face>())
                foreach (var (i, j, k) in new[] { (0, 1, 2), (0, 2, 3) })
                {
                    V a = face.C[i].P, b = face.C[j].P, c = face.C[k].P;
                    double area = (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X); // twice the plan area, > 0 counter-clockwise
                    if (area != 0) triangles.Add(area > 0 ? (Number(a), Number(b), Number(c)) : (Number(a), Number(c), Number(b)));
                }
        }
        if (triangles.Count == 0) return false;
        string R(double d) => d.ToString("R", CultureInfo.InvariantCulture);
        var text = new StringBuilder($"TTM 1\n{points.Count} {triangles.Count}\n");
        foreach (var v in points) text.Append($"{R(v.X)} {R(v.Y)} {R(v.Z)}\n");
        foreach (var (a, b, c) in triangles) text.Append($"{a} {b} {c}\n");
        try { File.WriteAllText(ttmFileName, text.ToString(), Encoding.ASCII); return true; }
        catch (Exception) { return false; }
    }

    sealed class DxfOut
    {
        readonly StringBuilder sb = new StringBuilder();
        readonly string format;
        internal DxfOut(int precision) => format = precision >= 0 ? "F" + Math.Min(precision, 15) : "R";
        internal DxfOut G(int code, string v) { sb.Append(code.ToString(CultureInfo.InvariantCulture)).Append('\n').Append(v).Append('\n'); return this; }
        internal DxfOut G(int code, int v) => G(code, v.ToString(CultureInfo.InvariantCulture));
        internal DxfOut G(int code, double v) => G(code, v.ToString(format, CultureInfo.InvariantCulture));
        internal DxfOut P(int code, V p) => G(code, p.X).G(code + 10, p.Y).G(code + 20, p.Z);
        public override string ToString() => sb.ToString();
    }

    static string Esc(string s) => string.Concat((s ?? "").Select(c => c >= ' ' && c < 127 ? c.ToString() : c < ' ' ? " " : $"\\U+{(int)c:X4}"));

    // The drawing as DXF text. X-northing: the text read back as the reader with that flag reads it, then written.
    static string Dxf(FileData f, bool xNorthing)
    {
        var o = new DxfOut(xNorthing ? -1 : f.Precision);
        o.G(0, "SECTION").G(2, "HEADER").G(9, "$ACADVER").G(1, "AC1009").G(9, "$INSUNITS").G(70, f.Unit).G(0, "ENDSEC");
        var layers = f.FindLayer("0") == null ? f.Layers.Prepend(new Layer()).ToList() : f.Layers;
        o.G(0, "SECTION").G(2, "TABLES").G(0, "TABLE").G(2, "LAYER").G(70, layers.Count);
        foreach (var l in layers) o.G(0, "LAYER").G(2, Esc(l.Name)).G(70, l.Frozen ? 1 : 0).G(62, l.Off ? -l.Color : l.Color).G(6, "CONTINUOUS");
        o.G(0, "ENDTAB").G(0, "TABLE").G(2, "APPID").G(70, 1).G(0, "APPID").G(2, XDataApp).G(70, 0).G(0, "ENDTAB").G(0, "ENDSEC");
        o.G(0, "SECTION").G(2, "BLOCKS");
        foreach (var b in f.Blocks)
        {
            o.G(0, "BLOCK").G(8, "0").G(2, Esc(b.Name)).G(70, b.Flags).P(10, b.Base).G(3, Esc(b.Name));
            b.Ents.ForEach(e => Entity(o, e));
            o.G(0, "ENDBLK").G(8, "0");
        }
        o.G(0, "ENDSEC").G(0, "SECTION").G(2, "ENTITIES");
        f.Ents.ForEach(e => Entity(o, e));
        string text = o.G(0, "ENDSEC").G(0, "EOF").ToString();
        if (!xNorthing) return text;
        var mirrored = new FileData { Precision = f.Precision };
        Parser.Pairs(text, out var pairs);
        Parser.Build(pairs, new Reader { XNorthing = true }, mirrored);
        return Dxf(mirrored, false);
    }

    static void Entity(DxfOut o, Ent e)
    {
        string layer = Esc(e.Layer?.Name ?? "0");
        var pl = e as PLine;
        bool is3d = pl != null && pl.N == ZAxis && pl.Vx.All(v => v.B == 0) && pl.Vx.Any(v => v.P.Z != pl.Vx[0].P.Z);
        o.G(0, e switch { Point => "POINT", PLine => "POLYLINE", Arc => "ARC", Circle => "CIRCLE", Text => "TEXT", Face => "3DFACE", _ => "INSERT" }).G(8, layer);
        if (e.Color != 256) o.G(62, e.Color);
        switch (e)
        {
            case Point p: o.P(10, p.P); break;
            case PLine: o.G(66, 1).P(10, new V(0, 0, pl.Vx.Count > 0 ? pl.Vx[0].P.Z : 0)).G(70, (pl.Closed ? 1 : 0) | (is3d ? 8 : 0)); break;
            case Arc a: o.P(10, a.C).G(40, a.R).G(50, a.A0).G(51, a.A1); break;
            case Circle c: o.P(10, c.C).G(40, c.R); break;
            case Text t:
                o.P(10, t.Ins).G(40, t.Height).G(1, Esc(t.Str)).G(50, t.Angle).G(41, t.XScale).G(51, t.Oblique)
                    .G(71, t.Flags).G(72, t.HAlign).P(11, t.Align).G(73, t.VAlign);
                break;
            case Face f: for (int k = 0; k < 4; k++) o.P(10 + k, f.C[k].P); break;
            case Insert i: o.G(66, i.Attribs.Count > 0 ? 1 : 0).G(2, Esc(i.Block)).P(10, i.P).G(41, i.Scale.X).G(42, i.Scale.Y).G(43, i.Scale.Z).G(50, i.Rotation); break;
        }
        if (e.N != ZAxis) o.P(210, e.N);
        if (e.Name.Length + e.Desc.Length > 0)
        {
            o.G(1001, XDataApp).G(1000, Esc(e.Name));
            if (e.Desc.Length > 0) o.G(1000, Esc(e.Desc));
        }
        if (pl != null)
        {
            foreach (var v in pl.Vx) { o.G(0, "VERTEX").G(8, layer).P(10, v.P).G(70, is3d ? 32 : 0); if (v.B != 0) o.G(42, v.B); }
            o.G(0, "SEQEND").G(8, layer);
        }
        if (e is Insert ins && ins.Attribs.Count > 0)
        {
            foreach (var (tag, value) in ins.Attribs) o.G(0, "ATTRIB").G(8, layer).P(10, ins.P).G(40, 1).G(1, Esc(value)).G(2, Esc(tag)).G(70, 0);
            o.G(0, "SEQEND").G(8, layer);
        }
    }
}
