// Stand-in for the unit conversions of the maker's native road engine (P3EngVcAPI): meters to and from
// a project's linear unit (TM units). It keeps nothing.
using Brimeto.SCS900.Data.ProData.TMFormatUnits;

namespace Brimeto.SCS900.Data.ProData
{
    public static class TpUnitsApi
    {
        public static double MetersToTpUnits(double meters, LinearType unit)
        {
            return meters / MetersPerUnit(unit);
        }

        public static double TpUnitsToMeters(double value, LinearType unit)
        {
            return value * MetersPerUnit(unit);
        }

        /// <summary>Meters in one unit; Default, Unknown and NonPhysical count as meters.</summary>
        internal static double MetersPerUnit(LinearType unit)
        {
            switch (unit)
            {
                case LinearType.InternationalFoot:
                case LinearType.FeetAndInches:
                    return 0.3048;
                case LinearType.USSurveyFoot:
                case LinearType.USSurveyFeetAndInches:
                    return 1200.0 / 3937.0;
                case LinearType.Inch:
                    return 0.0254;
                case LinearType.US_Survey_Inches:
                    return 100.0 / 3937.0;
                case LinearType.US_Survey_Miles:
                    return 6336000.0 / 3937.0;
                case LinearType.Deci_Meters:
                    return 0.1;
                case LinearType.Centimeters:
                    return 0.01;
                case LinearType.Millimeters:
                    return 0.001;
                case LinearType.Micrometers:
                    return 1e-6;
                case LinearType.Nanometers:
                    return 1e-9;
                default:
                    return 1.0;
            }
        }
    }
}
