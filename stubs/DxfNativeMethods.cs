// DxfNativeMethods: managed stand-in for the maker's native DXF library (the SCS900DxfUnmanaged native DLL behind the
// SWIG wrappers in namespace SCS900DxfUnmanaged), which cannot be had. It declares every function the wrappers call,
// with the call sites' signatures, in the global namespace (NativeTransformer.cs calls global::DxfNativeMethods).
// The road-template calls (NativeRoadShape_*, SaveProToFile) are in DxfNativeMethods.RoadShape.cs, the writing side (and the
// surface export) in DxfNativeMethods.Writer.cs, the view transform in DxfNativeMethods.View.cs.
//
// In memory, each behind an IntPtr handle: drawings (NativeDxfFile: layer table, block definitions, model-space
// entities, unit), layers, entities, locations, extents, transforms, iterators, readers, vertex buffers, window rects.
//  - One lock guards all: finalizers call the deletes on the GC thread, in any order. An object gets its handle when
//    first handed out; handles come from a counter and are never reused, so an entity keeps its handle while its file
//    lives. Deleting an unknown or stale handle, or an object a container owns (an entity or layer of a file, a
//    3DFACE corner), does nothing. Deleting a file frees its layers, blocks and entities (AddEntity ones too).
//  - Upcasts (*_SWIGUpcast) are identity, 0 -> 0: an entity has one handle for all of its types.
//  - A string returned as IntPtr is a NUL-terminated UTF-16 buffer (Marshal.StringToHGlobalUni) owned by its object,
//    one per string slot, replaced when the value changes and freed with the object. StringBuilder outputs are
//    cleared, then written, only when the call returns true.
//  - A location that cannot be given (bad handle, vertex out of range) is a fresh one holding the missing value
//    -9.99e27, never 0; Invalidate sets x, y, z to it. A default location is 0,0,0.
//  - Drawing units throughout. Polylines, arcs, circles, text and inserts keep OCS data and their extrusion
//    (210/220/230); Wcs getters apply the DXF arbitrary-axis algorithm. POINT, LINE, 3DFACE and 3D polylines are WCS.
//    Angles are degrees as DXF stores them; arcs run counter-clockwise about the extrusion from start to end. An arc's
//    WCS start and end locations are its ends in plan order: where its extrusion points down (clockwise in plan),
//    the end angle's point is handed over as the start and the start angle's as the end.
//    Likewise a polyline's bulge (GetBulge) is handed over as it turns in plan: negated where its extrusion points down.
//
// Conventions (the writer side must round-trip them):
//  - GetRecType: enum RecType below. 1 POINT, 2 polyline (LINE, LWPOLYLINE, POLYLINE; a LINE is a 2-vertex open
//    polyline), 3 ARC, 4 CIRCLE, 5 TEXT, 6 3DFACE, 7 INSERT, 0 unknown.
//  - Point block: an INSERT followed by ATTRIBs (none are kept after IgnoreAttributes). Name: the first ATTRIB tagged
//    NAME, PT#, PTNO, POINT or PNT; description: the first tagged DESC, DESCRIPTION or CODE; when no tag is known,
//    the first and second ATTRIB values. Tags match without case; tags and values are trimmed. Location: the
//    insertion point in WCS. StripStakeoutPoints removes and frees these INSERTs: iterators no longer yield them.
//  - Entity name (GetName, GetDxfArcBlock/GetDxfCircleBlock): the first 1000 string of the entity's XDATA under
//    application (1001) "SCS900", else ""; the second 1000 string is kept as its description (written back, not
//    handed out). An ARC or CIRCLE with a non-empty name is "named".
//  - Layers: names match without case; colour |62| (default 7), negative 62 = off; frozen = bit 1 of 70. visibleOnly
//    skips frozen and off layers. Entity layer: 8 (default "0"), created when the table lacks it; colour: 62 (default
//    256 = BYLAYER; 0 = BYBLOCK kept). An entity made by new_* has a private layer "0" (colour 7) until AddEntity.
//    SetLayer on an entity of a file attaches that file's layer of the same name, creating it like the given one.
//  - Doc unit: the DXF $INSUNITS code (0 unitless, 1 inch, 2 foot, 4 mm, 5 cm, 6 m, ...), also for SetDocUnit.
//  - ReadDXF: 0 ok; 1 file missing or unreadable; 2 not an ASCII DXF (a group code that is not an integer, or no
//    SECTION); 3 bad reader or file handle; 4 binary DXF (not read here). It reads HEADER $INSUNITS, TABLES/LAYER,
//    BLOCKS (kept), and POINT, LINE, LWPOLYLINE, POLYLINE/VERTEX/SEQEND (meshes and spline frame points skipped),
//    ARC, CIRCLE, TEXT, 3DFACE, INSERT/ATTRIB/SEQEND; other entities are skipped. UTF-8 (else Latin-1), \U+XXXX
//    decoded. bIsXNorthing mirrors the drawing in the plane x = y (x, y swapped; arcs and bulges turn the other way).
//    NativeClosedAreaDxfReader reads the same way but keeps only closed areas: circles and polylines of three or more
//    vertices that are closed (flag, or the last vertex on the first); no blocks, no layers for the entities dropped.
//  - Line iterators yield polylines, arcs and circles; the (x, y, r) form those whose plan (WCS x, y) comes within r
//    of (x, y). Arcs on a tilted plane are followed in one-degree steps.
//  - Extents are plan boxes, top = max y. File extents are computed on each call, so SetEmptyExtents has nothing to
//    reset. NativeDxfTransform has no setters and no call hands one out: it is the identity, also for GetExtents.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

internal static partial class DxfNativeMethods
{
    internal enum RecType { Unknown = 0, Point = 1, PLine = 2, Arc = 3, Circle = 4, Text = 5, Face3d = 6, Insert = 7 }

    internal const uint ReadOk = 0, ReadNoFile = 1, ReadNotDxf = 2, ReadBadHandle = 3, ReadBinaryDxf = 4;
    internal const string XDataApp = "SCS900";
    static readonly string[] NameTags = { "NAME", "PT#", "PTNO", "POINT", "PNT" }, DescTags = { "DESC", "DESCRIPTION", "CODE" };
    const double Missing = -9.99e27, D2R = Math.PI / 180;
    static readonly V MissingV = new V(Missing, Missing, Missing), ZAxis = new V(0, 0, 1);

    // ---------------------------------------------------------------- handle table

    static readonly object Gate = new object();
    static readonly Dictionary<long, Native> Table = new Dictionary<long, Native>();
    static long lastHandle;

    abstract class Native
    {
        internal long Handle;
        internal bool Dead;
        string[] texts = Array.Empty<string>();
        IntPtr[] buffers = Array.Empty<IntPtr>();

        // The object's UTF-16 buffer for string slot `slot`, holding s.
        internal IntPtr Pin(int slot, string s)
        {
            s ??= "";
            if (slot >= texts.Length) { Array.Resize(ref texts, slot + 1); Array.Resize(ref buffers, slot + 1); }
            if (buffers[slot] == IntPtr.Zero || texts[slot] != s)
            {
                if (buffers[slot] != IntPtr.Zero) Marshal.FreeHGlobal(buffers[slot]);
                buffers[slot] = Marshal.StringToHGlobalUni(s);
                texts[slot] = s;
            }
            return buffers[slot];
        }

        // True when a container owns the object: its own delete function then leaves it alone.
        internal virtual bool Owned => false;

        internal virtual void Release()
        {
            foreach (var b in buffers) if (b != IntPtr.Zero) Marshal.FreeHGlobal(b);
            buffers = Array.Empty<IntPtr>();
            texts = Array.Empty<string>();
        }
    }

    static IntPtr H(Native o)
    {
        if (o == null || o.Dead) return IntPtr.Zero;
        if (o.Handle == 0) { o.Handle = ++lastHandle; Table[o.Handle] = o; }
        return new IntPtr(o.Handle);
    }

    static T Get<T>(IntPtr h) where T : Native => h != IntPtr.Zero && Table.TryGetValue((long)h, out var o) ? o as T : null;

    static void Free(Native o)
    {
        if (o == null || o.Dead) return;
        o.Dead = true;
        if (o.Handle != 0) Table.Remove(o.Handle);
        o.Release();
    }

