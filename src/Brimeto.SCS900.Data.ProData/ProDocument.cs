using System;
using System.Collections.Generic;
using System.IO;
using Brimeto.Notelib;
using Brimeto.SCS900.Base;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Settings;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources.Strings;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Data.ProData.TMFormatUnits;
using Brimeto.SCS900.Tools.TestAPI;
using Brimeto.Notelib.Units;

namespace Brimeto.SCS900.Data.ProData
{
    /// <summary>
    /// Road document backed by a pro file through CrossSectionReader. It is always read-only, so
    /// the point, polyline, segment and attribute editing members only return null or false.
    /// </summary>
    public class ProDocument : IGCShapeObjectDocument, IGCDocument, IGCShapeRoadDocument
    {
        #region Member Functions

        /// <summary>
        /// Creates the road document.
        /// </summary>
        /// <param name="application">The main application.</param>
        public ProDocument(IApplication application)
        {
            // Application must be set first, because the reader is built with this document and
            // may reach the application through it.
            Application = application;
            m_Road = new CrossSectionReader(this);
            m_Roadways = new List<ProRoadwayPolyline>();
            // m_RoadDocInfo stays null until OpenDocument succeeds. TMUnits and ContextId
            // dereference it without a check.
            m_RoadDocInfo = null;
        }

        /// <summary>
        /// Closes the document when the instance is destroyed.
        /// </summary>
        ~ProDocument()
        {
            // This runs on the finalizer thread and reads GlobalData.RoadContext. When no context
            // exists at that point, only the fields are cleared.
            CloseDocument();
        }

        /// <summary>
        /// Opens a document with its file name.
        /// </summary>
        /// <param name="fileName">The filename of the document to open</param>
        /// <param name="readOnly">Whether to open the file in Read Only mode</param>
        /// <returns>Success code - true if the document with this handle was
        ///  successfully opened, false otherwise.</returns>
        public bool OpenDocument(string fileName, bool readOnly)
        {
            /* open road document */
            if (!m_Road.OpenRoad(fileName, Application, out m_RoadDocInfo))
                return false;

            /* go through all alignments */
            for (int i = 0; i < m_RoadDocInfo.NumberOfRoads; i++)
            {
                // The road index runs from 0 to NumberOfRoads - 1 and is the index the reader
                // expects in the calls below.
                ProRoadInfo roadInfo;

                /* Get road info */
                if (!m_Road.TryGetRoadInfo(i, out roadInfo))
                {
                    /* clear existing roadways on failure */
                    m_Roadways.Clear();
                    // Roadways collected in earlier iterations are dropped and m_strDocName is not
                    // set. m_RoadDocInfo keeps the value from OpenRoad, so CloseDocument will
                    // still close the road.
                    return false;
                }

                /* Create polyline structure */
                ProRoadwayPolyline polyline;
                // If the polyline cannot be built, the road is skipped without failing the open.
                // m_Roadways can therefore hold fewer entries than NumberOfRoads.
                if (m_Road.TryGetPolyline(
                    i, roadInfo.ActiveRoadName,
                    roadInfo.AlignmentPolySeg, 
                    roadInfo.AlignmentPolySeg,
                    roadInfo.StartStation.Station,
                    roadInfo.EndStation.Station, 
                    roadInfo.ValStations, 
                    out polyline) && 
                    polyline != null)
                {
                    // An alignment with no geometry becomes one straight segment from the start
                    // station point to the end station point. This gives it a location, a boundary
                    // and a PointCount of 2.
                    if (polyline.SegmentCount == 0)
                    {
                        /*Default start station and end station*/
                        ProLineSegment segment = new ProLineSegment(
                            new ProPoint(this, roadInfo.StartStation.Point, null,
                            roadInfo.StartStation.Station),
                            new ProPoint(this, roadInfo.EndStation.Point, null,
                            roadInfo.EndStation.Station));
                        // AddSegment creates the boundary from this first segment's two endpoints.
                        polyline.AddSegment(segment);
                        // The origin is set explicitly so that it does not depend on the
                        // StartStation that ProLineSegment derives for the default segment.
                        polyline.StationOrigin = roadInfo.StartStation.Station;
                    }

                    /* Add it to our roadway polyline */
                    m_Roadways.Add(polyline);
                }

                /* release road info when done */
                m_Road.DeactivateRoad(roadInfo);
            }

            /* Save the document name */
            m_strDocName = fileName;

            /* we're done */
            return true;
        }

