using System;
using Brimeto.Notelib.Units;

namespace Brimeto.Notelib
{
    public interface INLPointLocation
    {
        NLLocation Location { get; }
    }

    public interface INLFormattableSmartString
    {
        NLSmartString ToSmartString();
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
    }

    /// <summary>A display text.</summary>
    public class NLSmartString
    {
        private readonly string m_text;

        private NLSmartString(string text)
        {
            m_text = text ?? "";
        }

        public static NLSmartString FromFixedText(string text) => new NLSmartString(text);

        public override string ToString() => m_text;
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
}