    static void Delete<T>(IntPtr h) where T : Native { lock (Gate) { var o = Get<T>(h); if (o != null && !o.Owned) Free(o); } }
    static IntPtr New(Native o) { lock (Gate) return H(o); }
    static IntPtr NewFree(Ent e) { e.Layer = e.OwnLayer = new Layer(); return New(e); }
    static R With<T, R>(IntPtr h, Func<T, R> f, R otherwise = default) where T : Native { lock (Gate) { var o = Get<T>(h); return o == null ? otherwise : f(o); } }
    static void Do<T>(IntPtr h, Action<T> f) where T : Native { lock (Gate) { var o = Get<T>(h); if (o != null) f(o); } }
    static void Do<A, B>(IntPtr a, IntPtr b, Action<A, B> f) where A : Native where B : Native
    { lock (Gate) { var x = Get<A>(a); var y = Get<B>(b); if (x != null && y != null) f(x, y); } }
    static R With<A, B, R>(IntPtr a, IntPtr b, Func<A, B, R> f) where A : Native where B : Native
    { lock (Gate) { var x = Get<A>(a); var y = Get<B>(b); return x != null && y != null ? f(x, y) : default; } }
    // An owned location: a fresh copy of the value, or of the missing value when the handle is bad.
    static IntPtr LocOf<T>(IntPtr h, Func<T, V> f) where T : Native { lock (Gate) { var o = Get<T>(h); return H(new Loc { P = o == null ? MissingV : f(o) }); } }
    static bool Write(StringBuilder sb, string s) { sb?.Clear().Append(s); return true; }

    // ---------------------------------------------------------------- geometry

