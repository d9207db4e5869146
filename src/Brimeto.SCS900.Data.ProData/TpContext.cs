/*
 * Wraps one engine context for a road project: a constructor sizes and creates the context,
 * ReadFile loads a project and caches its linear unit, and the other methods read or change unit,
 * azimuth and cross-section state through P3EngVcAPI. The cached unit in m_TmUnit starts as Meter,
 * is replaced by ReadFile or UseUserUnit, and is translated by the unit getters. Cross-section
 * methods convert metre stations with TpAPI.MetersToTpUnits and map them onto a HAL with
 * TM_LengthToStationHal before creating, finding or deleting cross-sections there. Dispose tears
 * the context down only if a constructor succeeded.
 */
using System;
using System.Text;
using System.IO;
using Brimeto.Notelib;
using Brimeto.Notelib.Units;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Testing.API;

namespace Brimeto.SCS900.Data.ProData
{
    /// <summary>
    /// Holds the engine context handle and tracks whether it was created and whether cross-sections
    /// are open. Most engine calls here take no context handle, so they act on whatever state the
    /// engine currently holds.
    /// </summary>
    public class TpContext : IDisposable, IRoadContext
    {
        /// <summary>
        /// True if initialized
        /// If false ensure that subsequent code does not use P3EngVc functions
        /// </summary>
        protected bool m_bInitialized = false;

        /// <summary>
        /// Context Id - context handle
        /// </summary>
        protected int m_iContext;

        /// <summary>
        /// True if XSections opened
        /// If true ensure that CloseXsections is called <see cref="CloseXsections">CloseXsections</see>
        /// </summary>
        protected bool m_bXsectionOpened = false;

        /// <summary>
        /// HAL index passed to the last successful OpenXsections. It is not reset by
        /// CloseXsections, so it is only meaningful while m_bXsectionOpened is true.
        /// </summary>
        protected int m_nHalForXsection;
        /// <summary>
        /// Road index from the last successful OpenXsections; -1 means flat.
        /// </summary>
        protected int m_nRoadIndexForXsection;

        /// <summary>
        /// Check if initialized
        /// </summary>
        /// <returns></returns>
        public bool IsInitialized()
        {
            // Set only by the constructors: false if TM_ContextCreate failed or, in the
            // memory-size constructor, if resizing failed.
            return m_bInitialized;
        }

        public int ContextId
        {
            get
            {
                // Handle filled in by TM_ContextCreate; it is destroyed in Dispose, or in the
                // memory-size constructor when resizing fails.
                return m_iContext;
            }
        }

        private IApplication m_application;

        /// <summary>
        /// The setter is private, so only the constructors assign the application.
        /// </summary>
        protected IApplication Application
        {
            get { return m_application; }
            private set { m_application = value; }
        } 

        protected System.Text.Encoding TextEncoding
        {
            get
            {
                // Throws InvalidCastException if the active display language does not implement
                // ITestLanguage, so every text conversion below depends on it.
                ITestLanguage activeDisplayLanguage = (ITestLanguage) Application.LanguageController.ActiveDisplayLanguage;
                return activeDisplayLanguage.TextEncoding;
            }
        }

        /// <summary>
        /// Are the xsections opened, and with which HAL index and road
        /// </summary>
        /// <param name="nHalForXsection">hal index</param>
        /// <param name="nRoadIndexForXsection">road, will be -1 for flat</param>
        /// <returns>True if xsections opened</returns>
        public bool IsXsectionOpened(ref int nHalForXsection, ref int nRoadIndexForXsection)
        {
            // The ref values are always overwritten, even when the method returns false.
            nHalForXsection = m_nHalForXsection;
            nRoadIndexForXsection = m_nRoadIndexForXsection;

            return m_bXsectionOpened;
        }

        public byte[] StringToTpText(string text)
        {
            // Uses the display-language encoding; the Ascii variants below force ASCII instead.
            return Notelib.NLString.StringToByteArray(text, TextEncoding);
        }

        public byte[] AsciiStringToTpText(string text)
        {
            return Notelib.NLString.StringToByteArray(text, Encoding.ASCII);
        }

