/*
 * Two data holders whose values are set only through their constructors: one describes a road
 * document (its context, road count, linear units and whether it is an SCS900-created road), the
 * other describes one road with its identifiers, names, flags and station points. The private
 * setters stop outside code from replacing any value after construction, and no argument is
 * checked, so nulls and any integers are stored as passed.
 */
using System.Collections.Generic;
using Brimeto.SCS900.Framework.Data;

namespace Brimeto.SCS900.Data.ProData
{
    public class ProRoadDocInfo
    {
        public IRoadContext Context { get; private set; }
        public int NumberOfRoads { get; private set; }
        public TMFormatUnits.LinearType TMUnits { get; private set; }
        public bool IsSCS900CreatedRoad { get; private set; }

        /// <summary>
        /// Any int is accepted for nRoad, including zero or negative values, and context may be
        /// null.
        /// </summary>
        public ProRoadDocInfo(IRoadContext context, int nRoad, TMFormatUnits.LinearType eTMUnits, bool bSCS900Road)
        {
            Context = context;
            NumberOfRoads = nRoad;
            TMUnits = eTMUnits;
            IsSCS900CreatedRoad = bSCS900Road;
        }
    }

    public class ProRoadInfo
    {
        public int RoadID { get; private set; }
        public int Hal { get; private set; }
        public int AlignmentPolySeg { get; private set; }
        public int VerticalPolySeg { get; private set; }
        public bool IsWrapDTM { get; private set; }
        public string HalName { get; private set; }
        public string ValName { get; private set; }
        public string ActiveRoadName { get; private set; }
        public bool HasXSection { get; private set; }
        public bool HasTemplate { get; private set; }
        public StationPoint HalStartStation { get; private set; }
        public StationPoint HalEndStation { get; private set; }
        public StationPoint StartStation { get; private set; }
        public StationPoint EndStation { get; private set; }
        public List<StationPoint> ValStations { get; private set; }

        public ProRoadInfo(int roadID, int iHal, int pAlignmentPolySeg, int VerticalPolySeg, bool bIsWrapDTM, string sHalName, string sValName, string sActiveRoadName, bool bHasXSection, bool bHasTemplate,
            StationPoint startStation, StationPoint endStation, StationPoint halStartStation, StationPoint halEndStation, List<StationPoint> valStations)
        {
            RoadID = roadID;
            Hal = iHal;
            AlignmentPolySeg = pAlignmentPolySeg;
            // The parameter has the same name as the property, so the this. qualifier is required
            // here; without it the parameter would be assigned to itself and the property would
            // stay 0.
            this.VerticalPolySeg = VerticalPolySeg;
            IsWrapDTM = bIsWrapDTM;
            HalName = sHalName;
            ValName = sValName;
            ActiveRoadName = sActiveRoadName;
            HasXSection = bHasXSection;
            HasTemplate = bHasTemplate;
            StartStation = startStation;
            EndStation = endStation;
            HalStartStation = halStartStation;
            HalEndStation = halEndStation;
            // The list reference is stored as given, not copied, so later changes the caller makes
            // to that list show through ValStations; the private setter only stops the reference
            // from being replaced.
            ValStations = valStations;
        }
    }
}
