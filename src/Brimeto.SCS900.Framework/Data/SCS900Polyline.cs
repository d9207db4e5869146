using System.Collections.Generic;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Framework.Data
{
    /// <summary>The record of a polyline: its name, colour, start and segments.</summary>
    public class PolyRecordData
    {
        internal string Name = "";
        internal int ColorIndex = 256;
        internal NLLocation POB;
        internal double StationOrigin;
        internal readonly List<SCS900PLineSegment> Segments = new List<SCS900PLineSegment>();
    }

    /// <summary>
    /// A plan polyline of line and arc segments. Everything it reads goes through the virtual _data, so
    /// that a subclass may build its segments on first use.
    /// </summary>
    public class SCS900Polyline
    {
        private readonly PolyRecordData m_data = new PolyRecordData();

        protected virtual PolyRecordData _data => m_data;

        public string Name => _data.Name;

        /// <summary>The DXF (ACI) colour index.</summary>
        public int ColorIndex => _data.ColorIndex;

        public double Length
        {
            get
            {
                double length = 0.0;
                foreach (SCS900PLineSegment segment in _data.Segments)
                {
                    length += segment.Length;
                }
                return length;
            }
        }

        public virtual NLBoundary Boundary
        {
            get
            {
                if (_data.POB == null)
                {
                    return null;
                }
                NLBoundary boundary = new NLBoundary(_data.POB, _data.POB);
                foreach (SCS900PLineSegment segment in _data.Segments)
                {
                    boundary = segment.Extend(boundary);
                }
                return boundary;
            }
        }

        public virtual bool IsSameObjectForSelection(IGCPolyline other) => ReferenceEquals(this, other);

        public int GetHSegmentCount() => _data.Segments.Count;

        public void SetName(string name) => m_data.Name = name ?? "";

        public void SetColorIndex(int colorIndex) => m_data.ColorIndex = colorIndex;

        public void SetPOB(NLLocation pob) => m_data.POB = pob;

        public void AddSegment(SCS900PLineSegment segment)
        {
            if (m_data.POB == null)
            {
                m_data.POB = segment.Point1;
            }
            m_data.Segments.Add(segment);
        }

        /// <summary>Sets the station of the start; with bReStation the segments are stationed from it at once.</summary>
        public void SetStationOrigin(double stationOrigin, bool bReStation)
        {
            m_data.StationOrigin = stationOrigin;
            if (bReStation)
            {
                ReStation();
            }
        }

        /// <summary>Stations the segments one after the other from the station origin.</summary>
        public void ReStation()
        {
            double station = m_data.StationOrigin;
            foreach (SCS900PLineSegment segment in m_data.Segments)
            {
                segment.StartStation = station;
                station += segment.Length;
                segment.EndStation = station;
            }
        }
    }
}
