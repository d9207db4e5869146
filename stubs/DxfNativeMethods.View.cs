// DxfNativeMethods, view part: stand-in for the view transform of the maker's native DXF library (SCS900DxfUnmanaged
// native DLL): NativeTransformer_* and NativeDxfEntity_IsInView. Three spaces:
//  - world: drawing units (x, y) as the entities hold them; z is carried through where a location goes in and out.
//  - view: world after the mirror flags: MirrorX(true) negates x, MirrorY(true) negates y (each is its own inverse).
//    NativeDxfExtents given to the transformer (IsInView, ViewToDevice, ZoomRect) are view boxes; ResetView's limits
//    and the entity boxes of IsInView are world.
//  - device: pixels of a NativeWindowRect (left, top, right, bottom), y down. The view centre sits at the centre of
//    the device rect; S device pixels per drawing unit, the same in x and y. Ints are rounded to the nearest pixel;
//    a NativeDxfLocation given as a device point (DeviceToView, DeviceToWorld) holds pixels in x and y.
// ResetView fits the world box into the device rect (keeping its aspect) and marks the transformer initialised; an
// uninitialised one maps with S = 1 about the origin. The view centre is kept in world coordinates, so a mirror flag
// flips the same area in place. ZoomIn / ZoomOut multiply / divide S by the factor about the view centre; ZoomRect fits
// a view box; Pan(right, up) moves the view by that many device pixels (a drawn point moves left by `right` and down
// by `up`). Each of them takes the device rect as it now is. View extent: the view box the device rect shows; clip
// extent: that box grown by one pixel on each side, so clipped lines reach the device edge. Lines are clipped to the
// clip extent (Liang-Barsky). GetAdjustedDeviceRect: the part of the device rect that ResetView's box filled.
// Every NativeDxfTransform is the identity (no setters exist and no call hands out an insert's transform).

using System;

internal static partial class DxfNativeMethods
{
    sealed class View : Native
    {
        internal bool Init, MirX, MirY;
        internal double Cx, Cy, S = 1;  // view centre in world coordinates; pixels per drawing unit
        internal double L, T, R, B;     // device rect
        internal int AL, AT, AR, AB;    // adjusted device rect of the last ResetView

        internal (double X, double Y) Mirror(double x, double y) => (MirX ? -x : x, MirY ? -y : y); // world <-> view
        (double X, double Y) Centre => Mirror(Cx, Cy);

        internal (double X, double Y) ToDevice(double vx, double vy) =>
            ((L + R) / 2 + (vx - Centre.X) * S, (T + B) / 2 - (vy - Centre.Y) * S);
        internal (double X, double Y) ToView(double dx, double dy) =>
            (Centre.X + (dx - (L + R) / 2) / S, Centre.Y - (dy - (T + B) / 2) / S);

        // The view box the device shows, grown by `pixels` on each side: min x, max x, min y, max y.
        internal (double L, double R, double B, double T) Box(double pixels)
        {
            double hw = (Math.Abs(R - L) / 2 + pixels) / S, hh = (Math.Abs(B - T) / 2 + pixels) / S;
            return (Centre.X - hw, Centre.X + hw, Centre.Y - hh, Centre.Y + hh);
        }

        // Is the view point inside the box, grown on each side by `ratio` of its width and height?
        internal bool Inside(double x, double y, double pixels, double ratio)
        {
            var (l, r, b, t) = Box(pixels);
            double mx = (r - l) * ratio, my = (t - b) * ratio;
            return x >= l - mx && x <= r + mx && y >= b - my && y <= t + my;
        }

        internal bool Meets(double l, double r, double b, double t) { var v = Box(0); return l <= v.R && r >= v.L && b <= v.T && t >= v.B; }

        internal void Device(WinRect d) { if (d != null) (L, T, R, B) = (d.L, d.T, d.R, d.B); }