        public byte[] StringToTpTextToLength(string text, int maxBufferLength)
        {
            // Bounds the converted bytes by maxBufferLength, for engine calls that expect a
            // fixed-size buffer.
            return Notelib.NLString.StringToByteArrayToLength(text, maxBufferLength, TextEncoding);
        }

        public byte[] AsciiStringToTpTextToLength(string text, int maxBufferLength)
        {
            return Notelib.NLString.StringToByteArrayToLength(text, maxBufferLength, Encoding.ASCII);
        }

        public string TpTextToString(byte[] text)
        {
            // Inverse of StringToTpText, decoding with the same display-language encoding.
            return Notelib.NLString.ByteArrayToString(text, TextEncoding);
        }



        #region Attributes

        /// <summary>
        /// Cached linear unit of the loaded project, returned by GetTMFormatUnit and mapped by
        /// GetTMUnit and GetUserTMFormatUnit.
        /// </summary>
        protected TMFormatUnits.LinearType m_TmUnit = TMFormatUnits.LinearType.Meter;

        #endregion  // Attributes

        /// <summary>
        /// Create a new context while calculating the estimated memory requirements 
        /// </summary>
        /// <param name="fileName">name of file</param>
        public TpContext(string fileName, IApplication application)
        {
            // Assigned first so the application is available even when context creation fails and
            // the constructor returns early.
            Application = application;
            int numberObjects = 0;
            int numberPolysegs = 0;
            int numberXsections = 0;

            // File.OpenRead throws if the file cannot be opened; that exception leaves the
            // constructor before any engine context exists.
            using (FileStream fs = File.OpenRead(fileName))
            {
                using (BinaryReader br = new BinaryReader(fs))
                {
                    // Skips the first 64 bytes and reads five header integers, using only the
                    // second, third and fifth.
                    br.BaseStream.Seek(64, SeekOrigin.Begin);
                    br.ReadInt32();
                    numberObjects = br.ReadInt32();
                    // One is added to the object count read from the header.
                    numberObjects++;
                    numberPolysegs = br.ReadInt32();
                    br.ReadInt32();
                    numberXsections = br.ReadInt32();
                    // Example: header counts 10 objects, 8 polysegs and 5 cross-sections; objects
                    // becomes 11, and since 11 < 8 + 5 + 1 it is raised to 14.
                    if (numberObjects < numberPolysegs + numberXsections + 1)
                        numberObjects = numberPolysegs + numberXsections + 1;
                }
                fs.Close();
            }

            //Create the context
            if (P3EngVcAPI.TM_ContextCreate(ref m_iContext) != 0)
            {
                m_bInitialized = false;
                return;
            }

            // Reads the engine's current limits so they are only raised when the file needs more
            // room.
            int iCurPolysegs, iCurObjs, iCurCors;
            iCurPolysegs = iCurObjs = iCurCors = 0;
            P3EngVcAPI.TM_GetMaxObjects(ref iCurObjs, ref iCurPolysegs, ref iCurCors);
            // Raises all three limits when any needed count exceeds the current one; the return
            // value of TM_SetMaxObjects is not checked here.
            if (numberObjects > iCurObjs)
                P3EngVcAPI.TM_SetMaxObjects(0, numberObjects, numberPolysegs, numberXsections);
            else if (numberPolysegs > iCurPolysegs || numberXsections > iCurCors)
                P3EngVcAPI.TM_SetMaxObjects(0, numberObjects, numberPolysegs, numberXsections);

            // Reached whether or not the limits were changed.
            m_bInitialized = true;

        }

        /// <summary>
        /// Create a new context with specified amount of memory
        /// </summary>
        /// <param name="memSize">maximum memory</param>
        public TpContext(int memSize, IApplication application)
        {
            Application = application;
            //Create the context
            if (P3EngVcAPI.TM_ContextCreate(ref m_iContext) != 0)
            {
                m_bInitialized = false;
                return;
            }

            // Current limits; iCurCors is passed back unchanged when resizing.
            int iCurPolysegs, iCurObjs, iCurCors;
            iCurPolysegs = iCurObjs = iCurCors = 0;
            P3EngVcAPI.TM_GetMaxObjects(ref iCurObjs, ref iCurPolysegs, ref iCurCors);

            // Resizes only if memSize exceeds the object or polyseg limit, setting both to
            // memSize. Example: limits 500/500 and memSize 1000 sets both to 1000; memSize 200
            // changes nothing.
            if ((memSize > iCurObjs || memSize > iCurPolysegs) &&
                 (P3EngVcAPI.TM_SetMaxObjects(0, memSize, memSize, iCurCors) != 0))
            {
                // A failed resize destroys the newly created context so no half-set-up context
                // remains.
                P3EngVcAPI.TM_ContextDestroy(m_iContext);
                m_bInitialized = false;
                return;
            }

            m_bInitialized = true;
        }

