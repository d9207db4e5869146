// Stand-in for the geometry library of the maker's native road engine (P3EngVcAPI): plane coordinate
// geometry in the engine's units. Azimuths are degrees clockwise from north, x = easting, y = northing;
// a curve direction of +1 turns right (clockwise), -1 left. Spirals are clothoids: the curvature changes
// linearly with the length. It keeps nothing.
using System;

public static class GeoAPI
{
    public struct DPT2D
    {
        public double x;
        public double y;
    }

    public struct DPT3D
    {
        public double x;
        public double y;
        public double z;
    }

    /// <summary>The point at azimuth az and distance dist from the point from.</summary>
    public static void GEO_TraversePolar(ref DPT2D from, ref double az, ref double dist, ref DPT2D to)
    {
        double a = az * Math.PI / 180.0;
        to.x = from.x + dist * Math.Sin(a);
        to.y = from.y + dist * Math.Cos(a);
    }

    public static double GEO_DistanceLine(ref DPT2D a, ref DPT2D b)
    {
        return Math.Sqrt((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y));
    }

    /// <summary>The angle in degrees swept around center from pc to pt, turning in direction dir.</summary>
    public static double GEO_AngleOfArc(int dir, ref DPT2D pc, ref DPT2D center, ref DPT2D pt)
    {
        return SweepOfArc(dir, center.x, center.y, pc.x, pc.y, pt.x, pt.y);
    }

    /// <summary>
    /// A clothoid of length len whose radius goes from r1 to r2 (0 = tangent), taken from the tangent end:
    /// when r2 is 0 the radii are swapped. Gives its deflection angle in degrees, the tangent lengths from
    /// its start to its PI (tIn) and from its PI to its end (tOut), the end's coordinates along (v1) and
    /// across (v2) the start tangent, and for a spiral from the tangent the shift (v3) and the abscissa of
    /// the shifted curve's start (v4).
    /// </summary>
    public static void GEO_ParametersOfSpiral(double unused, double r1, double r2, double len, ref double angle, ref double v1, ref double v2,
        ref double tIn, ref double tOut, ref double v3, ref double v4)
    {
        if (r2 == 0.0)
        {
            double t = r1;
            r1 = r2;
            r2 = t;
        }
        double k1 = r1 == 0.0 ? 0.0 : 1.0 / r1;
        double k2 = r2 == 0.0 ? 0.0 : 1.0 / r2;
        SpiralPoint(0.0, 0.0, 0.0, k1, k2, len, 1, len, out double x, out double y, out double endAz);
        double delta = endAz * Math.PI / 180.0;
        angle = endAz;
        v1 = y;
        v2 = x;
        if (Math.Abs(Math.Sin(delta)) < 1e-12)
        {
            tIn = len / 2.0;
            tOut = len / 2.0;
        }
        else
        {
            tOut = x / Math.Sin(delta);
            tIn = y - tOut * Math.Cos(delta);
        }
        v3 = 0.0;
        v4 = 0.0;
        if (k1 == 0.0 && k2 != 0.0)
        {
            v3 = x - r2 * (1.0 - Math.Cos(delta));
            v4 = y - r2 * Math.Sin(delta);
        }
    }

    /// <summary>Azimuth in degrees [0, 360) from (x1, y1) to (x2, y2).</summary>
    internal static double Azimuth(double x1, double y1, double x2, double y2)
    {
        double a = Math.Atan2(x2 - x1, y2 - y1) * 180.0 / Math.PI;
        return a < 0.0 ? a + 360.0 : a;
    }

    /// <summary>The angle in degrees [0, 360) swept around (cx, cy) from (x1, y1) to (x2, y2) in direction dir.</summary>
    internal static double SweepOfArc(int dir, double cx, double cy, double x1, double y1, double x2, double y2)
    {
        double sweep = (Azimuth(cx, cy, x2, y2) - Azimuth(cx, cy, x1, y1)) * (dir < 0 ? -1.0 : 1.0);
        sweep %= 360.0;
        return sweep < 0.0 ? sweep + 360.0 : sweep;
    }

    /// <summary>
    /// The point at length s along a clothoid that starts at (x0, y0) with azimuth az0 and curvature k1 and
    /// reaches curvature k2 at length len, turning in direction dir; and the azimuth there.
    /// </summary>
    internal static void SpiralPoint(double x0, double y0, double az0, double k1, double k2, double len, int dir, double s,
        out double x, out double y, out double az)
    {
        const int steps = 64;
        double h = s / steps;
        x = x0;
        y = y0;
        for (int i = 0; i < steps; i++)
        {
            // Simpson's rule on each step
            double a0 = SpiralAzimuth(az0, k1, k2, len, dir, i * h);
            double am = SpiralAzimuth(az0, k1, k2, len, dir, (i + 0.5) * h);
            double a1 = SpiralAzimuth(az0, k1, k2, len, dir, (i + 1) * h);
            x += h / 6.0 * (Math.Sin(a0) + 4.0 * Math.Sin(am) + Math.Sin(a1));
            y += h / 6.0 * (Math.Cos(a0) + 4.0 * Math.Cos(am) + Math.Cos(a1));
        }
        az = SpiralAzimuth(az0, k1, k2, len, dir, s) * 180.0 / Math.PI;
    }

    /// <summary>The azimuth in radians at length s of the clothoid.</summary>
    private static double SpiralAzimuth(double az0, double k1, double k2, double len, int dir, double s)
    {
        double turn = k1 * s + (len > 0.0 ? (k2 - k1) * s * s / (2.0 * len) : 0.0);
        return az0 * Math.PI / 180.0 + dir * turn;
    }
}
