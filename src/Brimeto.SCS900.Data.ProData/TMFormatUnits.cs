namespace Brimeto.SCS900.Data.ProData.TMFormatUnits
{
    /// <summary>The linear unit of a road project (TM units); cast to and from int for the engine.</summary>
    public enum LinearType
    {
        Meter = 0,
        InternationalFoot = 1,
        USSurveyFoot = 2,
        FeetAndInches = 3,
        Inch = 4,
        USSurveyFeetAndInches = 5,
        Default = 6,
        Unknown = 7,
        Feet = InternationalFoot,
        US_Survey_Feet = USSurveyFoot,
        Deci_Meters = 10,
        US_Survey_Inches = 11,
        US_Survey_Miles = 12,
        Centimeters = 13,
        Millimeters = 14,
        Micrometers = 15,
        Nanometers = 16,
        NonPhysical = 17,
    }
}
