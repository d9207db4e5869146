/*
 * Pairs a roadway identifier with a cross-section slope; both are set once in the constructor and
 * exposed through getters only.
 */
using Brimeto.SCS900.Framework.Data;

namespace Brimeto.SCS900.Data.ProData
{
    public class ProXSectionSlope
    {
        private readonly int _roadwayId;
        private IXSectionSlope _xSectionSlope;

        public int RoadwayId
        {
            get { return _roadwayId; }
        }

        public IXSectionSlope XSectionSlope
        {
            get { return _xSectionSlope; }
        }

        /// <summary>
        /// The slope reference is stored as given, with no null check.
        /// </summary>
        public ProXSectionSlope(int nRoadwayId, IXSectionSlope slope)
        {
            _roadwayId = nRoadwayId;
            _xSectionSlope = slope;
        }
    }
}
