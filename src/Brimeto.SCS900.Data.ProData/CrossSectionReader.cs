/*
 * Reads road alignments and cross sections from a road file through the P3EngVcAPI engine and
 * wraps the results in ProData types. OpenRoad replaces the global road context with a new
 * TpContext, reads the file, and reports the road count, linear unit and a project-type flag.
 * CloseRoad deactivates the current road and then disposes that global context. Between those
 * calls the reader keeps the active road in currentRoad and keeps section and design caches whose
 * shapes ClearCaches disposes. Engine calls made by one reader write into the same fixed byte
 * buffers.
 */
using System.Runtime.InteropServices;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.ProData.TMFormatUnits;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Data;
using System;
using System.Collections.Generic;

namespace Brimeto.SCS900.Data.ProData
{
    internal partial class CrossSectionReader
    {
        /// <summary>
        /// Road that is currently active, or null. The finalizer and CloseRoad both decide from
        /// this field whether cleanup is needed.
        /// </summary>
        private ProRoadInfo currentRoad;

        private ProDocument loadedDocument;

        public ProDocument Document
        {
            get
            {
                return loadedDocument;
            }
            private set
            {
                loadedDocument = value;
            }
        }

        /// <summary>
        /// Section buffer pool, created with a size argument of 4. ClearCaches empties it.
        /// </summary>
        private SectionCache bufferPool = new SectionCache(4);

        /// <summary>
        /// Each entry may own a disposable Shape. ClearCaches disposes every non-null Shape before
        /// it removes the entries.
        /// </summary>
        private Dictionary<CacheKey, CacheEntry> sectionSlopeCache = new Dictionary<CacheKey, CacheEntry>();

        private Dictionary<DesignKey, DesignEntry> designCaches = new Dictionary<DesignKey, DesignEntry>();

        private byte[] lookupTable = new byte[256];

        /// <summary>
        /// Scratch buffer of 17 bytes. Both roadway getters pass it as the last argument of
        /// TM_GetRoadway.
        /// </summary>
        private byte[] primaryBuffer = new byte[17];

        private byte[] equationBuffer = new byte[17];

        private byte[] headerBuffer = new byte[81];

        public CrossSectionReader(ProDocument document)
        {
            Document = document;
            currentRoad = null;
        }

        /// <summary>
        /// If a road is still active when the reader is collected, this closes the cross sections
        /// on the global road context, which it casts to TpContext.
        /// </summary>
        ~CrossSectionReader()
        {
            if (currentRoad != null)
            {
                ((TpContext)GlobalData.RoadContext).CloseXsections();
            }
            currentRoad = null;
        }

        private int GetRoadCount()
        {
            int result = 0;
            // The engine's status code is ignored, so a failed call returns the initial 0.
            P3EngVcAPI.TM_GetNumberRoad(ref result);
            return result;
        }

        /// <summary>
        /// Returns the third TM_GetRoadway output and discards the other outputs. Any nonzero
        /// status returns -1.
        /// </summary>
        private int GetRoadwayHal(int road, int roadway)
        {
            int result = 0;
            int unused = 0;
            int unused2 = 0;
            if (P3EngVcAPI.TM_GetRoadway(road, roadway, ref result, ref unused, ref unused, ref unused2, ref unused, this.primaryBuffer) != 0)
            {
                return -1;
            }
            return result;
        }

        /// <summary>
        /// Same call as GetRoadwayHal, but this returns the fourth output. Failure returns -1.
        /// </summary>
        private int GetRoadwayVal(int road, int roadway)
        {
            int result = 0;
            int unused = 0;
            int unused2 = 0;
            if (P3EngVcAPI.TM_GetRoadway(road, roadway, ref unused, ref result, ref unused, ref unused2, ref unused, this.primaryBuffer) != 0)
            {
                return -1;
            }
            return result;
        }

        public bool HasStationSegments(int hal)
        {
            int equationCount = 0;
            // Both conditions are required: a status of 0 with a count of 0 still returns false.
            return P3EngVcAPI.TM_GetNumberEquations(hal, ref equationCount) == 0 && equationCount > 0;
        }