        // Fits the world box into the device rect.
        internal void Fit(WinRect d, double x0, double x1, double y0, double y1)
        {
            Device(d);
            double w = Math.Abs(x1 - x0), h = Math.Abs(y1 - y0), dw = Math.Abs(R - L), dh = Math.Abs(B - T);
            S = w > 0 && h > 0 ? Math.Min(dw / w, dh / h) : w > 0 ? dw / w : h > 0 ? dh / h : 1;
            if (!(S > 0) || double.IsInfinity(S)) S = 1;
            (Cx, Cy) = ((x0 + x1) / 2, (y0 + y1) / 2);
        }

        // The world box of a view box (the mirror is its own inverse).
        internal (double, double, double, double) World(double l, double r, double b, double t)
        {
            var (x0, y0) = Mirror(l, b);
            var (x1, y1) = Mirror(r, t);
            return (Math.Min(x0, x1), Math.Max(x0, x1), Math.Min(y0, y1), Math.Max(y0, y1));
        }
    }

    static int Px(double d) => (int)Math.Round(Math.Clamp(d, -1e9, 1e9), MidpointRounding.AwayFromZero);

    // Liang-Barsky: clips the segment to the box; false when no part of it is inside. A clipped end lies on the edge.
    static bool Clip((double L, double R, double B, double T) box, ref double x1, ref double y1, ref double x2, ref double y2)
    {
        double t0 = 0, t1 = 1, dx = x2 - x1, dy = y2 - y1;
        int e0 = -1, e1 = -1;
        var sides = new[] { (-dx, x1 - box.L, box.L), (dx, box.R - x1, box.R), (-dy, y1 - box.B, box.B), (dy, box.T - y1, box.T) };
        for (int k = 0; k < 4; k++)
        {
            var (p, q, _) = sides[k];
            if (p == 0) { if (q < 0) return false; continue; }
            double r = q / p;
            if (p < 0) { if (r > t1) return false; if (r > t0) (t0, e0) = (r, k); }
            else { if (r < t0) return false; if (r < t1) (t1, e1) = (r, k); }
        }
        double ax = x1, ay = y1;
        (x1, y1, x2, y2) = (ax + t0 * dx, ay + t0 * dy, ax + t1 * dx, ay + t1 * dy);
        if (e0 >= 0) { if (e0 < 2) x1 = sides[e0].Item3; else y1 = sides[e0].Item3; }
        if (e1 >= 0) { if (e1 < 2) x2 = sides[e1].Item3; else y2 = sides[e1].Item3; }
        return true;
    }

    static (bool, double, double, double, double) ClipLine(IntPtr self, double x1, double y1, double x2, double y2, bool world) =>
        With<View, (bool, double, double, double, double)>(self, v =>
        {
            if (world) { (x1, y1) = v.Mirror(x1, y1); (x2, y2) = v.Mirror(x2, y2); }
            if (!Clip(v.Box(1), ref x1, ref y1, ref x2, ref y2)) return default;
            if (world) { (x1, y1) = v.Mirror(x1, y1); (x2, y2) = v.Mirror(x2, y2); }
            return (true, x1, y1, x2, y2);
        });

    static (int, int) Dev(View v, double vx, double vy) { var (x, y) = v.ToDevice(vx, vy); return (Px(x), Px(y)); }
    static (int, int) WorldDev(View v, V p) { var (x, y) = v.Mirror(p.X, p.Y); return Dev(v, x, y); }
    static IntPtr WinPoint((int X, int Y) p) => H(new WinPt { X = p.X, Y = p.Y });
    static IntPtr WorldLoc(View v, double dx, double dy) { var (x, y) = v.ToView(dx, dy); (x, y) = v.Mirror(x, y); return H(new Loc { P = new V(x, y, 0) }); }