        /// <summary>
        /// Open the project file
        /// </summary>
        /// <param name="fileName">name of file</param>
        /// <returns>true if the project was read</returns>
        public bool ReadFile(string fileName)
        {
            int project = 0;
            // The file name is encoded with Encoding.Default, not the display-language encoding
            // used by the text helpers.
            int error = P3EngVcAPI.TM_ReadProject(NLString.StringToByteArray(fileName, Encoding.Default), ref project);

            // The unit is reloaded only after a successful read; after a failed read m_TmUnit
            // keeps its previous value.
            if (error == 0)
                m_TmUnit = LoadTMUnit();

            return error == 0;
        }

        /// <summary>
        /// Fill the distance format and flavor for the current profile
        /// </summary>
        /// <returns>distance format</returns>
        public int GetTMFormatUnitInt()
        {
            // Integer value of the cached enum, not the 0/1 code returned by GetTMUnit.
            return (int) GetTMFormatUnit();
        }

        /// <summary>
        /// Fill the distance format and flavor for the current profile
        /// </summary>
        /// <returns>distance format</returns>
        public TMFormatUnits.LinearType GetTMFormatUnit()
        {
            return m_TmUnit;
        }

        /// <summary>
        /// Fill the distance format and flavor for the current profile
        /// </summary>
        /// <returns>distance format</returns>
        public TMFormatUnits.LinearType GetUserTMFormatUnit()
        {
            // Any unit other than Default is returned as loaded; Default falls back to the survey
            // unit chosen in OpenWOWorkflowArgs.
            if (m_TmUnit != TMFormatUnits.LinearType.Default)
                return m_TmUnit;

            if (OpenWOWorkflowArgs.SurveyUnit.IntValue == (int)SurveyUnits.USSurveyFeet)
                return TMFormatUnits.LinearType.USSurveyFoot;
            if (OpenWOWorkflowArgs.SurveyUnit.IntValue == (int)SurveyUnits.Feet)
                return TMFormatUnits.LinearType.InternationalFoot;

            // Any other survey unit, or none chosen, gives metres.
            return TMFormatUnits.LinearType.Meter;
        }