        public bool HasRoadway(int road)
        {
            // Probes roadway 0 only. A failed lookup gives -1, and so does any negative value, so
            // both return false.
            return this.GetRoadwayVal(road, 0) >= 0;
        }

        private int GetXsectionCount()
        {
            int result = 0;
            P3EngVcAPI.TM_NumberXsections(ref result);
            return result;
        }

        public void ClearCaches()
        {
            bufferPool.Clear();
            foreach (CacheKey key in sectionSlopeCache.Keys)
            {
                if (sectionSlopeCache[key].Shape != null)
                {
                    sectionSlopeCache[key].Shape.Dispose();
                }
            }
            sectionSlopeCache.Clear();
            foreach (DesignKey key in designCaches.Keys)
            {
                if (designCaches[key].Shape != null)
                {
                    designCaches[key].Shape.Dispose();
                }
            }
            designCaches.Clear();
        }

        public double GetStartStation()
        {
            // Requires an active road; if currentRoad is null this throws NullReferenceException.
            return this.currentRoad.StartStation.Station;
        }

        /// <summary>
        /// Every false return leaves GlobalData.RoadContext null and info null. True means the new
        /// context stays global and is described by info.
        /// </summary>
        public bool OpenRoad(string fileName, IApplication application, out ProRoadDocInfo info)
        {
            // Any previous context is disposed first, so only one road file is open through the
            // global context at a time.
            if (GlobalData.RoadContext != null)
            {
                ((IDisposable)GlobalData.RoadContext).Dispose();
                GlobalData.RoadContext = null;
            }
            // Set before any check, so info is null on every failure path below.
            info = null;
            GlobalData.RoadContext = new TpContext(fileName, application);
            if (!GlobalData.RoadContext.IsInitialized())
            {
                GlobalData.RoadContext = null;
                return false;
            }
            TpContext context = (TpContext)GlobalData.RoadContext;
            if (!context.ReadFile(fileName))
            {
                ((IDisposable)GlobalData.RoadContext).Dispose();
                GlobalData.RoadContext = null;
                return false;
            }
            LinearType units = context.GetTMFormatUnit();
            int roadCount = GetRoadCount();
            // The file must contain at least one road and a recognised linear unit.
            if (roadCount < 1 || units == LinearType.Unknown)
            {
                ((IDisposable)GlobalData.RoadContext).Dispose();
                GlobalData.RoadContext = null;
                return false;
            }
            int projectType = -1;
            // Reads a 17-character project variable into projectType. Only the value 3 matters: it
            // becomes the boolean flag passed to ProRoadDocInfo.
            P3EngVcAPI.TM_GetStringProjVar(context.AsciiStringToTpText(CharXorHelper.XorString("", 59228)), 17, ref projectType, context.AsciiStringToTpTextToLength("", 17));
            info = new ProRoadDocInfo(GlobalData.RoadContext, roadCount, units, projectType == 3);
            return true;
        }

        /// <summary>
        /// Always returns true, even when nothing was open.
        /// </summary>
        public bool CloseRoad()
        {
            if (currentRoad != null)
            {
                DeactivateRoad(currentRoad);
                this.currentRoad = null;
            }
            if (GlobalData.RoadContext != null)
            {
                ((IDisposable)GlobalData.RoadContext).Dispose();
                GlobalData.RoadContext = null;
            }
            return true;
        }

