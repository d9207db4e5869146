using System;
using System.Globalization;
using Brimeto.Notelib;
using Brimeto.Notelib.Units;

namespace Brimeto.SCS900.Framework.Converter
{
    /// <summary>Writes and reads values as the user sees them.</summary>
    public static class FormatX
    {
        /// <summary>
        /// A station to three decimals, in the format: "1234.567", "1+234.567" or "12+34.567" (a plus
        /// before the last three or two whole digits); for editing without a sign before the plus.
        /// </summary>
        public static NLSmartString FormatPlainStation(double station, bool forEdit, StationFormats format)
        {
            if (NLConstants.IsMissingValue(station))
            {
                return NLSmartString.FromFixedText(forEdit ? "" : "?");
            }
            string text = Math.Abs(station).ToString("0.000", CultureInfo.InvariantCulture);
            int digits = format == StationFormats.PlusThousand ? 3 : format == StationFormats.PlusHundred ? 2 : 0;
            if (digits > 0)
            {
                int point = text.IndexOf('.');
                text = point > digits ? text.Insert(point - digits, "+") : "0+" + text.PadLeft(digits + 4, '0');
            }
            return NLSmartString.FromFixedText((station < 0 ? "-" : "") + text);
        }

        /// <summary>Reads a station written in any of the formats (a plus is dropped).</summary>
        public static bool ParsePlainStation(string text, StationFormats format, out double station)
        {
            return double.TryParse((text ?? "").Replace("+", "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out station);
        }
    }
}

namespace Brimeto.SCS900.Framework.Converter.Formatters
{
    /// <summary>A value type whose text the owner writes and reads itself (formatUnit: its format).</summary>
    public interface ICustomDoubleFormatter
    {
        NLSmartString ToCustomString(double value, bool forEdit, bool appendUnits, object formatUnit);
        NLSmartString ToCustomString(double value, bool forEdit, bool appendUnits, int precision, object formatUnit);
        double FromCustomString(string text, object formatUnit);
    }
}