    // Owned results of a transformer call with one input object (the missing location / zero point when a handle is bad).
    static IntPtr Make<A>(IntPtr self, IntPtr a, Func<View, A, IntPtr> f, Func<IntPtr> otherwise) where A : Native
    { lock (Gate) { var v = Get<View>(self); var x = Get<A>(a); return v != null && x != null ? f(v, x) : otherwise(); } }
    static IntPtr NoLoc() => H(new Loc { P = MissingV });
    static IntPtr NoPoint() => H(new WinPt());

    // ---- NativeTransformer
    internal static IntPtr new_NativeTransformer() => New(new View());
    internal static void delete_NativeTransformer(IntPtr self) => Delete<View>(self);
    internal static bool NativeTransformer_IsInitialized(IntPtr self) => With<View, bool>(self, v => v.Init);
    internal static void NativeTransformer_UnInitialize(IntPtr self) => Do<View>(self, v => { (v.Init, v.Cx, v.Cy, v.S) = (false, 0, 0, 1); (v.L, v.T, v.R, v.B) = (0, 0, 0, 0); });
    internal static void NativeTransformer_MirrorX(IntPtr self, bool mirror) => Do<View>(self, v => v.MirX = mirror);
    internal static void NativeTransformer_MirrorY(IntPtr self, bool mirror) => Do<View>(self, v => v.MirY = mirror);

    internal static void NativeTransformer_ResetView(IntPtr self, IntPtr rect, double minX, double maxX, double minY, double maxY) => Do<View>(self, v =>
    {
        v.Fit(Get<WinRect>(rect), minX, maxX, minY, maxY);
        v.Init = true;
        double hw = Math.Abs(maxX - minX) * v.S / 2, hh = Math.Abs(maxY - minY) * v.S / 2, cx = (v.L + v.R) / 2, cy = (v.T + v.B) / 2;
        (v.AL, v.AT, v.AR, v.AB) = (Px(cx - hw), Px(cy - hh), Px(cx + hw), Px(cy + hh));
    });

    internal static void NativeTransformer_GetAdjustedDeviceRect(IntPtr self, IntPtr rect) =>
        Do<View, WinRect>(self, rect, (v, r) => (r.L, r.T, r.R, r.B) = (v.AL, v.AT, v.AR, v.AB));

    internal static void NativeTransformer_ZoomIn(IntPtr self, IntPtr rect, double scale) =>
        Do<View>(self, v => { v.Device(Get<WinRect>(rect)); if (scale > 0) v.S *= scale; });
    internal static void NativeTransformer_ZoomOut(IntPtr self, IntPtr rect, double scale) =>
        Do<View>(self, v => { v.Device(Get<WinRect>(rect)); if (scale > 0) v.S /= scale; });

    internal static void NativeTransformer_ZoomRect(IntPtr self, IntPtr rect, IntPtr extents) => Do<View, Ext>(self, extents, (v, x) =>
    {
        if (x.Empty) return;
        var (x0, x1, y0, y1) = v.World(x.L, x.R, x.B, x.T);
        v.Fit(Get<WinRect>(rect), x0, x1, y0, y1);
    });

    internal static void NativeTransformer_Pan(IntPtr self, IntPtr rect, double right, double up) => Do<View>(self, v =>
    {
        v.Device(Get<WinRect>(rect));
        var (x, y) = v.ToView((v.L + v.R) / 2 + right, (v.T + v.B) / 2 - up);
        (v.Cx, v.Cy) = v.Mirror(x, y);
    });

    internal static void NativeTransformer_GetViewExtent(IntPtr self, out double minX, out double maxX, out double minY, out double maxY) =>
        (minX, maxX, minY, maxY) = With<View, (double, double, double, double)>(self, v => v.Box(0));
    internal static void NativeTransformer_GetClipExtent(IntPtr self, out double minX, out double maxX, out double minY, out double maxY) =>
        (minX, maxX, minY, maxY) = With<View, (double, double, double, double)>(self, v => v.Box(1));