        /// <summary>
        /// Close the document.
        /// </summary>
        /// <returns>Whether the document was closed successfully.</returns>
        public bool CloseDocument()
        {
            // Without a road context, only the fields are reset. The road reader and any open
            // alignment are left as they are. m_Roadways is never cleared here, and every path
            // returns true.
            IRoadContext activeContext = GlobalData.RoadContext;

            if (activeContext == null)
            {
                m_RoadDocInfo = null;
                m_ActiveAlignment = null;
                m_strDocName = string.Empty;
                return true;
            }

            // Nothing was opened, or the document was already closed, so there is nothing to
            // release.
            if (m_RoadDocInfo == null)
            {
                return true;
            }

            /* close the alignment we are working on */
            CloseActiveRoadAlignment();

            /* release all the road info we created when we opened the document */
            m_Road.CloseRoad();

            /* release the doc info */
            m_RoadDocInfo = null;

            /* Blank out stuff */
            m_strDocName = string.Empty;

            return true;
        }

        /// <summary>
        /// Gets the Road ID from the loaded Road Data
        /// </summary>
        /// <returns>RoadID</returns>
        public int GetRoadId()
        {
            // 0 means no alignment is active.
            if (m_ActiveAlignment == null)
            {
                return 0;
            }

            if (m_ActiveAlignment == null)
            {
                return 0;
            }

            return m_ActiveAlignment.RoadID;
        }

        /// <summary>
        /// Saves the currently opened road file from InternalData to its filename.
        /// </summary>
        /// <returns>Success code - true if the road file successfully saved,
        /// false otherwise.</returns>
        public bool SaveRoadFile()
        {

            // m_strDocName is empty after CloseDocument and unset before a successful open, so the
            // save is skipped and false is returned.
            if (File.Exists(m_strDocName))
            {
                /* do save road file only if it exists */
                return SaveRoadFile(m_strDocName);
            }

            return false;
        }

        /// <summary>
        /// Saves the currently opened road file from InternalData to its filename.
        /// </summary>
        /// <param name="proName">raod pro data file path.</param>
        /// <returns>Success code - true if the road file successfully saved,
        /// false otherwise.</returns>
        public static bool SaveRoadFile(string proName)
        {
            // Only the file name of proName is used. The folder comes from the project path
            // combined with the selected site, and the design from the selected design. A return
            // code of 0 means success.
            return 0 == P3EngVcAPI.TMO_SaveProToFile(
                Path.Combine(AllSiteSettings.ProjectPath, 
                    OpenWOWorkflowArgs.SelectedSite.StringValue), 
                    OpenWOWorkflowArgs.SelectedDesign.StringValue,
                    Path.GetFileName(proName), string.Empty);
        }

        /// <summary>
        /// Resets the cross section cache
        /// </summary>
        public void ResetCrossSectionCache()
        {
            // The constructor always sets m_Road, so this check only matters for code that clears
            // it.
            if (m_Road != null)
            {
                m_Road.ClearCaches();
            }
        }

