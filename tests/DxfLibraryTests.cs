using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SCS900DxfUnmanaged;
using Xunit;

namespace ProData.Tests
{
    public class DxfLibraryTests
    {
        private static NativeDxfLocation Loc(double x, double y, double z = 0) => new NativeDxfLocation(x, y, z);

        private static (double, double, double) Pos(NativeDxfLocation location)
        {
            location.GetPosition(out double x, out double y, out double z);
            return (x, y, z);
        }

        private static (int, int) Device(NativeTransformer view, double x, double y)
        {
            view.WorldToDevice(Loc(x, y), out int ix, out int iy);
            return (ix, iy);
        }

        private static NativeWindowRect Rect(int left, int top, int right, int bottom) =>
            new NativeWindowRect { left = left, top = top, right = right, bottom = bottom };

        [Fact]
        public void TransformerMapsBothWaysZoomsPansAndClips()
        {
            NativeWindowRect rect = Rect(0, 0, 200, 100);
            NativeTransformer view = new NativeTransformer();
            Assert.False(view.IsInitialized());
            view.ResetView(rect, 0, 100, 0, 100);
            Assert.True(view.IsInitialized());
            Assert.Equal(((50, 100), (150, 0)), (Device(view, 0, 0), Device(view, 100, 100)));
            NativeWindowRect adjusted = new NativeWindowRect();
            view.GetAdjustedDeviceRect(adjusted);
            Assert.Equal((50, 0, 150, 100), (adjusted.left, adjusted.top, adjusted.right, adjusted.bottom));

            // Round trips: world -> view -> world, world -> device -> world (to a pixel), device -> view -> device.
            view.MirrorX(true);
            Assert.Equal((150, 100), Device(view, 0, 0));
            NativeDxfLocation inView = new NativeDxfLocation();
            view.WorldToView(Loc(12.3, 45.6, 7), inView);
            Assert.Equal((-12.3, 45.6, 7.0), Pos(inView));
            Assert.Equal((12.3, 45.6, 0.0), Pos(view.ViewToWorld(-12.3, 45.6)));
            (double x, double y, _) = Pos(view.DeviceToWorld(view.WorldToDevice(Loc(12.3, 45.6))));
            Assert.True(System.Math.Abs(x - 12.3) <= 0.5 && System.Math.Abs(y - 45.6) <= 0.5);
            view.DeviceToView(37, 81, out double vx, out double vy);
            Assert.Equal((37, 81), (view.ViewToDevice(vx, vy).x, view.ViewToDevice(vx, vy).y));
            view.MirrorX(false);

            // Zooming by a factor scales device distances by it; Pan moves by device pixels.
            view.ZoomIn(rect, 2);
            Assert.Equal(40, Device(view, 60, 50).Item1 - Device(view, 40, 50).Item1);
            view.GetViewExtent(out double minX, out double maxX, out double minY, out double maxY);
            Assert.Equal((0.0, 100.0, 25.0, 75.0), (minX, maxX, minY, maxY));
            view.ZoomOut(rect, 4);
            Assert.Equal(10, Device(view, 60, 50).Item1 - Device(view, 40, 50).Item1);
            (int px, int py) = Device(view, 40, 50);
            view.Pan(rect, 10, 5);
            Assert.Equal((px - 10, py + 5), Device(view, 40, 50));
            view.ZoomRect(rect, new NativeDxfExtents(30, 10, 0, 20));
            view.GetViewExtent(out minX, out maxX, out minY, out maxY);
            Assert.Equal((-10.0, 30.0, 10.0, 30.0), (minX, maxX, minY, maxY));
            Assert.Equal(50, view.ViewToDeviceWidth(10));

            // In-view tests and clipping (clip extent = view extent and one pixel) after a fresh fit.
            view.ResetView(rect, 0, 100, 0, 100);
            view.GetClipExtent(out minX, out maxX, out minY, out maxY);
            Assert.Equal((-51.0, 151.0, -1.0, 101.0), (minX, maxX, minY, maxY));
            Assert.True(view.IsInView(Loc(149, 99), 0));
            Assert.False(view.IsInView(Loc(160, 50), 0));
            Assert.True(view.IsInView(Loc(160, 50), 0.1));
            Assert.True(view.IsInViewClipRect(Loc(150.5, 50), 0));
            Assert.False(view.WorldIsInView(Loc(50, 120)));
            Assert.True(view.IsInView(new NativeDxfExtents(200, 90, 140, 300)));
            NativeWindowRect box = view.ViewToDevice(new NativeDxfExtents(100, 0, 0, 100));
            Assert.Equal((50, 0, 150, 100), (box.left, box.top, box.right, box.bottom));
            NativeDxfCircle far = new NativeDxfCircle(), near = new NativeDxfCircle();
            far.SetOcsCenter(Loc(200, 50));
            far.SetRadius(10);
            near.SetOcsCenter(Loc(170, 50));
            near.SetRadius(25);
            Assert.Equal((false, true), (far.IsInView(view, new NativeDxfTransform()), near.IsInView(view, null)));

            Assert.True(view.ClipViewLine(-100, 50, 300, 50, out double x1, out double y1, out double x2, out double y2));
            Assert.Equal((-51.0, 50.0, 151.0, 50.0), (x1, y1, x2, y2));
            Assert.False(view.ClipWorldLine(-100, 200, 300, 200, out x1, out y1, out x2, out y2));
            Assert.True(view.WorldToDeviceLineX(Loc(-100, 50), Loc(300, 50), out int ix1, out int iy1, out int ix2, out int iy2, true));
            Assert.Equal((-1, 50, 201, 50), (ix1, iy1, ix2, iy2));
            view.WorldToDeviceLineX(Loc(-100, 50), Loc(300, 50), out ix1, out iy1, out ix2, out iy2, false);
            Assert.Equal((-50, 350), (ix1, ix2));
            view.UnInitialize();
            Assert.False(view.IsInitialized());
        }
    }
}
