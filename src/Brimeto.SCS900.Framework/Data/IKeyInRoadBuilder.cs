using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Framework.Data
{
    /// <summary>What went wrong with a keyed-in table: the message, the row and its field.</summary>
    public class RoadErrorInfo<T>
    {
        public RoadErrorInfo(NLSmartString message, int elementIndex, T field)
        {
            Message = message;
            ElementIndex = elementIndex;
            Field = field;
        }

        public NLSmartString Message { get; }

        public int ElementIndex { get; }

        public T Field { get; }
    }

    /// <summary>Keys in a road as HAL and VAL element tables, saves it and loads it back (the host calls it).</summary>
    public interface IKeyInRoadBuilder
    {
        bool IsSupportedDesign();
        bool Start();
        string GetOriginalHalName();
        string GetOriginalValName();
        string GetLoadedRoadName();
        void GetHalTangentPoints(Dictionary<StationPoint, AlignmentPointType> points);
        void GetValTangentPoints(Dictionary<StationPoint, AlignmentPointType> points);
        double GetDirectionFromNorthAzimuth(double dAzimuthDegree);
        string GetNextHalNameAvailable(string halName);
        string GetNextValNameAvailable(string valName);
        void SetHalSegmentEntryMethod(HalSegmentEntryMethods halType);
        void SetValSymParabolaMethod(ValSymParabolaMethods valType);
        HalSegmentEntryMethods GetHalSegmentEntryMethod();
        ValSymParabolaMethods GetValSymParabolaMethod();
        bool HasTemplate();
        bool LoadRoad(string strRoadName, bool hasTemplate, IElementTable<IHalElement> halSegmentTable, IElementTable<IHalElement> halPITable,
            IElementTable<IValElement> valLengthTable, IElementTable<IValElement> valRadiusTable);
        bool SetHal(IEnumerable<IHalElement> elements, ref RoadErrorInfo<HalElementData> errorInfo);
        bool GetHal(IElementTable<IHalElement> halTable);
        double GetHalEndStation();
        double GetHalStartStation();
        bool SetVal(IEnumerable<IValElement> elements, ref RoadErrorInfo<ValElementData> errorInfo);
        bool GetVal(IElementTable<IValElement> valTable);
        double GetValEndStation();
        bool ConvertHalToPolyline(ref SCS900Polyline polyline, ref Dictionary<StationPoint, AlignmentPointType> tangentPoints);
        bool ConvertValToPolyline(ref SCS900Polyline polyline, ref Dictionary<StationPoint, AlignmentPointType> tangentPoints);
        void CleanUp();
        bool SaveRoad(string sHal, string sVal, string sRoadName, bool overwrite);
    }
}