        /// <summary>
        /// Return the distance units
        /// </summary>
        /// <returns>units</returns>
        public int GetTMUnit()
        {
            // Maps the cached unit to the engine's code: 0 for every foot and inch type, 1 for
            // metres and for anything else, including Default and Unknown.
            switch (m_TmUnit)
            {
                case TMFormatUnits.LinearType.Meter:
                    return 1;
                case TMFormatUnits.LinearType.InternationalFoot:
                case TMFormatUnits.LinearType.USSurveyFoot:
                case TMFormatUnits.LinearType.FeetAndInches:
                case TMFormatUnits.LinearType.Inch:
                case TMFormatUnits.LinearType.USSurveyFeetAndInches:
                    return 0;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Static, so it reads whatever project is current in the engine rather than anything tied
        /// to this instance.
        /// </summary>
        public static TMFormatUnits.LinearType LoadTMUnit()
        {
            int units = 0;
            int[] gint3Data = new int[3];
            int[] tint3Data = new int[3];

            // Only the first output, the unit code, is used; the two arrays are required by the
            // call but ignored.
            P3EngVcAPI.TM_GetProjectUnits(ref units, gint3Data, tint3Data);

            switch (units)
            {
                // Code 0 is treated as feet; the conversion factor decides which foot.
                case 0:
                {
                    double conversionFactor = 0, lateral_factor = 0, vertical_factor = 0;
                    P3EngVcAPI.TM_GetConversionFactors(units, ref conversionFactor, ref lateral_factor, ref vertical_factor);
                    // Picks whichever standard foot the factor is closer to: 1200/3937 m for the
                    // US survey foot or 0.3048 m for the international foot. Example: 0.3048006 is
                    // nearer the first and gives USSurveyFoot.
                    if (Math.Abs(conversionFactor - 0.30480060960121924) < Math.Abs(conversionFactor - 0.3048))
                        return TMFormatUnits.LinearType.USSurveyFoot;
                    return TMFormatUnits.LinearType.InternationalFoot;
                }
                case 1:
                    return TMFormatUnits.LinearType.Meter;
                default:
                    // For any other project unit code, falls back to the engine's general unit
                    // setting.
                    P3EngVcAPI.TM_GetUnits(ref units);
                    if (units == 0)
                        return TMFormatUnits.LinearType.Default;
                    return TMFormatUnits.LinearType.Unknown;
            }
        }


        /// <summary>
        /// Set the units to be used
        /// </summary>
        /// <param name="unit">survey unit</param>
        public void UseUserUnit(SurveyUnits unit)
        {
            // tunits gets 1 here but is overwritten by TM_GetProjectUnits before use.
            int gunits, tunits = 1;
            int[] gint3Data;
            int[] tint3Data;

            // Example: Feet or USSurveyFeet give code 0 (feet); every other unit gives 1 (metres),
            // matching the codes LoadTMUnit reads.
            gunits = (unit == SurveyUnits.Feet || unit == SurveyUnits.USSurveyFeet) ? 0 : 1;

            gint3Data = new int[3];
            tint3Data = new int[3];
            // Reads the current arrays first so writing them back changes only the unit code.
            P3EngVcAPI.TM_GetProjectUnits(ref tunits, gint3Data, tint3Data);
            P3EngVcAPI.TM_SetProjectUnits(gunits, gint3Data, tint3Data);

            if (gunits == 0)
            {
                // Reads all three factors so the lateral and vertical factors are written back
                // unchanged.
                double conversionFactor = 0, lateral_factor = 0, vertical_factor = 0;
                P3EngVcAPI.TM_GetConversionFactors(0, ref conversionFactor, ref lateral_factor, ref vertical_factor);
                // Sets the exact factor that LoadTMUnit later compares against, so a reload
                // returns the same foot type.
                if (unit == SurveyUnits.USSurveyFeet)
                    conversionFactor = 0.30480060960121924;
                else
                    conversionFactor = 0.3048;
                P3EngVcAPI.TM_SetConversionFactors(0, conversionFactor, lateral_factor, vertical_factor);
            }

            // Keeps the cached unit in step with what was written to the engine, without calling
            // LoadTMUnit.
            switch (unit)
            {
                case SurveyUnits.Feet:
                    m_TmUnit = TMFormatUnits.LinearType.InternationalFoot;
                    break;

                case SurveyUnits.USSurveyFeet:
                    m_TmUnit = TMFormatUnits.LinearType.USSurveyFoot;
                    break;
                default:
                    m_TmUnit = TMFormatUnits.LinearType.Meter;
                    break;
            }
        }

        public void SetAzimuthFormat(AzimuthFormats azimuthFormat)
        {
            double angleTolerance = 0;
            int mode = 0, from = 0;
            int format = 0;
            int direction = 0, azimuthZero = 0;
            int precision = 0;
            int uc = 0;

            // If the current settings cannot be read, nothing is written, so no setting is
            // overwritten with zeros.
            if (P3EngVcAPI.TM_GetCogoSettings(ref angleTolerance, ref mode, ref from, ref format, ref direction, ref azimuthZero, ref precision, ref uc) != 0)
                return;

            // Only format and direction change; format is 2 for degrees-minutes-seconds and 1 for
            // any other format, and direction is always 1.
            format = azimuthFormat == AzimuthFormats.DegreesMinutesSeconds ? 2 : 1;
            direction = 1;
            P3EngVcAPI.TM_SetCogoSettings(angleTolerance, mode, from, format, direction, azimuthZero, precision, uc);
        }

        /// <summary>
        /// Open the X sections for the given HALIndex and RoadIndex.  Call "CloseXSections" when done.
        /// </summary>
        /// <param name="nHal">hal index</param>
        /// <param name="nRoadIndex">road index, -1 for flat</param>
        /// <returns>true if success</returns>
        public bool OpenXsections(int nHal, int nRoadIndex)
        {
            // Closing first keeps at most one set open, so each open is matched by exactly one
            // TM_CloseXsections.
            CloseXsections();//Make sure it is closed first
            int specificPolyseg = 0;
            if (P3EngVcAPI.TM_OpenXsections(nHal, nRoadIndex, ref specificPolyseg) == 0)
            {
                // On failure the flag stays false because CloseXsections already cleared it.
                m_bXsectionOpened = true;

                m_nHalForXsection = nHal;
                m_nRoadIndexForXsection = nRoadIndex;


                return true;
            }

            return false;
        }
        /// <summary>
        /// Close the xsections
        /// </summary>
        public void CloseXsections()
        {
            // Guarded by the flag, so calling it when nothing is open, or twice, makes no engine
            // call.
            if (m_bXsectionOpened == true)
            {
                m_bXsectionOpened = false;
                P3EngVcAPI.TM_CloseXsections();
            }
        }
        /// <summary>
        /// Create Xsections at the required station
        /// </summary>
        /// <param name="station">station</param>
        /// <param name="nHalIndex">hal index</param>
        public void CreateXLinesAtStation(double station, int nHalIndex)
        {
            double tpStation = 0;
            int nNoPoints = 0;
            int segmentType = 0;
            int nPolysegIndex = 0;
            byte[] halName = new byte[17];

            // Fetches the HAL to get the polyseg index used when creating the line; stops quietly
            // if the HAL cannot be read.
            if (P3EngVcAPI.TM_GetHal(nHalIndex, ref tpStation, ref nNoPoints, ref segmentType, ref nPolysegIndex, halName) != 0)
                return;

            // The caller's station is in metres and is converted to engine units, then mapped to a
            // station along this HAL in place.
            double idealStation = TpAPI.MetersToTpUnits(station);
            int stationPolyseg = 0;
            if (P3EngVcAPI.TM_LengthToStationHal(idealStation, nHalIndex, ref idealStation, ref stationPolyseg) != 0)
                return;

            // Only create a cross-section if none exists at this station
            double dummy = 0.0;
            int dirFlag = 0, pointsFlag = 0, vertex = 0;
            // A zero return means a cross-section was found near the station, so none is added.
            if (P3EngVcAPI.TM_FindXsection(idealStation, dirFlag, 2, ref idealStation, ref dummy, ref dirFlag, ref pointsFlag, ref vertex) == 0)
                return;

            double spacing = 0.0, width = 0.0, rod = 0.0, height = 0.0, slope = 0.0;
            int option = 0;
            int created = 0;
            // Only width and rod from the current cross-section settings are used for the new
            // line.
            P3EngVcAPI.TM_GetXSettings(ref spacing, ref width, ref rod, ref height, ref slope, ref option);
            P3EngVcAPI.TM_CreateXlineAtStation(idealStation, width, rod, 0, nPolysegIndex, -1, ref created);
        }

        /// <summary>
        /// Create Xsections at the 2D linework points
        /// </summary>
        /// <param name="nHalIndex">hal index</param>
        /// <param name="dEndStation">end station</param>
        public void CreateXLinesAtHALPoints(int nHalIndex, double dEndStation)
        {
            double tpStation = 0;
            int nNoPoints = 0;
            int segmentType = 0;
            int nPolysegIndex = 0;
            byte[] halName = new byte[17];

            // tpStation from the HAL is used as the start of the range, so lines run from the HAL
            // start to the end station.
            if (P3EngVcAPI.TM_GetHal(nHalIndex, ref tpStation, ref nNoPoints, ref segmentType, ref nPolysegIndex, halName) != 0)
                return;

            // The end station is converted from metres and mapped onto the HAL like in
            // CreateXLinesAtStation.
            double dIdealEnd = TpAPI.MetersToTpUnits(dEndStation);
            int endPolyseg = 0;
            if (P3EngVcAPI.TM_LengthToStationHal(dIdealEnd, nHalIndex, ref dIdealEnd, ref endPolyseg) != 0)
                return;

            double spacing = 0.0, width = 0.0, rod = 0.0, height = 0.0, slope = 0.0;
            int option = 0;
            P3EngVcAPI.TM_GetXSettings(ref spacing, ref width, ref rod, ref height, ref slope, ref option);
            P3EngVcAPI.TM_CreateXlinesAtHalPts(tpStation, dIdealEnd, width, rod, 0, nPolysegIndex, -1);
        }

        /// <summary>
        /// Create Xsections at the 2D linework points and specific HAL points.  will create only one xsection if needed
        /// </summary>
        /// <param name="station">station</param>
        /// <param name="nHalIndex">hal index</param>
        public void UpdateXLinesAtStation(double station, int nHalIndex)
        {
            int nXsectionCount = 0;
            // With no existing cross-sections, only the single line at the station is created.
            P3EngVcAPI.TM_NumberXsections(ref nXsectionCount);

            // If cross-sections already exist, also create them at the linework points up to the end of the alignment
            if (nXsectionCount > 0)
            {
                double tpStation = 0.0;
                double dEnd = 0.0;
                int nNoPoints = 0;
                int segmentType = 0;
                int nPolysegIndex = 0;
                byte[] halName = new byte[32];

                // Any failure here skips the HAL-point lines but still creates the station line
                // below.
                if (P3EngVcAPI.TM_GetHal(nHalIndex, ref tpStation, ref nNoPoints, ref segmentType, ref nPolysegIndex, halName) == 0)
                {
                    int nTempPolyseg = 0;
                    // Builds a temporary polyseg from the HAL's polyseg so its end station can be
                    // read.
                    if (P3EngVcAPI.TM_ComputePolysegRec(nPolysegIndex, 1, 0d, ref tpStation, ref dEnd, ref nTempPolyseg) == 0)
                    {
                        double dummy = 0.0;
                        int dummyInt = 0;
                        int pointCount = 0;
                        P3EngVcAPI.TM_GetHeaderPolyseg(nTempPolyseg, ref dummy, ref dummy, ref dummy, ref dummy, ref dummy, ref dummyInt, ref pointCount, ref dummyInt, ref dummyInt, ref dummyInt, ref dummyInt);

                        // Wraps the temporary polyseg's handle to query it; the wrapper must be
                        // used before the polyseg is deleted.
                        TpPolysegHeader polysegHeader = new TpPolysegHeader(new IntPtr(nTempPolyseg));
                        TpPolyseg poly = new TpPolyseg(polysegHeader);

                        //Store end station
                        double dEndStation = poly.GetEndStation();

                        // Deleted after the end station is read, since poly refers to this
                        // polyseg.
                        P3EngVcAPI.TM_DeletePolyseg(nTempPolyseg);
                        CreateXLinesAtHALPoints(nHalIndex, dEndStation);
                    }
                }
            }

            // Create XLinesAt Station
            CreateXLinesAtStation(station, nHalIndex);
        }

        /// <summary>
        /// Delete the cross-sections at the given station and hal if one exists
        /// </summary>
        /// <param name="station">station</param>
        /// <param name="nHalIndex">hal index</param>
        public void DeleteXLinesAtStation(double station, int nHalIndex)
        {
            double sta = 0;
            int polysegIndex = 0;
            // Converts the metre station to engine units and maps it onto the HAL; on failure
            // nothing is deleted.
            if (P3EngVcAPI.TM_LengthToStationHal(TpAPI.MetersToTpUnits(station), nHalIndex, ref sta, ref polysegIndex) != 0)
                return;

            P3EngVcAPI.TM_DeleteXsection(sta, polysegIndex, 1, 1);
        }

        /// <summary>
        /// Delete the context
        /// </summary>
        public void Dispose()
        {
            // Skipped when creation failed, since then there is no context to destroy.
            if (m_bInitialized == true)
            {
                // Clears the current polyseg and cross-section and closes the project before
                // destroying the context.
                P3EngVcAPI.TM_SetCurrPoly(0, 0);
                P3EngVcAPI.TM_SetCurrXsection(0, 1, -1);
                P3EngVcAPI.TM_CloseProject();
                P3EngVcAPI.TM_ContextDestroy(m_iContext);
            }
        }
    }
}