    readonly record struct V(double X, double Y, double Z)
    {
        public static V operator +(V a, V b) => new V(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static V operator *(double k, V a) => new V(k * a.X, k * a.Y, k * a.Z);
        internal double Dot(V b) => X * b.X + Y * b.Y + Z * b.Z;
        internal V Cross(V b) => new V(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
        internal V Unit() { double l = Math.Sqrt(Dot(this)); return l > 0 ? (1 / l) * this : ZAxis; }
        internal V SwapXY() => new V(Y, X, Z);
    }

    // The DXF arbitrary-axis algorithm: the OCS x and y axes for extrusion n.
    static void Axes(V n, out V ax, out V ay)
    {
        n = n.Unit();
        ax = (Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64 ? new V(0, 1, 0) : ZAxis).Cross(n).Unit();
        ay = n.Cross(ax).Unit();
    }

    static V Wcs(V n, V p) { Axes(n, out var ax, out var ay); return p.X * ax + p.Y * ay + p.Z * n.Unit(); }
    static V Ocs(V n, V p) { Axes(n, out var ax, out var ay); return new V(p.Dot(ax), p.Dot(ay), p.Dot(n.Unit())); }
    static double Mod(double a, double m) { a %= m; return a < 0 ? a + m : a; }
    static double Deg(double radians) => Mod(radians / D2R, 360);
    static double Sweep(double a0, double a1) { double d = Mod(a1 - a0, 360); return d == 0 ? 360 : d; }
    static double Hypot(double dx, double dy) => Math.Sqrt(dx * dx + dy * dy);

    // A piece of an entity's plan geometry (WCS x, y): a segment from (X1,Y1) to (X2,Y2) (a point when they agree), or
    // an arc about (X1,Y1) of radius R, running counter-clockwise from A0 through Sweep (radians, 0 < Sweep <= 2 pi).
    readonly record struct Piece(bool IsArc, double X1, double Y1, double X2, double Y2, double R, double A0, double Sweep);

    static Piece Seg(V a, V b) => new Piece(false, a.X, a.Y, b.X, b.Y, 0, 0, 0);
    static (double, double) At(Piece p, double a) => (p.X1 + p.R * Math.Cos(a), p.Y1 + p.R * Math.Sin(a));

    // An OCS arc (centre c, radius r, angles in degrees) as plan pieces.
    static IEnumerable<Piece> ArcPieces(V c, double r, double a0, double a1, V n)
    {
        double s = a0 * D2R, sw = Sweep(a0, a1) * D2R;
        if (Math.Abs(n.X) < 1e-12 && Math.Abs(n.Y) < 1e-12)
        {
            // Extrusion +z: the OCS is the WCS. Extrusion -z: OCS x is -WCS x, so angle a becomes pi - a.
            var w = Wcs(n, c);
            yield return new Piece(true, w.X, w.Y, 0, 0, r, n.Z > 0 ? s : Math.PI - s - sw, sw);
            yield break;
        }
        // A tilted plane: the plan is an ellipse arc, followed in steps of at most one degree.
        int steps = Math.Max(8, (int)Math.Ceiling(sw / D2R));
        V prev = default;
        for (int k = 0; k <= steps; k++)
        {
            double a = s + sw * k / steps;
            var w = Wcs(n, new V(c.X + r * Math.Cos(a), c.Y + r * Math.Sin(a), c.Z));
            if (k > 0) yield return Seg(prev, w);
            prev = w;
        }
    }

    // Points whose box is the piece's box.
    static IEnumerable<(double, double)> BoxPoints(Piece p)
    {
        if (!p.IsArc) { yield return (p.X1, p.Y1); yield return (p.X2, p.Y2); yield break; }
        yield return At(p, p.A0);
        yield return At(p, p.A0 + p.Sweep);
        for (int k = 0; k < 4; k++)
            if (Mod(k * Math.PI / 2 - p.A0, 2 * Math.PI) <= p.Sweep) yield return At(p, k * Math.PI / 2);
    }

    static double Distance(Piece p, double x, double y)
    {
        if (p.IsArc)
        {
            if (Mod(Math.Atan2(y - p.Y1, x - p.X1) - p.A0, 2 * Math.PI) <= p.Sweep) return Math.Abs(Hypot(x - p.X1, y - p.Y1) - p.R);
            var (sx, sy) = At(p, p.A0);
            var (ex, ey) = At(p, p.A0 + p.Sweep);
            return Math.Min(Hypot(x - sx, y - sy), Hypot(x - ex, y - ey));
        }
        double dx = p.X2 - p.X1, dy = p.Y2 - p.Y1, l2 = dx * dx + dy * dy;
        double t = l2 > 0 ? Math.Clamp(((x - p.X1) * dx + (y - p.Y1) * dy) / l2, 0, 1) : 0;
        return Hypot(x - p.X1 - t * dx, y - p.Y1 - t * dy);
    }

    // ---------------------------------------------------------------- data model

    sealed class Loc : Native { internal V P; internal Native Owner; internal override bool Owned => Owner != null; }

    sealed class Layer : Native
    {
        internal string Name = "0";
        internal int Color = 7;
        internal bool Frozen, Off;
        internal FileData Doc;
        internal bool Visible => !Frozen && !Off;
        internal override bool Owned => Doc != null;
    }

    abstract class Ent : Native
    {
        internal abstract RecType Kind { get; }
        internal FileData Doc;
        internal Layer Layer, OwnLayer;
        internal int Color = 256;
        internal string Name = "", Desc = ""; // XDATA "SCS900": the first and second 1000 strings
        internal V N = ZAxis;
        internal override bool Owned => Doc != null;
        internal override void Release() { base.Release(); Free(OwnLayer); }
        internal abstract IEnumerable<Piece> Plan();
        internal abstract void MirrorXY();

        // X-northing: the mirror image in the plane x = y of an OCS point or direction, in the OCS of extrusion n2.
        protected V Mirror(V p, V n2) => Ocs(n2, Wcs(N, p).SwapXY());
        protected double MirrorAngle(double deg, V n2) { var d = Mirror(new V(Math.Cos(deg * D2R), Math.Sin(deg * D2R), 0), n2); return Deg(Math.Atan2(d.Y, d.X)); }
    }

    sealed class Point : Ent
    {
        internal V P;
        internal override RecType Kind => RecType.Point;
        internal override IEnumerable<Piece> Plan() { yield return Seg(P, P); }
        internal override void MirrorXY() => P = P.SwapXY();
    }

    readonly record struct Vx(V P, double B);

    sealed class PLine : Ent
    {
        internal readonly List<Vx> Vx = new List<Vx>();
        internal bool Closed;
        internal override RecType Kind => RecType.PLine;
        internal int Next(int i) => i < 0 || i >= Vx.Count ? -1 : i + 1 < Vx.Count ? i + 1 : Closed && Vx.Count > 1 ? 0 : -1;

        // Segment i (vertex i to the next) as an OCS arc, when vertex i has a bulge (tan of a quarter of the included
        // angle; positive = counter-clockwise). The centre lies off the chord's midpoint along its left normal.
        internal bool BulgeArc(int i, out V c, out double r, out double a0, out double a1)
        {
            c = default; r = a0 = a1 = 0;
            int j = Next(i);
            if (j < 0 || Vx[i].B == 0) return false;
            V p = Vx[i].P, q = Vx[j].P;
            double b = Vx[i].B, dx = q.X - p.X, dy = q.Y - p.Y, chord = Hypot(dx, dy);
            if (chord == 0) return false;
            double k = (1 - b * b) / (4 * b);
            c = new V((p.X + q.X) / 2 - k * dy, (p.Y + q.Y) / 2 + k * dx, p.Z);
            r = chord * (1 + b * b) / (4 * Math.Abs(b));
            double s = Deg(Math.Atan2(p.Y - c.Y, p.X - c.X)), e = Deg(Math.Atan2(q.Y - c.Y, q.X - c.X));
            (a0, a1) = b > 0 ? (s, e) : (e, s);
            return true;
        }

        internal override IEnumerable<Piece> Plan()
        {
            if (Vx.Count == 1) yield return Seg(Wcs(N, Vx[0].P), Wcs(N, Vx[0].P));
            for (int i = 0; i < Vx.Count; i++)
            {
                int j = Next(i);
                if (j < 0) break;
                if (BulgeArc(i, out var c, out var r, out var a0, out var a1))
                    foreach (var p in ArcPieces(c, r, a0, a1, N)) yield return p;
                else
                    yield return Seg(Wcs(N, Vx[i].P), Wcs(N, Vx[j].P));
            }
        }

        internal override void MirrorXY()
        {
            var n2 = N.SwapXY();
            for (int i = 0; i < Vx.Count; i++) Vx[i] = new Vx(Mirror(Vx[i].P, n2), -Vx[i].B); // the turn reverses
            N = n2;
        }
    }

    class Circle : Ent
    {
        internal V C;
        internal double R;
        internal override RecType Kind => RecType.Circle;
        internal override IEnumerable<Piece> Plan() => ArcPieces(C, R, 0, 360, N);
        internal override void MirrorXY() { var n2 = N.SwapXY(); (C, N) = (Mirror(C, n2), n2); }
    }

    sealed class Arc : Circle
    {
        internal double A0, A1;
        internal override RecType Kind => RecType.Arc;
        internal V At(double deg) => Wcs(N, new V(C.X + R * Math.Cos(deg * D2R), C.Y + R * Math.Sin(deg * D2R), C.Z));
        internal override IEnumerable<Piece> Plan() => ArcPieces(C, R, A0, A1, N);

        internal override void MirrorXY() { var n2 = N.SwapXY(); (A0, A1, C, N) = (MirrorAngle(A1, n2), MirrorAngle(A0, n2), Mirror(C, n2), n2); }
    }

    sealed class Text : Ent
    {
        internal V Ins, Align;
        internal double Height, Angle, XScale = 1, Oblique;
        internal int Flags, HAlign, VAlign;
        internal string Str = "";
        internal override RecType Kind => RecType.Text;
        internal override IEnumerable<Piece> Plan() { var w = Wcs(N, Ins); yield return Seg(w, w); }
        internal void Flag(int bit, bool on) => Flags = on ? Flags | bit : Flags & ~bit;

        internal override void MirrorXY() { var n2 = N.SwapXY(); (Angle, Ins, Align, N) = (MirrorAngle(Angle, n2), Mirror(Ins, n2), Mirror(Align, n2), n2); }
    }

    sealed class Face : Ent
    {
        internal readonly Loc[] C = new Loc[4];
        internal Face() { for (int k = 0; k < 4; k++) C[k] = new Loc { Owner = this }; }
        internal override RecType Kind => RecType.Face3d;
        internal override IEnumerable<Piece> Plan() { for (int k = 0; k < 4; k++) yield return Seg(C[k].P, C[(k + 1) % 4].P); }
        internal override void Release() { base.Release(); foreach (var c in C) Free(c); }
        internal override void MirrorXY() { foreach (var c in C) c.P = c.P.SwapXY(); }
    }

    sealed class Insert : Ent
    {
        internal string Block = "";
        internal V P, Scale = new V(1, 1, 1);
        internal double Rotation;
        internal readonly List<(string Tag, string Value)> Attribs = new List<(string, string)>();
        internal override RecType Kind => RecType.Insert;
        internal bool IsPointBlock => Attribs.Count > 0;
        internal override IEnumerable<Piece> Plan() { var w = Wcs(N, P); yield return Seg(w, w); }

        internal override void MirrorXY() { var n2 = N.SwapXY(); (Rotation, P, N) = (MirrorAngle(Rotation, n2), Mirror(P, n2), n2); }

        // Point name and description, by the conventions at the top of the file.
        internal (string Name, string Desc) PointData()
        {
            int Tagged(string[] tags) => Attribs.FindIndex(a => tags.Contains(a.Tag, StringComparer.OrdinalIgnoreCase));
            int ni = Tagged(NameTags), di = Tagged(DescTags);
            if (ni < 0 && di < 0) { ni = 0; di = Attribs.Count > 1 ? 1 : -1; }
            else if (ni < 0) ni = di != 0 ? 0 : Attribs.Count > 1 ? 1 : -1;
            return (ni >= 0 ? Attribs[ni].Value : "", di >= 0 ? Attribs[di].Value : "");
        }
    }

    sealed class Block { internal string Name = ""; internal V Base; internal int Flags; internal readonly List<Ent> Ents = new List<Ent>(); }

    sealed class FileData : Native
    {
        internal readonly List<Layer> Layers = new List<Layer>();
        internal readonly List<Block> Blocks = new List<Block>();
        internal readonly List<Ent> Ents = new List<Ent>();
        internal int Unit, Precision = -1; // Precision: decimals the writer gives reals (-1: as many as round-trip)

        internal Layer FindLayer(string name) => Layers.Find(l => string.Equals(l.Name, name?.Trim(), StringComparison.OrdinalIgnoreCase));

        // The layer of that name, created (like the given layer, if any) when the table lacks it.
        internal Layer LayerFor(string name, Layer like = null)
        {
            name = string.IsNullOrWhiteSpace(name) ? "0" : name.Trim();
            var l = FindLayer(name);
            if (l == null)
            {
                l = new Layer { Name = name, Doc = this };
                if (like != null) { l.Color = like.Color; l.Frozen = like.Frozen; l.Off = like.Off; }
                Layers.Add(l);
            }
            return l;
        }

        internal override void Release()
        {
            base.Release();
            foreach (var e in Ents.Concat(Blocks.SelectMany(b => b.Ents))) Free(e);
            foreach (var l in Layers) Free(l);
            Ents.Clear(); Blocks.Clear(); Layers.Clear();
        }
    }

    sealed class Iter : Native
    {
        internal FileData F;
        internal bool VisibleOnly, LinesOnly, Pick;
        internal double X, Y, R;
        Ent[] list = Array.Empty<Ent>();
        int pos;

        internal void Start() { list = F == null || F.Dead ? Array.Empty<Ent>() : F.Ents.ToArray(); pos = 0; }

        internal Ent Next() { while (pos < list.Length) { var e = list[pos++]; if (Accept(e)) return e; } return null; }

        bool Accept(Ent e)
        {
            if (e.Dead || e.Doc != F) return false;
            if (VisibleOnly && !e.Layer.Visible) return false;
            if (LinesOnly && e.Kind != RecType.PLine && e.Kind != RecType.Arc && e.Kind != RecType.Circle) return false;
            return !Pick || e.Plan().Any(p => Distance(p, X, Y) <= R);
        }

        internal override void Release() { base.Release(); list = Array.Empty<Ent>(); F = null; }
    }

    sealed class Ext : Native
    {
        internal bool Empty = true;
        internal double L, R, B, T; // min x, max x, min y, max y

        internal void Add(double x, double y)
        {
            if (Empty) { L = R = x; B = T = y; Empty = false; return; }
            L = Math.Min(L, x); R = Math.Max(R, x); B = Math.Min(B, y); T = Math.Max(T, y);
        }

        internal void Set(double top, double bottom, double left, double right)
        {
            (L, R, B, T) = (Math.Min(left, right), Math.Max(left, right), Math.Min(top, bottom), Math.Max(top, bottom));
            Empty = false;
        }

        internal void Grow(double dx, double dy)
        {
            if (Empty) return;
            double cx = (L + R) / 2, cy = (B + T) / 2, hw = Math.Max(0, (R - L) / 2 + dx), hh = Math.Max(0, (T - B) / 2 + dy);
            (L, R, B, T) = (cx - hw, cx + hw, cy - hh, cy + hh);
        }

        internal bool Within(double x, double y, double tx, double ty) => !Empty && x >= L - tx && x <= R + tx && y >= B - ty && y <= T + ty;
        internal V Corner(double x, double y) => Empty ? default : new V(x, y, 0);
    }

    sealed class Xform : Native { } // no setters exist, so every transform is the identity
    sealed class Reader : Native { internal bool XNorthing, NoAttribs, ClosedOnly; }
    sealed class Buf : Native { internal readonly List<Vx> Vx = new List<Vx>(); }
    sealed class WinRect : Native { internal int L, T, R, B; }
    sealed class WinPt : Native { internal int X, Y; }

    // ---------------------------------------------------------------- ASCII DXF reader

    sealed class Parser
    {
        readonly List<(int Code, string Value)> g;
        readonly Reader rd;
        readonly FileData file;

        Parser(List<(int, string)> pairs, Reader reader, FileData f) { g = pairs; rd = reader; file = f; }

        // The file's group code / value pairs, or a non-zero ReadDXF code.
        internal static uint Load(string path, out List<(int, string)> pairs)
        {
            pairs = new List<(int, string)>();
            byte[] bytes;
            try { bytes = File.ReadAllBytes(path); }
            catch (Exception) { return ReadNoFile; }
            if (Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 18)) == "AutoCAD Binary DXF") return ReadBinaryDxf;
            string text;
            try { text = new UTF8Encoding(false, true).GetString(bytes).TrimStart('\uFEFF'); }
            catch (DecoderFallbackException) { text = Encoding.Latin1.GetString(bytes); }
            return Pairs(text, out pairs);
        }

        internal static uint Pairs(string text, out List<(int, string)> pairs)
        {
            pairs = new List<(int, string)>();
            var lines = text.Split('\n');
            int n = lines.Length;
            while (n > 0 && lines[n - 1].Trim().Length == 0) n--;
            for (int i = 0; i + 1 < n; i += 2)
            {
                if (!int.TryParse(lines[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int code)) return ReadNotDxf;
                string v = lines[i + 1].TrimEnd('\r');
                pairs.Add((code, v));
                if (code == 0 && v.Trim() == "EOF") break;
            }
            return pairs.Exists(p => p.Item1 == 0 && p.Item2.Trim() == "SECTION") ? ReadOk : ReadNotDxf;
        }

        internal static void Build(List<(int, string)> pairs, Reader reader, FileData f)
        {
            var p = new Parser(pairs, reader, f);
            for (int i = 0; i + 1 < p.g.Count; i++)
            {
                if (!p.Is(i, 0, "SECTION")) continue;
                int end = p.Find(i + 2, "ENDSEC");
                switch (p.Val(i + 1))
                {
                    case "HEADER": p.Header(i + 2, end); break;
                    case "TABLES": p.Layers(i + 2, end); break;
                    case "BLOCKS": if (!reader.ClosedOnly) p.Blocks(i + 2, end); break;
                    case "ENTITIES": p.Entities(i + 2, end, f.Ents); break;
                }
                i = end;
            }
        }

        string Val(int i) => g[i].Value.Trim();
        bool Is(int i, int code, string v) => g[i].Code == code && Val(i) == v;
        int Find(int i, string v) { while (i < g.Count && !Is(i, 0, v)) i++; return i; }
        int NextRecord(int i, int end) { while (i < end && g[i].Code != 0) i++; return i; }
        bool IsRecord(int i, int end, string type) => i < end && Val(i) == type;
        double Num(int i) => double.TryParse(g[i].Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;

        static string Unescape(string s) =>
            s.Contains("\\U+") ? Regex.Replace(s, @"\\U\+([0-9A-Fa-f]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString()) : s;

        // The groups of one record (an entity, table entry or block header): pairs From .. To-1.
        readonly struct Rec
        {
            readonly Parser p;
            internal readonly int From, To;
            internal Rec(Parser parser, int from, int to) { p = parser; From = from; To = to; }
            internal int Find(int code) { for (int i = From; i < To; i++) if (p.g[i].Code == code) return i; return -1; }
            internal double Num(int code, double otherwise = 0) { int i = Find(code); return i < 0 ? otherwise : p.Num(i); }
            internal int Int(int code, int otherwise) => (int)Num(code, otherwise);
            internal string Str(int code, string otherwise) { int i = Find(code); return i < 0 ? otherwise : Unescape(p.g[i].Value); }
            internal V Pt(int code) => new V(Num(code), Num(code + 10), Num(code + 20));
            internal V Extrusion() => new V(Num(210), Num(220), Num(230, 1)).Unit();

            // The first and second 1000 strings under XDATA application XDataApp.
            internal (string, string) XName()
            {
                var s = new List<string>();
                for (int i = From; i < To; i++)
                    if (p.g[i].Code == 1001 && p.Val(i).Equals(XDataApp, StringComparison.OrdinalIgnoreCase))
                        for (int k = i + 1; k < To && p.g[k].Code != 1001; k++)
                            if (p.g[k].Code == 1000) s.Add(Unescape(p.g[k].Value));
                return (s.ElementAtOrDefault(0) ?? "", s.ElementAtOrDefault(1) ?? "");
            }
        }

        void Header(int i, int end)
        {
            for (; i < end; i++)
                if (Is(i, 9, "$INSUNITS"))
                    for (int k = i + 1; k < end && g[k].Code != 9; k++) if (g[k].Code == 70) file.Unit = (int)Num(k);
        }

        void Layers(int i, int end)
        {
            for (; i < end; i++)
            {
                if (!Is(i, 0, "LAYER")) continue;
                var r = new Rec(this, i + 1, NextRecord(i + 1, end));
                var l = file.LayerFor(r.Str(2, "0"));
                int color = r.Int(62, 7);
                l.Color = Math.Abs(color);
                l.Off = color < 0;
                l.Frozen = (r.Int(70, 0) & 1) != 0;
            }
        }

        void Blocks(int i, int end)
        {
            while (i < end)
            {
                if (!Is(i, 0, "BLOCK")) { i++; continue; }
                int head = NextRecord(i + 1, end), stop = Math.Min(Find(head, "ENDBLK"), end);
                var r = new Rec(this, i + 1, head);
                var b = new Block { Name = r.Str(2, "").Trim(), Base = r.Pt(10), Flags = r.Int(70, 0) };
                Entities(head, stop, b.Ents);
                file.Blocks.Add(b);
                i = stop + 1;
            }
        }

        void Entities(int i, int end, List<Ent> into)
        {
            while (i < end)
            {
                if (g[i].Code != 0) { i++; continue; }
                string type = Val(i);
                int j = NextRecord(i + 1, end);
                var r = new Rec(this, i + 1, j);
                Ent e = null;
                switch (type)
                {
                    case "POINT": e = new Point { P = r.Pt(10) }; break;
                    case "LINE": var line = new PLine(); line.Vx.Add(new Vx(r.Pt(10), 0)); line.Vx.Add(new Vx(r.Pt(11), 0)); e = line; break;
                    case "LWPOLYLINE": e = LwPolyline(r); break;
                    case "POLYLINE": e = Polyline(r, ref j, end); break;
                    case "ARC": e = new Arc { N = r.Extrusion(), C = r.Pt(10), R = r.Num(40), A0 = r.Num(50), A1 = r.Num(51) }; break;
                    case "CIRCLE": e = new Circle { N = r.Extrusion(), C = r.Pt(10), R = r.Num(40) }; break;
                    case "TEXT":
                        e = new Text
                        {
                            N = r.Extrusion(), Ins = r.Pt(10), Align = r.Find(11) >= 0 ? r.Pt(11) : r.Pt(10), Height = r.Num(40),
                            Str = r.Str(1, ""), Angle = r.Num(50), XScale = r.Num(41, 1), Oblique = r.Num(51),
                            Flags = r.Int(71, 0), HAlign = r.Int(72, 0), VAlign = r.Int(73, 0)
                        };
                        break;
                    case "3DFACE":
                        var face = new Face();
                        for (int k = 0; k < 4; k++) face.C[k].P = k > 0 && r.Find(10 + k) < 0 ? face.C[k - 1].P : r.Pt(10 + k);
                        e = face;
                        break;
                    case "INSERT": e = InsertWithAttribs(r, ref j, end); break;
                }
                if (e != null && (!rd.ClosedOnly || IsArea(e)))
                {
                    e.Doc = file;
                    e.Layer = file.LayerFor(r.Str(8, "0"));
                    e.Color = r.Int(62, 256);
                    (e.Name, e.Desc) = r.XName();
                    if (rd.XNorthing) e.MirrorXY();
                    into.Add(e);
                }
                i = j;
            }
        }

        PLine LwPolyline(Rec r)
        {
            var pl = new PLine { N = r.Extrusion(), Closed = (r.Int(70, 0) & 1) != 0 };
            double z = r.Num(38);
            for (int k = r.From; k < r.To; k++)
            {
                int code = g[k].Code;
                if (code == 10) pl.Vx.Add(new Vx(new V(Num(k), 0, z), 0));
                else if (pl.Vx.Count > 0 && code == 20) pl.Vx[^1] = pl.Vx[^1] with { P = pl.Vx[^1].P with { Y = Num(k) } };
                else if (pl.Vx.Count > 0 && code == 42) pl.Vx[^1] = pl.Vx[^1] with { B = Num(k) };
            }
            return pl;
        }

        // POLYLINE, its VERTEXes and SEQEND. 2D: OCS vertices at the polyline's elevation; 3D (flag 8): WCS vertices.
        PLine Polyline(Rec r, ref int j, int end)
        {
            int flags = r.Int(70, 0);
            bool is3d = (flags & 8) != 0, mesh = (flags & (16 | 64)) != 0;
            var pl = new PLine { Closed = (flags & 1) != 0, N = is3d ? ZAxis : r.Extrusion() };
            double z = r.Pt(10).Z;
            for (; IsRecord(j, end, "VERTEX"); j = NextRecord(j + 1, end))
            {
                var v = new Rec(this, j + 1, NextRecord(j + 1, end));
                if ((v.Int(70, 0) & 16) != 0) continue; // spline frame control point
                var p = v.Pt(10);
                pl.Vx.Add(new Vx(is3d ? p : p with { Z = z }, v.Num(42)));
            }
            if (IsRecord(j, end, "SEQEND")) j = NextRecord(j + 1, end);
            return mesh ? null : pl;
        }

        Insert InsertWithAttribs(Rec r, ref int j, int end)
        {
            var ins = new Insert
            {
                Block = r.Str(2, "").Trim(), N = r.Extrusion(), P = r.Pt(10),
                Scale = new V(r.Num(41, 1), r.Num(42, 1), r.Num(43, 1)), Rotation = r.Num(50)
            };
            bool any = false;
            for (; IsRecord(j, end, "ATTRIB"); j = NextRecord(j + 1, end))
            {
                any = true;
                var a = new Rec(this, j + 1, NextRecord(j + 1, end));
                if (!rd.NoAttribs) ins.Attribs.Add((a.Str(2, "").Trim(), a.Str(1, "").Trim()));
            }
            if (any && IsRecord(j, end, "SEQEND")) j = NextRecord(j + 1, end);
            return ins;
        }
    }

    // ================================================================ functions

    // ---- NativeDxfReader
    internal static IntPtr new_NativeDxfReader(bool bIsXNorthing) => New(new Reader { XNorthing = bIsXNorthing });
    internal static void delete_NativeDxfReader(IntPtr self) => Delete<Reader>(self);
    internal static void NativeDxfReader_IgnoreAttributes(IntPtr self) => Do<Reader>(self, r => r.NoAttribs = true);

    // ---- NativeClosedAreaDxfReader: the same reader keeping only closed areas
    internal static IntPtr new_NativeClosedAreaDxfReader__SWIG_0(bool bIsXNorthing) => New(new Reader { XNorthing = bIsXNorthing, ClosedOnly = true });
    internal static IntPtr new_NativeClosedAreaDxfReader__SWIG_1() => new_NativeClosedAreaDxfReader__SWIG_0(false);
    internal static void delete_NativeClosedAreaDxfReader(IntPtr self) => Delete<Reader>(self);
    internal static uint NativeClosedAreaDxfReader_ReadDXF(IntPtr self, string fileName, IntPtr dxfFile) => NativeDxfReader_ReadDXF(self, fileName, dxfFile);
    internal static void NativeClosedAreaDxfReader_IgnoreAttributes(IntPtr self) => NativeDxfReader_IgnoreAttributes(self);

    static bool IsArea(Ent e) => e.Kind == RecType.Circle || e is PLine p && p.Vx.Count > 2 && (p.Closed || p.Vx[0].P == p.Vx[^1].P);

    internal static uint NativeDxfReader_ReadDXF(IntPtr self, string fileName, IntPtr dxfFile)
    {
        uint code = Parser.Load(fileName, out var pairs); // the file is read outside the lock
        if (code != ReadOk) return code;
        lock (Gate)
        {
            var reader = Get<Reader>(self);
            var file = Get<FileData>(dxfFile);
            if (reader == null || file == null) return ReadBadHandle;
            Parser.Build(pairs, reader, file);
            return ReadOk;
        }
    }

    // ---- NativeDxfFile
    internal static IntPtr new_NativeDxfFile() => New(new FileData());
    internal static void delete_NativeDxfFile(IntPtr self) => Delete<FileData>(self);
    internal static void NativeDxfFile_SetDocUnit(IntPtr self, int iDocUnit) => Do<FileData>(self, f => f.Unit = iDocUnit);
    internal static int NativeDxfFile_GetLayerCount(IntPtr self) => With<FileData, int>(self, f => f.Layers.Count);
    internal static IntPtr NativeDxfFile_AddLayer(IntPtr self, string layerName) => With<FileData, IntPtr>(self, f => H(f.LayerFor(layerName)));
    internal static IntPtr NativeDxfFile_GetLayer(IntPtr self, string layerName) => With<FileData, IntPtr>(self, f => H(f.FindLayer(layerName)));
    internal static IntPtr NativeDxfFile_GetLayer__SWIG_0(IntPtr self, int iIndex) =>
        With<FileData, IntPtr>(self, f => iIndex >= 0 && iIndex < f.Layers.Count ? H(f.Layers[iIndex]) : IntPtr.Zero);
    internal static void NativeDxfFile_SetEmptyExtents(IntPtr self) { } // extents are computed on each GetExtents: nothing cached

    internal static IntPtr NativeDxfFile_GetExtents(IntPtr self, bool bVisibleOnly)
    {
        lock (Gate)
        {
            var x = new Ext();
            var f = Get<FileData>(self);
            if (f != null)
                foreach (var e in f.Ents.Where(e => !bVisibleOnly || e.Layer.Visible)) AddBox(e, x);
            return H(x);
        }
    }

    internal static void NativeDxfFile_AddEntity(IntPtr self, IntPtr entity) => Do<FileData, Ent>(self, entity, (f, e) =>
    {
        if (e.Doc != null) return;
        e.Doc = f;
        e.Layer = f.LayerFor(e.Layer?.Name, e.Layer);
        Free(e.OwnLayer);
        e.OwnLayer = null;
        f.Ents.Add(e);
    });

    internal static bool NativeDxfFile_GetDxfPointBlock(IntPtr self, IntPtr dxfEntity, StringBuilder name, StringBuilder desc, IntPtr location)
    {
        lock (Gate)
        {
            if (!(Get<Ent>(dxfEntity) is Insert ins) || !ins.IsPointBlock) return false;
            var (n, d) = ins.PointData();
            Write(name, n);
            Write(desc, d);
            var loc = Get<Loc>(location);
            if (loc != null) loc.P = Wcs(ins.N, ins.P);
            return true;
        }
    }

    internal static bool NativeDxfFile_GetDxfArcBlock(IntPtr self, IntPtr dxfEntity, StringBuilder name) => NamedEntity(dxfEntity, RecType.Arc, name);
    internal static bool NativeDxfFile_GetDxfCircleBlock(IntPtr self, IntPtr dxfEntity, StringBuilder name) => NamedEntity(dxfEntity, RecType.Circle, name);

    static bool NamedEntity(IntPtr entity, RecType kind, StringBuilder name) =>
        With<Ent, bool>(entity, e => e.Kind == kind && e.Name.Length > 0 && Write(name, e.Name));

    internal static void NativeDxfFile_StripStakeoutPoints(IntPtr self) => Do<FileData>(self, f =>
    {
        foreach (var e in f.Ents.Where(e => e is Insert i && i.IsPointBlock).ToList()) { f.Ents.Remove(e); Free(e); }
    });

    // ---- iterators
    static IntPtr NewIter(IntPtr file, bool visibleOnly, bool linesOnly, bool pick = false, double x = 0, double y = 0, double r = 0)
    {
        lock (Gate)
        {
            var it = new Iter { F = Get<FileData>(file), VisibleOnly = visibleOnly, LinesOnly = linesOnly, Pick = pick, X = x, Y = y, R = r };
            it.Start();
            return H(it);
        }
    }

    internal static IntPtr new_NativeDxfObjectIterator(IntPtr dxfFile, bool visibleOnly) => NewIter(dxfFile, visibleOnly, false);
    internal static void delete_NativeDxfObjectIterator(IntPtr self) => Delete<Iter>(self);
    internal static void NativeDxfObjectIterator_StartIterate(IntPtr self) => Do<Iter>(self, it => it.Start());
    internal static IntPtr NativeDxfObjectIterator_Iterate(IntPtr self) => With<Iter, IntPtr>(self, it => H(it.Next()));

    internal static IntPtr new_NativeDxfLineIterator__SWIG_0(IntPtr dxfFile, double x, double y, double dSearchRadius, bool visibleOnly) =>
        NewIter(dxfFile, visibleOnly, true, true, x, y, dSearchRadius);
    internal static IntPtr new_NativeDxfLineIterator__SWIG_1(IntPtr dxfFile, bool visibleOnly) => NewIter(dxfFile, visibleOnly, true);
    internal static void delete_NativeDxfLineIterator(IntPtr self) => Delete<Iter>(self);
    internal static void NativeDxfLineIterator_StartIterate(IntPtr self) => Do<Iter>(self, it => it.Start());
    internal static IntPtr NativeDxfLineIterator_Iterate(IntPtr self) => With<Iter, IntPtr>(self, it => H(it.Next()));

    // ---- NativeDxfLocation
    internal static IntPtr new_NativeDxfLocation__SWIG_0(double x, double y, double z) => New(new Loc { P = new V(x, y, z) });
    internal static IntPtr new_NativeDxfLocation__SWIG_1() => New(new Loc());
    internal static IntPtr new_NativeDxfLocation__SWIG_2(IntPtr src) { lock (Gate) return H(new Loc { P = Get<Loc>(src)?.P ?? default }); }
    internal static void NativeDxfLocation_SetLocation__SWIG_0(IntPtr self, double x, double y, double z) => Do<Loc>(self, l => l.P = new V(x, y, z));
    internal static void NativeDxfLocation_SetLocation__SWIG_1(IntPtr self, IntPtr src) => Do<Loc, Loc>(self, src, (l, s) => l.P = s.P);
    internal static void NativeDxfLocation_Invalidate(IntPtr self) => Do<Loc>(self, l => l.P = MissingV);
    internal static void NativeDxfLocation_GetPosition(IntPtr self, out double x, out double y, out double z) { var p = With<Loc, V>(self, l => l.P, MissingV); (x, y, z) = (p.X, p.Y, p.Z); }
    internal static void delete_NativeDxfLocation(IntPtr self) => Delete<Loc>(self);

    // ---- NativeDxfEntity (base handle = derived handle)
    internal static IntPtr NativeDxfPLine_SWIGUpcast(IntPtr p) => p;
    internal static IntPtr NativeDxfPoint_SWIGUpcast(IntPtr p) => p;
    internal static IntPtr NativeDxfText_SWIGUpcast(IntPtr p) => p;
    internal static IntPtr NativeDxfArc_SWIGUpcast(IntPtr p) => p;
    internal static IntPtr NativeDxfCircle_SWIGUpcast(IntPtr p) => p;
    internal static IntPtr NativeDxf3dFace_SWIGUpcast(IntPtr p) => p;

    internal static IntPtr NativeDxfEntity_GetLayer(IntPtr self) => With<Ent, IntPtr>(self, e => H(e.Layer));
    internal static int NativeDxfEntity_GetRecType(IntPtr self) => With<Ent, int>(self, e => (int)e.Kind);
    internal static int NativeDxfEntity_GetColorIndex(IntPtr self) => With<Ent, int>(self, e => e.Color, 7); // not 256: the wrapper would ask a missing layer
    internal static void NativeDxfEntity_SetColor(IntPtr self, int color) => Do<Ent>(self, e => e.Color = color);

    internal static void NativeDxfEntity_SetLayer(IntPtr self, IntPtr layer) => Do<Ent, Layer>(self, layer, (e, l) => e.Layer = e.Doc != null && l.Doc != e.Doc ? e.Doc.LayerFor(l.Name, l) : l);

    // GetExtents: widens the extents by the entity's plan box (every transform is the identity).
    internal static bool NativeDxfEntity_GetExtents(IntPtr self, IntPtr extents, IntPtr dxfTransform) => With<Ent, Ext, bool>(self, extents, AddBox);

    // Widens x by the entity's plan box; false when the entity has no geometry.
    static bool AddBox(Ent e, Ext x)
    {
        bool any = false;
        foreach (var (px, py) in e.Plan().SelectMany(BoxPoints)) { x.Add(px, py); any = true; }
        return any;
    }

    static IntPtr NameOf(IntPtr self) => With<Ent, IntPtr>(self, e => e.Pin(0, e.Name));

    // ---- NativeDxfPoint
    internal static IntPtr new_NativeDxfPoint() => NewFree(new Point());
    internal static void delete_NativeDxfPoint(IntPtr self) => Delete<Point>(self);
    internal static IntPtr NativeDxfPoint_GetLocation(IntPtr self) => LocOf<Point>(self, p => p.P);
    internal static void NativeDxfPoint_SetLocation(IntPtr self, IntPtr loc) => Do<Point, Loc>(self, loc, (p, l) => p.P = l.P);

    // ---- NativeDxfPLine
    internal static IntPtr new_NativeDxfPLine() => NewFree(new PLine());
    internal static void delete_NativeDxfPLine(IntPtr self) => Delete<PLine>(self);
    internal static IntPtr NativeDxfPLine_GetVertexWcsLoc(IntPtr self, int i) => LocOf<PLine>(self, p => i >= 0 && i < p.Vx.Count ? Wcs(p.N, p.Vx[i].P) : MissingV);
    internal static void NativeDxfPLine_GetBulge(IntPtr self, out double dBulge, int i) => dBulge = With<PLine, double>(self, p => i >= 0 && i < p.Vx.Count ? (p.N.Z < 0 ? -p.Vx[i].B : p.Vx[i].B) : 0);
    internal static IntPtr NativeDxfPLine_GetName(IntPtr self) => NameOf(self);
    internal static bool NativeDxfPLine_HasBulge(IntPtr self, int i) => With<PLine, bool>(self, p => i >= 0 && i < p.Vx.Count && p.Vx[i].B != 0);
    internal static int NativeDxfPLine_GetVertexCount(IntPtr self) => With<PLine, int>(self, p => p.Vx.Count);
    internal static void NativeDxfPLine_SetClosed(IntPtr self, bool bClosed) => Do<PLine>(self, p => p.Closed = bClosed);
    internal static bool NativeDxfPLine_IsClosed(IntPtr self) => With<PLine, bool>(self, p => p.Closed);

    // GetBulgeAsOcsArc: fills the caller's arc with segment i's arc (OCS centre, radius, angles, the pline's extrusion).
    internal static bool NativeDxfPLine_GetBulgeAsOcsArc(IntPtr self, int iVertex, IntPtr arc) => With<PLine, Arc, bool>(self, arc, (p, a) =>
    {
        if (!p.BulgeArc(iVertex, out var c, out var r, out var a0, out var a1)) return false;
        (a.C, a.R, a.A0, a.A1, a.N) = (c, r, a0, a1, p.N);
        return true;
    });

    // SetOcsVertices: copies the buffer's OCS vertices and bulges (the buffer stays the caller's).
    internal static void NativeDxfPLine_SetOcsVertices(IntPtr self, IntPtr buffer) => Do<PLine, Buf>(self, buffer, (p, b) => { p.Vx.Clear(); p.Vx.AddRange(b.Vx); });

    // ---- NativeDxf3dVertexBuffer
    internal static IntPtr new_NativeDxf3dVertexBuffer() => New(new Buf());
    internal static void delete_NativeDxf3dVertexBuffer(IntPtr self) => Delete<Buf>(self);
    internal static void NativeDxf3dVertexBuffer_AddVertex(IntPtr self, double x, double y, double z, double dBulge) => Do<Buf>(self, b => b.Vx.Add(new Vx(new V(x, y, z), dBulge)));
    internal static void NativeDxf3dVertexBuffer_RemoveAll(IntPtr self) => Do<Buf>(self, b => b.Vx.Clear());
    internal static bool NativeDxf3dVertexBuffer_IsClosed(IntPtr self) => With<Buf, bool>(self, b => b.Vx.Count > 2 && b.Vx[0].P == b.Vx[^1].P); // first vertex repeated last

    // ---- NativeDxfArc
    internal static IntPtr new_NativeDxfArc() => NewFree(new Arc());
    internal static void delete_NativeDxfArc(IntPtr self) => Delete<Arc>(self);
    internal static IntPtr NativeDxfArc_GetWcsCenter(IntPtr self) => LocOf<Arc>(self, a => Wcs(a.N, a.C));
    internal static IntPtr NativeDxfArc_GetWcsStartLocation(IntPtr self) => LocOf<Arc>(self, a => a.At(a.N.Z < 0 ? a.A1 : a.A0));
    internal static IntPtr NativeDxfArc_GetWcsEndLocation(IntPtr self) => LocOf<Arc>(self, a => a.At(a.N.Z < 0 ? a.A0 : a.A1));
    internal static void NativeDxfArc_SetOcsCenter(IntPtr self, IntPtr center) => Do<Arc, Loc>(self, center, (a, l) => a.C = l.P);
    internal static void NativeDxfArc_SetRadius(IntPtr self, double dRadius) => Do<Arc>(self, a => a.R = dRadius);
    internal static void NativeDxfArc_SetStartAngle(IntPtr self, double dAngle) => Do<Arc>(self, a => a.A0 = dAngle);
    internal static void NativeDxfArc_SetEndAngle(IntPtr self, double dAngle) => Do<Arc>(self, a => a.A1 = dAngle);
    internal static IntPtr NativeDxfArc_GetName(IntPtr self) => NameOf(self);
    internal static void NativeDxfArc_GetStartAngle(IntPtr self, out double dStartAngle) => dStartAngle = With<Arc, double>(self, a => a.A0);
    internal static void NativeDxfArc_GetRadius(IntPtr self, out double dRadius) => dRadius = With<Arc, double>(self, a => a.R);
    internal static void NativeDxfArc_GetEndAngle(IntPtr self, out double dEndAngle) => dEndAngle = With<Arc, double>(self, a => a.A1);

    // ---- NativeDxfCircle
    internal static IntPtr new_NativeDxfCircle() => NewFree(new Circle());
    internal static void delete_NativeDxfCircle(IntPtr self) => Delete<Circle>(self);
    internal static IntPtr NativeDxfCircle_GetWcsCenter(IntPtr self) => LocOf<Circle>(self, c => Wcs(c.N, c.C));
    internal static void NativeDxfCircle_SetOcsCenter(IntPtr self, IntPtr center) => Do<Circle, Loc>(self, center, (c, l) => c.C = l.P);
    internal static void NativeDxfCircle_SetRadius(IntPtr self, double dRadius) => Do<Circle>(self, c => c.R = dRadius);
    internal static IntPtr NativeDxfCircle_GetName(IntPtr self) => NameOf(self);
    internal static void NativeDxfCircle_GetRadius(IntPtr self, out double dRadius) => dRadius = With<Circle, double>(self, c => c.R);

    // ---- NativeDxfText (locations, angles and flags as the DXF stores them: OCS, degrees, 71 bit 2 backward, bit 4 upside down)
    internal static IntPtr new_NativeDxfText() => NewFree(new Text());
    internal static void delete_NativeDxfText(IntPtr self) => Delete<Text>(self);
    internal static IntPtr NativeDxfText_GetInsertionLoc(IntPtr self) => LocOf<Text>(self, t => t.Ins);
    internal static void NativeDxfText_SetInsertionLoc(IntPtr self, IntPtr loc) => Do<Text, Loc>(self, loc, (t, l) => t.Ins = l.P);
    internal static IntPtr NativeDxfText_GetAlignmentLoc(IntPtr self) => LocOf<Text>(self, t => t.Align);
    internal static void NativeDxfText_SetAlignmentLoc(IntPtr self, IntPtr loc) => Do<Text, Loc>(self, loc, (t, l) => t.Align = l.P);
    internal static void NativeDxfText_SetHeight(IntPtr self, double v) => Do<Text>(self, t => t.Height = v);
    internal static void NativeDxfText_SetAngle(IntPtr self, double v) => Do<Text>(self, t => t.Angle = v);
    internal static void NativeDxfText_SetXScale(IntPtr self, double v) => Do<Text>(self, t => t.XScale = v);
    internal static void NativeDxfText_SetObliqueAngle(IntPtr self, double v) => Do<Text>(self, t => t.Oblique = v);
    internal static bool NativeDxfText_IsBackward(IntPtr self) => With<Text, bool>(self, t => (t.Flags & 2) != 0);
    internal static void NativeDxfText_SetIsBackward(IntPtr self, bool on) => Do<Text>(self, t => t.Flag(2, on));
    internal static bool NativeDxfText_IsUpsideDown(IntPtr self) => With<Text, bool>(self, t => (t.Flags & 4) != 0);
    internal static void NativeDxfText_SetIsUpsideDown(IntPtr self, bool on) => Do<Text>(self, t => t.Flag(4, on));
    internal static IntPtr NativeDxfText_GetText(IntPtr self) => With<Text, IntPtr>(self, t => t.Pin(1, t.Str));
    internal static void NativeDxfText_SetText(IntPtr self, string text) => Do<Text>(self, t => t.Str = text ?? "");
    internal static int NativeDxfText_GetVerticalAlignment(IntPtr self) => With<Text, int>(self, t => t.VAlign);
    internal static void NativeDxfText_SetVerticalAlignment(IntPtr self, int v) => Do<Text>(self, t => t.VAlign = v);
    internal static int NativeDxfText_GetHorizontalAlignment(IntPtr self) => With<Text, int>(self, t => t.HAlign);
    internal static void NativeDxfText_SetHorizontalAlignment(IntPtr self, int v) => Do<Text>(self, t => t.HAlign = v);
    internal static void NativeDxfText_GetObliqueAngle(IntPtr self, out double v) => v = With<Text, double>(self, t => t.Oblique);
    internal static void NativeDxfText_GetXScale(IntPtr self, out double v) => v = With<Text, double>(self, t => t.XScale);
    internal static void NativeDxfText_GetHeight(IntPtr self, out double v) => v = With<Text, double>(self, t => t.Height);
    internal static void NativeDxfText_GetAngle(IntPtr self, out double v) => v = With<Text, double>(self, t => t.Angle);

    // ---- NativeDxf3dFace (corner getters hand out the face's own corner: writes through it change the face)
    internal static IntPtr new_NativeDxf3dFace() => NewFree(new Face());
    internal static void delete_NativeDxf3dFace(IntPtr self) => Delete<Face>(self);
    internal static void NativeDxf3dFace_m_loc1_set(IntPtr self, IntPtr loc) => Do<Face, Loc>(self, loc, (f, l) => f.C[0].P = l.P);
    internal static void NativeDxf3dFace_m_loc2_set(IntPtr self, IntPtr loc) => Do<Face, Loc>(self, loc, (f, l) => f.C[1].P = l.P);
    internal static void NativeDxf3dFace_m_loc3_set(IntPtr self, IntPtr loc) => Do<Face, Loc>(self, loc, (f, l) =>
    {
        if (f.C[3].P == f.C[2].P) f.C[3].P = l.P; // a triangle's fourth corner follows its third
        f.C[2].P = l.P;
    });
    internal static IntPtr NativeDxf3dFace_m_loc1_get(IntPtr self) => With<Face, IntPtr>(self, f => H(f.C[0]));
    internal static IntPtr NativeDxf3dFace_m_loc2_get(IntPtr self) => With<Face, IntPtr>(self, f => H(f.C[1]));
    internal static IntPtr NativeDxf3dFace_m_loc3_get(IntPtr self) => With<Face, IntPtr>(self, f => H(f.C[2]));

    // ---- NativeDxfLayer (a layer made by new_ belongs to no file: name "0", colour 7, no entities)
    internal static IntPtr new_NativeDxfLayer() => New(new Layer());
    internal static void delete_NativeDxfLayer(IntPtr self) => Delete<Layer>(self);
    internal static IntPtr NativeDxfLayer_LayerName(IntPtr self) => With<Layer, IntPtr>(self, l => l.Pin(0, l.Name));
    internal static int NativeDxfLayer_GetEntityCount(IntPtr self) => With<Layer, int>(self, l => l.Doc?.Ents.Count(e => e.Layer == l) ?? 0);
    internal static int NativeDxfLayer_GetLayerColor(IntPtr self) => With<Layer, int>(self, l => l.Color, 7);
    internal static void NativeDxfLayer_SetLayerColor(IntPtr self, int iColor) => Do<Layer>(self, l => l.Color = iColor);
    internal static void NativeDxfLayer_m_bFrozen_set(IntPtr self, bool value) => Do<Layer>(self, l => l.Frozen = value);
    internal static bool NativeDxfLayer_m_bFrozen_get(IntPtr self) => With<Layer, bool>(self, l => l.Frozen);

    // ---- NativeDxfExtents: constructor and SetExtents take top, bottom, left, right; GetExtent gives left, top, right, bottom
    internal static IntPtr new_NativeDxfExtents__SWIG_0() => New(new Ext());
    internal static IntPtr new_NativeDxfExtents__SWIG_1(double top, double bottom, double left, double right) { var x = new Ext(); x.Set(top, bottom, left, right); return New(x); }
    internal static IntPtr new_NativeDxfExtents__SWIG_2(IntPtr src) { lock (Gate) { var s = Get<Ext>(src); return H(s == null ? new Ext() : new Ext { Empty = s.Empty, L = s.L, R = s.R, B = s.B, T = s.T }); } }
    internal static IntPtr NativeDxfExtents_GetTopLeft(IntPtr self) => LocOf<Ext>(self, x => x.Corner(x.L, x.T));
    internal static IntPtr NativeDxfExtents_GetTopRight(IntPtr self) => LocOf<Ext>(self, x => x.Corner(x.R, x.T));
    internal static IntPtr NativeDxfExtents_GetBottomLeft(IntPtr self) => LocOf<Ext>(self, x => x.Corner(x.L, x.B));
    internal static IntPtr NativeDxfExtents_GetBottomRight(IntPtr self) => LocOf<Ext>(self, x => x.Corner(x.R, x.B));
    internal static void NativeDxfExtents_SetExtents(IntPtr self, double top, double bottom, double left, double right) => Do<Ext>(self, x => x.Set(top, bottom, left, right));
    internal static void NativeDxfExtents_UnionExtents(IntPtr self, IntPtr other) => Do<Ext, Ext>(self, other, (x, o) => { if (!o.Empty) { x.Add(o.L, o.B); x.Add(o.R, o.T); } });
    internal static void NativeDxfExtents_AddPoint__SWIG_0(IntPtr self, IntPtr loc) => Do<Ext, Loc>(self, loc, (x, l) => x.Add(l.P.X, l.P.Y));
    internal static void NativeDxfExtents_AddPoint__SWIG_1(IntPtr self, double x, double y, double z) => Do<Ext>(self, e => e.Add(x, y));
    internal static void NativeDxfExtents_AdjustBorder(IntPtr self, double dValue) => Do<Ext>(self, x => x.Grow(dValue, dValue));
    internal static void NativeDxfExtents_AdjustMins(IntPtr self, double dX, double dY) => Do<Ext>(self, x => x.Grow(Math.Max(0, (dX - (x.R - x.L)) / 2), Math.Max(0, (dY - (x.T - x.B)) / 2))); // at least dX wide, dY high
    internal static void NativeDxfExtents_InflateExtents(IntPtr self, double dX, double dY) => Do<Ext>(self, x => x.Grow(dX, dY));
    internal static void NativeDxfExtents_DeflateExtents(IntPtr self, double dX, double dY) => Do<Ext>(self, x => x.Grow(-dX, -dY));
    internal static bool NativeDxfExtents_IsPointWithinExtents__SWIG_0(IntPtr self, double dx, double dy) => With<Ext, bool>(self, x => x.Within(dx, dy, 0, 0));
    internal static bool NativeDxfExtents_IsPointWithinExtents__SWIG_1(IntPtr self, IntPtr loc) => NativeDxfExtents_IsPointWithinExtents__SWIG_3(self, loc, 0, 0);
    internal static bool NativeDxfExtents_IsPointWithinExtents__SWIG_2(IntPtr self, IntPtr loc, double fudge) => NativeDxfExtents_IsPointWithinExtents__SWIG_3(self, loc, fudge, fudge);
    internal static bool NativeDxfExtents_IsPointWithinExtents__SWIG_3(IntPtr self, IntPtr loc, double tx, double ty) => With<Ext, Loc, bool>(self, loc, (x, l) => x.Within(l.P.X, l.P.Y, tx, ty)); // tolerances in x and y
    internal static bool NativeDxfExtents_IsEmpty(IntPtr self) => With<Ext, bool>(self, x => x.Empty, true);
    internal static void delete_NativeDxfExtents(IntPtr self) => Delete<Ext>(self);

    internal static void NativeDxfExtents_GetExtent(IntPtr self, out double dLeft, out double dTop, out double dRight, out double dBottom) =>
        (dLeft, dTop, dRight, dBottom) = With<Ext, (double, double, double, double)>(self, x => x.Empty ? default : (x.L, x.T, x.R, x.B));

    // ---- NativeDxfTransform: the identity (scales 1, offsets 0, angle 0, no parent)
    internal static IntPtr new_NativeDxfTransform() => New(new Xform());
    internal static void delete_NativeDxfTransform(IntPtr self) => Delete<Xform>(self);
    internal static void NativeDxfTransform_GetScaleX(IntPtr self, out double v) => v = 1;
    internal static void NativeDxfTransform_GetScaleY(IntPtr self, out double v) => v = 1;
    internal static void NativeDxfTransform_GetScaleZ(IntPtr self, out double v) => v = 1;
    internal static void NativeDxfTransform_GetOffsetX(IntPtr self, out double v) => v = 0;
    internal static void NativeDxfTransform_GetOffsetY(IntPtr self, out double v) => v = 0;
    internal static void NativeDxfTransform_GetOffsetZ(IntPtr self, out double v) => v = 0;
    internal static void NativeDxfTransform_GetAngle(IntPtr self, out double v) => v = 0;
    internal static IntPtr NativeDxfTransform_GetParentTransform(IntPtr self) => IntPtr.Zero;
    internal static bool NativeDxfTransform_HasParentTransform(IntPtr self) => false;

    // ---- NativeWindowRect, NativeWindowPoint (device pixels)
    internal static IntPtr new_NativeWindowRect() => New(new WinRect());
    internal static void delete_NativeWindowRect(IntPtr self) => Delete<WinRect>(self);
    internal static void NativeWindowRect_left_set(IntPtr self, int v) => Do<WinRect>(self, r => r.L = v);
    internal static int NativeWindowRect_left_get(IntPtr self) => With<WinRect, int>(self, r => r.L);
    internal static void NativeWindowRect_top_set(IntPtr self, int v) => Do<WinRect>(self, r => r.T = v);
    internal static int NativeWindowRect_top_get(IntPtr self) => With<WinRect, int>(self, r => r.T);
    internal static void NativeWindowRect_right_set(IntPtr self, int v) => Do<WinRect>(self, r => r.R = v);
    internal static int NativeWindowRect_right_get(IntPtr self) => With<WinRect, int>(self, r => r.R);
    internal static void NativeWindowRect_bottom_set(IntPtr self, int v) => Do<WinRect>(self, r => r.B = v);
    internal static int NativeWindowRect_bottom_get(IntPtr self) => With<WinRect, int>(self, r => r.B);
    internal static IntPtr new_NativeWindowPoint() => New(new WinPt());
    internal static void delete_NativeWindowPoint(IntPtr self) => Delete<WinPt>(self);
    internal static void NativeWindowPoint_x_set(IntPtr self, int v) => Do<WinPt>(self, p => p.X = v);
    internal static int NativeWindowPoint_x_get(IntPtr self) => With<WinPt, int>(self, p => p.X);
    internal static void NativeWindowPoint_y_set(IntPtr self, int v) => Do<WinPt>(self, p => p.Y = v);
    internal static int NativeWindowPoint_y_get(IntPtr self) => With<WinPt, int>(self, p => p.Y);

    // ---- SCS900DxfUnmanagedLib heaps: managed memory needs no native heap
    internal static void InitializeDxfHeaps() { }
    internal static void DestroyDxfHeaps() { }
}
