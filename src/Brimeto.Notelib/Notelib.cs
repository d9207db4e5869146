using System;
using System.Text;
using Brimeto.Notelib.Units;

namespace Brimeto.Notelib
{
    public interface INLPointLocation
    {
        NLLocation Location { get; }
    }

    public interface INLFormattableSmartString
    {
    }

    public static class NLConstants
    {
        public const double MissingValue = -9.99e27;

        /// <summary>True for the Notelib missing value and anything beyond it (such as the engine's -9.99e29).</summary>
        public static bool IsMissingValue(double value) => value <= MissingValue * 0.999 || double.IsNaN(value);
    }

    public static class NLMath
    {
        public static bool IsZeroDistance(double distance) => Math.Abs(distance) < 1e-6;

        public static bool IsSameDistance(double a, double b) => IsZeroDistance(a - b);

        /// <summary>True for a station difference too small to tell two stations apart (a millimeter).</summary>
        public static bool IsZeroStationDistance(double distance) => Math.Abs(distance) < 1e-3;

        /// <summary>The y at x on the line through (x1, y1) and (x2, y2).</summary>
        public static double LinearInterpolate(double x1, double x2, double x, double y1, double y2)
        {
            return IsSameDistance(x1, x2) ? y1 : y1 + (x - x1) * (y2 - y1) / (x2 - x1);
        }

        /// <summary>
        /// The slope (rise over run) from b to a in a cross-section plane, as seen going away from the
        /// centre line: on the left side the run is counted leftwards (towards negative offsets).
        /// </summary>
        public static double SlopeBetweenXSectionLoc(NLLocation a, NLLocation b, bool leftSide)
        {
            double slope = (a.y - b.y) / (a.x - b.x);
            return leftSide ? -slope : slope;
        }

        /// <summary>True for a number too near zero to divide by (radii, K values).</summary>
        public static bool IsSmallNumber(double value) => Math.Abs(value) < 1e-9;

        /// <summary>Wraps an angle in degrees into [0, 360).</summary>
        public static double Mod360(double degrees)
        {
            double result = degrees % 360.0;
            return result < 0.0 ? result + 360.0 : result;
        }

        public static double DEG2RAD(double degrees) => degrees * Math.PI / 180.0;

        public static double RAD2DEG(double radians) => radians * 180.0 / Math.PI;

        public static void Swap<T>(ref T a, ref T b)
        {
            T t = a;
            a = b;
            b = t;
        }
    }

    /// <summary>A display text.</summary>
    public class NLSmartString
    {
        private readonly string m_text;

        private NLSmartString(string text)
        {
            m_text = text ?? "";
        }

        public static readonly NLSmartString Empty = new NLSmartString("");

        public static NLSmartString FromFixedText(string text) => new NLSmartString(text);

        /// <summary>The texts joined; a non-empty format goes before them.</summary>
        public static NLSmartString FromFixedText(string format, params NLSmartString[] args)
        {
            string joined = string.Join(" ", Array.FindAll(Array.ConvertAll(args, a => a?.ToString() ?? ""), t => t.Length > 0));
            return new NLSmartString(string.IsNullOrEmpty(format) ? joined : format + (joined.Length > 0 ? " " + joined : ""));
        }

        public static NLSmartString From(int value) => new NLSmartString(value.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public override bool Equals(object obj) => obj is NLSmartString other && other.m_text == m_text;

        public override int GetHashCode() => m_text.GetHashCode();

        public override string ToString() => m_text;
    }

    /// <summary>Engine text: the string's bytes in an encoding, ending with a NUL.</summary>
    public static class NLString
    {
        public static byte[] StringToByteArray(string text, Encoding encoding)
        {
            byte[] bytes = encoding.GetBytes(text ?? "");
            Array.Resize(ref bytes, bytes.Length + 1);
            return bytes;
        }

        /// <summary>A buffer of maxLength bytes: the text cut to maxLength - 1 bytes, padded with NULs.</summary>
        public static byte[] StringToByteArrayToLength(string text, int maxLength, Encoding encoding)
        {
            byte[] bytes = encoding.GetBytes(text ?? "");
            byte[] buffer = new byte[maxLength];
            Array.Copy(bytes, buffer, Math.Min(bytes.Length, maxLength - 1));
            return buffer;
        }

        /// <summary>The text up to the first NUL; "" for null.</summary>
        public static string ByteArrayToString(byte[] bytes, Encoding encoding)
        {
            if (bytes == null)
            {
                return "";
            }
            int length = Array.IndexOf(bytes, (byte)0);
            return encoding.GetString(bytes, 0, length < 0 ? bytes.Length : length);
        }
    }

    public static class NLConvert
    {
        /// <summary>Converts the values that are not missing from the survey unit to meters.</summary>
        public static void UserUnitsToMeters(SurveyUnits units, ref double x, ref double y, ref double z)
        {
            double factor = units == SurveyUnits.Feet ? 0.3048 : units == SurveyUnits.USSurveyFeet ? 1200.0 / 3937.0 : 1.0;
            NLLocation loc = new NLLocation(x, y, z) * factor;
            x = loc.x;
            y = loc.y;
            z = loc.z;
        }
    }
}

namespace Brimeto.Notelib.Units
{
    public enum SurveyUnits
    {
        Meters = 0,
        Feet = 1,
        USSurveyFeet = 2,
        UK_International_Feet = Feet,
        US_Survey_Feet = USSurveyFeet,
    }

    /// <summary>How a station is written: a plain number, or with a plus before the last three (or two) digits.</summary>
    public enum StationFormats
    {
        Decimal,
        PlusThousand,
        PlusHundred,
    }

    public enum AzimuthFormats
    {
        DecimalDegrees,
        DegreesMinutesSeconds,
    }
}