    // In-view tests: view points (IsInView, IsInViewClipRect), a world point, a view box.
    internal static bool NativeTransformer_IsInView(IntPtr self, IntPtr loc, double cushion) =>
        With<View, Loc, bool>(self, loc, (v, l) => v.Inside(l.P.X, l.P.Y, 0, cushion));
    internal static bool NativeTransformer_IsInViewClipRect(IntPtr self, IntPtr loc, double cushion) =>
        With<View, Loc, bool>(self, loc, (v, l) => v.Inside(l.P.X, l.P.Y, 1, cushion));
    internal static bool NativeTransformer_WorldIsInView(IntPtr self, IntPtr loc) =>
        With<View, Loc, bool>(self, loc, (v, l) => { var (x, y) = v.Mirror(l.P.X, l.P.Y); return v.Inside(x, y, 0, 0); });
    internal static bool NativeTransformer_IsInView__SWIG_0(IntPtr self, IntPtr extents) =>
        With<View, Ext, bool>(self, extents, (v, x) => !x.Empty && v.Meets(x.L, x.R, x.B, x.T));

    // NativeDxfEntity.IsInView: does the entity's plan box (world; the transform is the identity) meet the view?
    internal static bool NativeDxfEntity_IsInView(IntPtr self, IntPtr transformer, IntPtr dxfTransform) => With<Ent, View, bool>(self, transformer, (e, v) =>
    {
        var x = new Ext();
        if (!AddBox(e, x)) return false;
        var (l, r, b, t) = v.World(x.L, x.R, x.B, x.T); // the mirror maps world boxes to view boxes as well
        return v.Meets(l, r, b, t);
    });

    // Device -> view
    internal static void NativeTransformer_DeviceToView__SWIG_0(IntPtr self, int ix, int iy, out double x, out double y) =>
        (x, y) = With<View, (double, double)>(self, v => v.ToView(ix, iy));
    internal static void NativeTransformer_DeviceToView__SWIG_1(IntPtr self, IntPtr winPoint, out double x, out double y) =>
        (x, y) = With<View, WinPt, (double, double)>(self, winPoint, (v, p) => v.ToView(p.X, p.Y));
    internal static void NativeTransformer_DeviceToView__SWIG_2(IntPtr self, IntPtr loc, out double x, out double y) =>
        (x, y) = With<View, Loc, (double, double)>(self, loc, (v, l) => v.ToView(l.P.X, l.P.Y)); // the location holds device x, y

    // View -> device
    internal static void NativeTransformer_ViewToDevice__SWIG_0(IntPtr self, IntPtr loc, out int ix, out int iy) =>
        (ix, iy) = With<View, Loc, (int, int)>(self, loc, (v, l) => Dev(v, l.P.X, l.P.Y));
    internal static IntPtr NativeTransformer_ViewToDevice__SWIG_1(IntPtr self, IntPtr loc) => Make<Loc>(self, loc, (v, l) => WinPoint(Dev(v, l.P.X, l.P.Y)), NoPoint);
    internal static void NativeTransformer_ViewToDevice__SWIG_2(IntPtr self, double x, double y, out int ix, out int iy) =>
        (ix, iy) = With<View, (int, int)>(self, v => Dev(v, x, y));
    internal static IntPtr NativeTransformer_ViewToDevice__SWIG_3(IntPtr self, double x, double y) => Make<View>(self, self, (v, _) => WinPoint(Dev(v, x, y)), NoPoint);
    internal static IntPtr NativeTransformer_ViewToDevice__SWIG_4(IntPtr self, IntPtr extents) => Make<Ext>(self, extents, (v, x) =>
    {
        if (x.Empty) return H(new WinRect());
        var (l, t) = Dev(v, x.L, x.T);
        var (r, b) = Dev(v, x.R, x.B);
        return H(new WinRect { L = l, T = t, R = r, B = b });
    }, () => H(new WinRect()));
    internal static int NativeTransformer_ViewToDeviceHeight(IntPtr self, double height) => With<View, int>(self, v => Px(height * v.S));
    internal static int NativeTransformer_ViewToDeviceWidth(IntPtr self, double width) => With<View, int>(self, v => Px(width * v.S));