        /// <summary>
        /// The engine supplies the start, current and end stations in TM units, and each is
        /// converted to meters. With cross sections, each location is taken from the section found
        /// at that station. Otherwise it is located on the alignment. A failed lookup leaves the
        /// location invalid. The HAL points reuse the start and end values, and the method always
        /// returns true.
        /// </summary>
        private bool ComputeStationPoints(bool includeMinor, int roadIndex, int roadwayIndex, int hal, int halPolyseg, ref bool hasXSections, ref bool hasTemplate, ref StationPoint startPoint, ref StationPoint endPoint, ref StationPoint halStartPoint, ref StationPoint halEndPoint)
        {
            double startStation = 0.0;
            double endStation = 0.0;
            double currentStation = 0.0;
            P3EngVcAPI.TMO_InitStations(includeMinor, roadIndex, roadwayIndex, hal, halPolyseg, ref hasXSections, ref hasTemplate, ref startStation, ref endStation, ref currentStation);
            NLLocation startLoc = NLLocation.GetInvalidLoc();
            NLLocation currentLoc = NLLocation.GetInvalidLoc();
            NLLocation endLoc = NLLocation.GetInvalidLoc();
            if (hasXSections)
            {
                ProXSection section;
                if (TryGetSectionAtMeters(hal, halPolyseg, Document.TMUnitsToMeters(startStation), hasTemplate, out section))
                {
                    startLoc = section.StationLoc;
                }
                if (TryGetSectionAtMeters(hal, halPolyseg, Document.TMUnitsToMeters(currentStation), hasTemplate, out section))
                {
                    currentLoc = section.StationLoc;
                }
                if (TryGetSectionAtMeters(hal, halPolyseg, Document.TMUnitsToMeters(endStation), hasTemplate, out section))
                {
                    endLoc = section.StationLoc;
                }
            }
            else
            {
                double distance;
                // The distance out-value is overwritten by each call and is not used.
                TryLocateStationPoint(roadIndex, hal, halPolyseg, Document.TMUnitsToMeters(startStation), out startLoc, out distance);
                TryLocateStationPoint(roadIndex, hal, halPolyseg, Document.TMUnitsToMeters(currentStation), out currentLoc, out distance);
                TryLocateStationPoint(roadIndex, hal, halPolyseg, Document.TMUnitsToMeters(endStation), out endLoc, out distance);
            }
            startPoint = new StationPoint(startLoc, Document.TMUnitsToMeters(startStation));
            endPoint = new StationPoint(endLoc, Document.TMUnitsToMeters(endStation));
            halStartPoint = new StationPoint(startLoc, Document.TMUnitsToMeters(startStation));
            halEndPoint = new StationPoint(endLoc, Document.TMUnitsToMeters(endStation));
            return true;
        }

        /// <summary>
        /// Succeeds only when the engine returns design geometry for the station and the polyseg
        /// header of that geometry reports at least one point.
        /// </summary>
        private bool LoadXsection(double station, int design)
        {
            int xsection = 0;
            int polyseg = 0;
            if (P3EngVcAPI.TM_InitXsection(ref xsection) != 0)
            {
                return false;
            }
            try
            {
                double sectionStation = 0.0;
                double firstValue = 0.0;
                double secondValue = 0.0;
                int field1 = 0;
                int field2 = 0;
                int field3 = 0;
                int field4 = 0;
                int field5 = 0;
                int field6 = 0;
                int field7 = 0;
                int field8 = 0;
                int field9 = 0;
                int field10 = 0;
                int field11 = 0;
                // Unmanaged space for 25 ints that receives the design values. It is freed on both
                // the failure and the success branch before the header is read.
                IntPtr values = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)) * 25);
                if (P3EngVcAPI.TM_GetXDesign(station, xsection, design, 1, 0, ref sectionStation, ref firstValue, ref secondValue, ref secondValue, ref field1, ref field2, ref field3, ref field4, ref field5, ref field6, ref field7, ref field8, ref field9, ref polyseg, ref field10, ref field11, values) != 0)
                {
                    Marshal.FreeHGlobal(values);
                    return false;
                }
                Marshal.FreeHGlobal(values);
                int headerValue = 0;
                int pointCount = 0;
                double headerDouble = 0.0;
                // The same variables receive several header outputs; only pointCount is checked
                // afterwards.
                if (P3EngVcAPI.TM_GetHeaderPolyseg(polyseg, ref headerDouble, ref headerDouble, ref headerDouble, ref headerDouble, ref headerDouble, ref headerValue, ref pointCount, ref headerValue, ref headerValue, ref headerValue, ref headerValue) != 0)
                {
                    return false;
                }
                // A polyseg with zero points counts as failure.
                if (pointCount < 1)
                {
                    return false;
                }
            }
            finally
            {
                // Runs for every return inside the try block, so the cross section allocated by
                // TM_InitXsection is always freed.
                P3EngVcAPI.TM_FreeXsection(xsection);
            }
            return true;
        }

        public bool TryGetRoadInfo(int road, out ProRoadInfo info)
        {
            // Activates the road by index, passing null as the second argument.
            return TryActivateRoad(road, null, out info);
        }
    }
}