        /// <summary>
        /// Checks if the TM converted units and the Site unit are compatible.
        /// </summary>
        /// <param name="siteUnit">The site unit.</param>
        public bool CheckTMUnitToSiteUnit(SurveyUnits siteUnit)
        {
            // Units are unknown before a successful open, so nothing is considered compatible.
            if (m_RoadDocInfo == null)
            {
                return false;
            }

            LinearType lenUnits = m_RoadDocInfo.TMUnits;
            // Feet match UK international feet only. US survey feet, inches and miles match US
            // survey feet. Metres and decimetres match metres. Every other unit is rejected.
            switch (lenUnits)
            {
                case LinearType.Feet:
                    return siteUnit == SurveyUnits.UK_International_Feet;

                case LinearType.US_Survey_Feet:
                    if (siteUnit == SurveyUnits.US_Survey_Feet)
                    {
                        return true;
                    }

                    return false;

                case LinearType.Meter:
                case LinearType.Deci_Meters:
                    if (siteUnit == SurveyUnits.Meters)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                case LinearType.US_Survey_Inches:
                case LinearType.US_Survey_Miles:
                    if (siteUnit == SurveyUnits.US_Survey_Feet)
                    {
                        return true;
                    }

                    return false;
                    
                case LinearType.Centimeters:
                case LinearType.Millimeters:
                case LinearType.Micrometers:   
                case LinearType.Nanometers:
                case LinearType.NonPhysical:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checks if the ProDocument is created by SCS900.
        /// </summary>
        /// <returns>If created by SCS900.</returns>
        public bool IsSCS900Road()
        {
            // Returns false before a document is opened and after it is closed.
            if (m_RoadDocInfo != null && m_RoadDocInfo.IsSCS900CreatedRoad)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region IGCShapeRoadDocument Member Functions

        /// <summary>
        /// Gets the active road alignment in the document.
        /// </summary>
        /// <returns>The active road alignment in the document.</returns>
        public IGCAlignment GetActiveRoadAlignment()
        {
            return m_ActiveAlignment;
        }

        /// <summary>
        /// Gets road alignment corresponding to a line.
        /// This method creates a new road alignment object from the line.
        /// </summary>
        /// <param name="line">Poly line. It uses NLLocation[] as input.</param>
        /// <returns>The road alignment corresponding to the line.</returns>
        public IGCAlignment GetRoadAlignmentFromLine(IGCPolyline line)
        {
            if (line == null)
            {
                return null;
            }

            // Only roadways produced by a pro document can become alignments. Any other polyline
            // type returns null.
            ProRoadwayPolyline roadway = line as ProRoadwayPolyline;

            if (roadway == null)
            {
                return null;
            }

            ProRoadingAlignment currentRoad = null;

            // The same instance as the active alignment is returned, not a copy.
            if (m_ActiveAlignment != null && m_ActiveAlignment.PolyLine == line)
            {
                return m_ActiveAlignment;
            }

            // The new alignment is not made active. It belongs to the caller, and the active
            // alignment is left unchanged.
            ProRoadingAlignment roadAlignment = new ProRoadingAlignment(this);

            /* copy over XSection lines from active alignment if available */
            if ((m_ActiveAlignment != null) && (m_ActiveAlignment.IsOpen))
            {
                currentRoad = m_ActiveAlignment;
            }
            else
            {
                currentRoad = null;
            }

            // The active alignment is passed only while it is open, so its cross-section lines can
            // be reused.
            if (!roadAlignment.OpenRoadAlignment(roadway, currentRoad))
            {
                return null;
            }

            return roadAlignment;
        }


        /// <summary>
        /// Set the road alignment as the active road alignment in the document.
        /// It uses the input line as the road alignment
        /// This method creates a line object in the document
        /// if the input line is not found in the document.
        /// </summary>
        /// <param name="line">
        /// IGCPolyline containing the points of the alignment.
        /// It calculates the station from the coordinates of the points.
        /// </param>
        /// <param name="bShouldShowXSections">Should show 3D x-sections.
        /// Issued to speed up preformance.
        /// If no user want to see the x-sections, we don't need to build
        /// 3d coordinates.
        /// </param>
        /// <returns>The road alignment object..</returns>
        public IGCAlignment SetActiveRoadAlignment(IGCPolyline line, bool bShouldShowXSections)
        {
            // No event processor is passed, so the UI is not pumped during cross-section creation.
            return SetActiveRoadAlignment(line, bShouldShowXSections, null);
        }

        /// <summary>
        /// Set the road alignment as the active road alignment in the document.
        /// </summary>
        /// <param name="line">IGCPolyline containing the points of the alignment.
        /// It calculates the station from the coordinates of the points.
        /// </param>
        /// <param name="bShouldShowXSections">Should show 3D x-sections.
        /// Issued to speed up preformance.
        /// If no user want to see the x-sections, we don't need to build
        /// 3d coordinates.
        /// </param>
        /// <param name="eventProcessor">The event processer to update UI
        /// while estimating calculation.</param>
        /// <returns>The road alignment object..</returns>
        public IGCAlignment SetActiveRoadAlignment(IGCPolyline line,
            bool bShouldShowXSections, Action eventProcessor)
        {
            // A null line deactivates the document's alignment.
            if (line == null)
            {
                /*
                 * if this is null, we close the active road alignment and 
                 * setACtiveRoadAlg returns null;
                */
                CloseActiveRoadAlignment(); 
                // CloseActiveRoadAlignment leaves a non-open alignment in place, so the field is
                // cleared here explicitly.
                m_ActiveAlignment = null;
                return null;
            }

            /* Determines if line is a roadway polyline */
            ProRoadwayPolyline roadway = line as ProRoadwayPolyline;

            /* Not a roadway polyline, return null */
            if (roadway == null)
            {
                // The current active alignment stays active and open.
                return null;
            }

            /* We're already active on this line */
            if (m_ActiveAlignment != null && m_ActiveAlignment.PolyLine == line)
            {
                // The alignment is not reopened, so bShouldShowXSections and eventProcessor have
                // no effect in this case.
                return m_ActiveAlignment;
            }

            /* close any open roadway */
            CloseActiveRoadAlignment();

            // The previous alignment is already closed at this point. If opening fails, no
            // alignment is active.
            m_ActiveAlignment = new ProRoadingAlignment(this);
            if (!m_ActiveAlignment.OpenRoadAlignment(roadway, bShouldShowXSections))
            {
                m_ActiveAlignment = null;
                return null;
            }

            // Tangent points from an earlier activation are removed first. Otherwise repeated
            // activations would add duplicates.
            roadway.RemoveTangentPtsFromTemplates();
            /*first part*/
            StationPoint stationPt = new StationPoint(NLLocation.GetInvalidLoc(), 0d);
            /* will use this method to layout current design template */
            string strTemplateName = string.Empty;
            // Template stations are visited in the order the alignment returns them. Each one is
            // added as a RoadAlignment tangent point until GetNextTemplateStation returns false.
            if (m_ActiveAlignment.GetFirstTemplateStation(ref stationPt, ref strTemplateName))
            {
                roadway.AddTangentPtFromTemplates(stationPt.Point, stationPt.Station, AlignmentPointType.RoadAlignment);

                StationPoint nextPoint = new StationPoint(NLLocation.GetInvalidLoc(), 0d);
                while (m_ActiveAlignment.GetNextTemplateStation(stationPt, ref nextPoint, ref strTemplateName))
                {
                    // Each step continues from the station just found.
                    stationPt = nextPoint;
                    roadway.AddTangentPtFromTemplates(stationPt.Point, stationPt.Station, AlignmentPointType.RoadAlignment);
                }
            }

            /** create and draw xsection lines regardless*/
            m_ActiveAlignment.CreateXSectionLines(eventProcessor);

            // Cross-section lines have already been created, whatever bShouldShowXSections was.
            return m_ActiveAlignment;
        }

        /// <summary>
        /// Close road alignment as the active road alignment in the document.
        /// </summary>
        public void CloseActiveRoadAlignment()
        {
            // An alignment that is not open stays referenced by m_ActiveAlignment.
            if (m_ActiveAlignment == null || !m_ActiveAlignment.IsOpen)
            {
                return;
            }

            m_ActiveAlignment.CloseRoadAlignment();
            m_ActiveAlignment = null;
        }


        #endregion

        #region IGCShapeDocument Member Functions

        /// <summary>
        /// Get internal data.
        /// </summary>
        /// <returns>Internal data</returns>
        public object GetInternalObject()
        {
            // The document acts as its own internal object.
            return this;
        }

        /// <summary>
        /// Loads road-alignments to the shape object store.
        /// </summary>
        /// <param name="store">Shape object store to which shape
        /// objects are to be loaded</param> 
        /// <param name="uiFactory">The UI Factory</param>
        /// <returns>Success code</returns>
        public bool LoadShapeObjects(IShapeObjectStore store,
            IGCUIFactory uiFactory)
        {
            /*Adding all roadway alignments to the shapestore*/
            for (int i = 0; i < m_Roadways.Count; i++)
            {
                // store must not be null. Only roadways built by OpenDocument are added, in road
                // order.
                store.AddPolyline(m_Roadways[i]);
            }

            return true;
        }

        #endregion

        #region IGCDocument Member Functions

        /// <summary>
        /// Creates a new point.
        /// Not used for road field here.
        /// </summary>
        /// <param name="location">Northing and Easting location of the point</param> 
        /// <returns>Reference to the new point</returns>
        public IGCPoint CreatePoint(NLLocation location)
        {
            return null;
        }

        /// <summary>
        /// Deletes a specified point from the document.
        /// Not used for road field here.
        /// </summary>
        /// <param name="point">Reference to the point to delete</param>
        /// <returns>Success code</returns>
        public bool DeletePoint(IGCPoint point)
        {
            return false;
        }

        /// <summary>
        /// Saves a specified point to the document.
        /// Not used for road field here.
        /// </summary>
        /// <param name="point">Reference to the point to save</param>  
        /// <returns>Success code</returns>
        public bool SavePoint(IGCPoint point)
        {
            return false;
        }

        /// <summary>
        /// Creates a new polyline.
        /// Not used for road field here.
        /// </summary>
        /// <returns>Reference to the new polyline</returns>
        public IGCPolyline CreatePolyline()
        {
            return null;
        }


        /// <summary>
        /// Saves a specified polyline to the document.
        /// Not used for road field here.
        /// </summary>
        /// <param name="polyline">Reference to the polyline to save</param>
        ///  <param name="bSaveHeaderOnly">If true, save only the header part, 
        ///  to do a quick save. The linesegments used to define the polyline 
        ///  are not updated in this mode.</param>
        /// <returns>Success code</returns>
        public bool SavePolyline(IGCPolyline polyline, bool bSaveHeaderOnly)
        {
            return false;
        }

        /// <summary>
        /// Adds a specified polyline to the document.
        /// Not used for road field here.
        /// </summary>
        /// <param name="polyline">Reference to the polyline to add</param>  
        /// <returns>Success code</returns>
        public bool AddPolyline(IGCPolyline polyline)
        {
            return false;
        }

        /// <summary>
        /// Deletes a specified polyline from the document.
        /// No used for road daata here.
        /// </summary>
        /// <param name="polyline">Reference to the polyline to delete</param>
        /// <returns>Success code</returns>
        public bool DeletePolyline(IGCPolyline polyline)
        {
            return false;
        }

        /// <summary>
        /// Creates a new line segment and initalizes it. The line segment
        /// contains the specified points and belongs to the specified polyline.
        /// Not used for road field here.
        /// </summary>
        /// <param name="polyline">Parent polyline to which this line segment belongs</param>
        /// <param name="pt1">The first point in line segment</param>
        /// <param name="pt2">The second point in line segment</param>
        /// <param name="bSaveToFile">If true, save the line segments</param>        
        /// <returns>Reference to new line segment</returns>
        public IGCLineSegment CreateLineSegment(IGCPolyline polyline,
            IGCPoint pt1, IGCPoint pt2, bool bSaveToFile)
        {
            return null;
        }

        #endregion

        #region IGCShapeObjectDocument Member Functions

        /// <summary>
        /// Sets attribute of any shape object.
        /// Not used for road field here.
        /// </summary>
        /// <param name="shapeObj">Shape object whose attribute to set</param>
        /// <param name="attribute">Type of attribute to set</param> 
        /// <param name="attrObj">Attribute value</param>
        /// <returns>Success code</returns>
        public bool SetAttributeValue(IGCShapeObject shapeObj,
            ShapeAttribute attribute, object attrObj)
        {
            return false;
        }

        /// <summary>
        /// Create a new shape object attribute maps.
        /// Not used for road field here.
        /// </summary>
        /// <param name="shapeObj">Shape object a attribute map associate with.</param>
        /// <returns>New shape object attribute maps</returns>
        public IShapeAttributeMap CreateAttributeMap(IGCShapeObject shapeObj)
        {
            return null;
        }

        /// <summary>
        /// Sets attributes a shape object.
        /// Not used for road field here.
        /// </summary>
        /// <param name="shapeObj">Shape object whose attribute to set</param>
        /// <param name="attrMap">Attribute map to get attribute values from</param> 
        /// <returns>Success code</returns>
        public bool SetAttributeValues(IGCShapeObject shapeObj, IShapeAttributeMap attrMap)
        {
            return false;
        }

        /// <summary>
        /// Removes the given attribute from the shape object.
        /// Not used for road field here.
        /// </summary>
        /// <param name="shapeObj">Shape object</param>
        /// <param name="attribute">Attribute to remove</param>
        /// <returns>Success code</returns>
        public bool RemoveAttribute(IGCShapeObject shapeObj, ShapeAttribute attribute)
        {
            return false;
        }

        #endregion

        #region IGCShapeDocument Member Functions

        /// <summary>
        /// Gets the north, east extents of the design file.
        /// Not used for road field here.
        /// </summary>
        /// <param name="extent">The north, east extents of the design file. This
        /// doesn't includes any point, linesegment, arc that has only 2D coordinates.
        /// (The 3D coordinates are defaulted to the design elevation, nil elevation not
        /// included) Extent object is allocated by this function if success, in this case,
        /// the caller should call delete to release this object.</param>
        /// <returns>Success code</returns>
        public bool GetDesignExtents(out NLExtents extent)
        {
            extent=null;
            return false;
        }

        /// <summary>
        /// Returns the convex hull (2D) of the design file.
        /// Not used for road field here.
        /// </summary>
        /// <param name="boundary">The north, east coordinates of the convex hull. Points in the design 
        /// that have only 2D coordinates are included. If there are not enough elements in the 
        /// array to hold all the points, only partial result is returned to fill up the elements 
        /// in the array.</param>
        /// <returns>Success code</returns>
        public bool GetDesignBoundary(List<NLLocation> boundary)
        {
            return false;
        }
        #endregion

        #region AlignmentHelper
        /// <summary>
        /// Get grade value of file name point in roadway.
        /// </summary>
        /// <param name="location">Data locaiton</param>
        /// <param name="roadSubgrade">Road surface or subgrade elevation</param>
        /// <param name="subgradeType">Subgrade type</param>
        /// <param name="grade">Grade value</param>
        /// <returns>Whether get grade value of file name point successfully.</returns>
        public bool GetGradeFromSurface(NLLocation location,
            double roadSubgrade, ShapeOffsetType subgradeType, out double grade)
        {
            // On failure, grade holds MissingValue.
            grade=NLConstants.MissingValue;
            if (m_ActiveAlignment == null || !m_ActiveAlignment.IsOpen)
            {
                return false;
            }
            grade = m_ActiveAlignment.GetSurfaceGradeFromXSection(location, roadSubgrade, subgradeType);
            return true;
        }

        /// <summary>
        /// Convert input length / xy coordinate unit to the same unit
        /// in the .crd file for the definition in TMFormatUnits.
        /// If current unit is not a length unit, it doesn't do anything.
        /// </summary>
        /// <param name="x">Input value in current road unit.</param>
        /// <returns>Converted value in TMUnis.
        /// If current unit is not a length unit, it returns the original
        /// value.</returns>
        public double MetersToTMUnits(double x)
        {
            // The conversion is done by TpAPI and does not read m_RoadDocInfo.TMUnits.
            return TpAPI.MetersToTpUnits(x);

        }

        /// <summary>
        /// Convert input length / xy coordinate unit to meters.
        /// If current unit is not a length unit, it doesn't do anything.
        /// </summary>
        /// <param name="x">Input value in road unit.</param>
        /// <returns>Converted value in meteres.
        /// If current unit is not a length unit, it returns the original
        /// value.</returns>
        public double TMUnitsToMeters(double x)
        {
            // The conversion is done by TpAPI and does not read m_RoadDocInfo.TMUnits.
            return TpAPI.TpUnitsToMeters(x);
        }
        #endregion

        #region Member Variables

        /// <summary>
        /// The max error message length.
        /// </summary>
        private const int MaximumErrorLength = 260;

        /// <summary>
        /// The name of road Document.
        /// </summary>
        private string m_strDocName;

        /// <summary>
        /// The active road alignment.
        /// </summary>
        private ProRoadingAlignment m_ActiveAlignment;

        /// <summary>
        /// The road data reader.
        /// </summary>
        private CrossSectionReader m_Road;

        /// <summary>
        /// The road doc info.
        /// </summary>
        private ProRoadDocInfo m_RoadDocInfo;

        /// <summary>
        /// List for ProRoadwayPolyLines
        /// </summary>
        private List<ProRoadwayPolyline> m_Roadways;

        /// <summary>
        /// The main application.
        /// </summary>
        private IApplication m_Application;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the main application.
        /// </summary>
        internal IApplication Application
        {
            get { return m_Application; }
            private set { m_Application = value; }
        }

        #region IGCDocument Members

        /// <summary>
        /// Gets document type.
        /// </summary>
        public GCDocumentType DocumentType
        {
            get
            {
                return GCDocumentType.DXFFile;
            }
        }

        /// <summary>
        /// Gets whether the document is read only.
        /// </summary>
        /// <returns>Always true.</returns>
        public bool IsReadOnly()
        {
            return true;
        }


        /// <summary>
        /// Gets the road internal data.
        /// </summary>
        internal CrossSectionReader RoadStore
        {
            get { return m_Road; }
        }

        /// <summary>
        /// Gets the roadway units.
        /// </summary>
        public LinearType TMUnits
        {
            get
            {
                // This throws NullReferenceException before a successful open, or after
                // CloseDocument has run with a road context.
                return m_RoadDocInfo.TMUnits;
            }
        }

        /// <summary>
        /// Gets current road context.
        /// </summary>
        public int ContextId
        {
            get
            {
                // This has the same precondition as TMUnits: the document must be open.
                return m_RoadDocInfo.Context.ContextId;
            }
        }

        #endregion

        #endregion
    }
}