    // Device <-> world
    internal static IntPtr NativeTransformer_DeviceToWorld__SWIG_0(IntPtr self, int ix, int iy) => Make<View>(self, self, (v, _) => WorldLoc(v, ix, iy), NoLoc);
    internal static IntPtr NativeTransformer_DeviceToWorld__SWIG_1(IntPtr self, IntPtr winPoint) => Make<WinPt>(self, winPoint, (v, p) => WorldLoc(v, p.X, p.Y), NoLoc);
    internal static IntPtr NativeTransformer_DeviceToWorld__SWIG_2(IntPtr self, IntPtr loc) => Make<Loc>(self, loc, (v, l) => WorldLoc(v, l.P.X, l.P.Y), NoLoc);
    internal static void NativeTransformer_WorldToDevice__SWIG_0(IntPtr self, IntPtr loc, out int ix, out int iy) =>
        (ix, iy) = With<View, Loc, (int, int)>(self, loc, (v, l) => WorldDev(v, l.P));
    internal static IntPtr NativeTransformer_WorldToDevice__SWIG_1(IntPtr self, IntPtr loc) => Make<Loc>(self, loc, (v, l) => WinPoint(WorldDev(v, l.P)), NoPoint);

    // World <-> view
    internal static void NativeTransformer_WorldToView(IntPtr self, IntPtr world, IntPtr view) => Do<View, Loc>(self, world, (v, w) =>
    {
        var to = Get<Loc>(view);
        if (to != null) { var (x, y) = v.Mirror(w.P.X, w.P.Y); to.P = new V(x, y, w.P.Z); }
    });
    internal static IntPtr NativeTransformer_ViewToWorld(IntPtr self, double x, double y) =>
        Make<View>(self, self, (v, _) => { var (wx, wy) = v.Mirror(x, y); return H(new Loc { P = new V(wx, wy, 0) }); }, NoLoc);

    // Lines: WorldToDeviceLineX gives the device ends (clipped when bClip) and whether any part is in the clip extent.
    internal static bool NativeTransformer_WorldToDeviceLineX(IntPtr self, IntPtr loc1, IntPtr loc2, out int x1, out int y1, out int x2, out int y2, bool clip)
    {
        bool seen;
        lock (Gate)
        {
            var (v, a, b) = (Get<View>(self), Get<Loc>(loc1), Get<Loc>(loc2));
            (seen, x1, y1, x2, y2) = (false, 0, 0, 0, 0);
            if (v == null || a == null || b == null) return false;
            var (ax, ay) = v.Mirror(a.P.X, a.P.Y);
            var (bx, by) = v.Mirror(b.P.X, b.P.Y);
            double cx1 = ax, cy1 = ay, cx2 = bx, cy2 = by;
            seen = Clip(v.Box(1), ref cx1, ref cy1, ref cx2, ref cy2);
            if (clip && seen) (ax, ay, bx, by) = (cx1, cy1, cx2, cy2);
            (x1, y1) = Dev(v, ax, ay);
            (x2, y2) = Dev(v, bx, by);
        }
        return seen;
    }

    internal static bool NativeTransformer_ClipWorldLine(IntPtr self, double x1, double y1, double x2, double y2, out double ox1, out double oy1, out double ox2, out double oy2)
    {
        bool ok;
        (ok, ox1, oy1, ox2, oy2) = ClipLine(self, x1, y1, x2, y2, true);
        return ok;
    }

    internal static bool NativeTransformer_ClipViewLine(IntPtr self, double x1, double y1, double x2, double y2, out double ox1, out double oy1, out double ox2, out double oy2)
    {
        bool ok;
        (ok, ox1, oy1, ox2, oy2) = ClipLine(self, x1, y1, x2, y2, false);
        return ok;
    }
}
