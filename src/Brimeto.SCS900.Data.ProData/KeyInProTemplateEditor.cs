using System;
using System.IO;
using System.Linq;
using Brimeto.SCS900.Framework.Business;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Settings;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.WorkflowArgs;
using ROAD_SIDE = SCS900DxfUnmanaged.TemplateEditor.ROAD_SIDE;

namespace Brimeto.SCS900.Data.ProData
{
    public class KeyInProTemplateEditor : IKeyInRoadTemplateEditor
    {
        /// <summary>
        /// Find all the Keyin templates in the project.
        /// </summary>
        /// <param name="listOfTemplates">pass in a reference variable to the list that will
        /// be filled in with the list of Template files.</param>
        /// <return>an list of template document names or an empty list.</return>
        /// <remarks>
        /// Just store in a List<string> the ROD file names. when user opens document
        /// and the view with grid data on it the coresponding ROD file will be loaded.
        /// </remarks>
        public void GetTemplateList(List<string> listOfTemplates)
        {
            // The caller's list is emptied even when the folder holds no template files.
            listOfTemplates.Clear();
            string mask = String.Format("*{0}", P3EngVcAPI.TE_m_templateFileExt());
            // Only the top level of the project folder is searched, and the order is whatever
            // Directory.GetFiles returns.
            string[] filenames = Directory.GetFiles(AllSiteSettings.ProjectPath, mask);
            foreach (string file in filenames)
            {
                listOfTemplates.Add(Path.GetFileNameWithoutExtension(file));
            }
        }

        /// <summary>
        /// Returns the name of the current template being edited
        /// OR empty string - ""
        /// </summary>
        /// <returns></returns>
        public string GetTemplateName()
        {
            return P3EngVcAPI.TE_TemplateName();
        }

        /// <summary>
        /// Updates the template name based on the string that is passed in.
        /// </summary>
        /// <param name="name"></param>
        public void UpdateTemplateName(string name)
        {
            P3EngVcAPI.TE_UpdateName(name);
        }

        /// <summary>
        /// Deletes the currently loaded template.
        /// </summary>
        public void DeleteTemplate()
        {
            P3EngVcAPI.TE_DeleteTemplate();
        }

        /// <summary>
        /// Export the template to a file in the project directory.
        /// The file will be the Template name and end with the .ROD
        /// </summary>
        /// <param name="name"></param>
        public bool ExportTemplate(string name, double dStartStation)
        {
            // The name is set on the loaded template before export, so the exported template
            // carries the same name that is passed for export.
            P3EngVcAPI.TE_UpdateName(name);
            return P3EngVcAPI.TE_ExportTemplate(name, AllSiteSettings.ProjectPath, dStartStation);
        }
        /// <summary>
        /// Imports a new Grid Template and replaces the current one
        /// if the template is valid. Then updates the Grid View to
        /// show the new template.
        /// Returns true if all goes well.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool ImportTemplate(string name)
        {
            return P3EngVcAPI.TE_ImportTemplate(name, AllSiteSettings.ProjectPath);
        }

        /// <summary>
        /// Add a template to the current TemplateEditor
        /// </summary>
        /// <param name="xsection">XSection that contains the Template</param>
        /// <returns>true on success</returns>
        public bool AddXSection(IGCXSection xsection)
        {
            // Existing nodes are cleared first so that repeated calls rebuild the template rather
            // than append to it.
            P3EngVcAPI.TE_DeleteNodes();

            // Retrieve the backslope and innerslopes
            // The left/right hand are assumed for the time being.
            double backslopeLeft = -9999;
            double backslopeRight = -9999;
            double innerslopeLeft = -9999;
            double innerslopeRight = -9999;

            var legalSlopes = new List<IXSectionSlope>();
            legalSlopes.AddRange(xsection.GetSlopes(QueryModeFlags.All));
            // When several slopes lie on the same side, the last one in the list wins. A cut/fill
            // slope contributes its cut part only when that part is a single node slope.
            foreach (var vSlope in legalSlopes)
            {
                var vVerticalSlope = vSlope as SingleNodeXSectionSlope;
                if (vVerticalSlope != null)
                {
                    if (vVerticalSlope.IsLeftDirection())
                        backslopeLeft = vVerticalSlope.Slope;
                    else
                        backslopeRight = vVerticalSlope.Slope;
                }

                var vCutFillSlope = vSlope as CutFillXSectionSlope;
                if (vCutFillSlope != null)
                {
                    if (vCutFillSlope.CutSlope is SingleNodeXSectionSlope)
                    {
                        if (vSlope.IsLeftDirection())
                            backslopeLeft = ((SingleNodeXSectionSlope)vCutFillSlope.CutSlope).Slope;
                        else
                            backslopeRight = ((SingleNodeXSectionSlope)vCutFillSlope.CutSlope).Slope;
                    }
                }
            }

            legalSlopes.Clear();
            legalSlopes.AddRange(xsection.GetSlopes(QueryModeFlags.FillSlopes));
            // Inner slopes come only from the fill-slope query. For cut/fill slopes, only the fill
            // part is used.
            foreach (var vSlope in legalSlopes)
            {
                var vVerticalSlope = vSlope as SingleNodeXSectionSlope;
                if (vVerticalSlope != null)
                {
                    if (vSlope.IsLeftDirection())
                        innerslopeLeft = vVerticalSlope.Slope;
                    else
                        innerslopeRight = vVerticalSlope.Slope;
                }

                var vCutFillSlope = vSlope as CutFillXSectionSlope;
                if (vCutFillSlope != null)
                {
                    if (vCutFillSlope.FillSlope is SingleNodeXSectionSlope)
                    {
                        if (vSlope.IsLeftDirection())
                            innerslopeLeft = ((SingleNodeXSectionSlope)vCutFillSlope.FillSlope).Slope;
                        else
                            innerslopeRight = ((SingleNodeXSectionSlope)vCutFillSlope.FillSlope).Slope;
                    }
                }
            }

            // Any value that NLConstants reports as missing is reduced to -9999, so the slopes
            // saved below only ever use -9999 to mean "no slope".
            if (NLConstants.IsMissingValue(backslopeLeft) && backslopeLeft != -9999)
                backslopeLeft = -9999;

            if (NLConstants.IsMissingValue(backslopeRight) && backslopeRight != -9999)
                backslopeRight = -9999;

            if (NLConstants.IsMissingValue(innerslopeLeft) && innerslopeLeft != -9999)
                innerslopeLeft = -9999;

            if (NLConstants.IsMissingValue(innerslopeRight) && innerslopeRight != -9999)
                innerslopeRight = -9999;

            P3EngVcAPI.TE_SaveCutTieSlopes(backslopeLeft, backslopeRight, innerslopeLeft, innerslopeRight);

            // Only the first polyline is used. If there are none, vCenter stays null and each side
            // receives just the placeholder node.
            var vPolylines = System.Linq.Enumerable.ToList(xsection.GetPolylines());
            IGCPolyline vCenter = null;
            if (vPolylines.Count >= 1)
            {
                vCenter = vPolylines.First(); //the center is always at index 0
            }

            var leftSideGrid = new List<PointOffsetElevation>();
            var rightSideGrid = new List<PointOffsetElevation>();
            //if the ROW is on the center line we will use it as the "0,0" to reference the ROW offsets from
            //and its index would be different from 0 as normally in a vCenter line which would normally be at index 0 as stated above
            int rowCenterLineIndex = 0;
            NLLocation dCenterSpot = new NLLocation(0.0, 0.0, 0.0);
            //if there is a ROW line
            if (vCenter != null)
            {
                // This finds the first center polyline point at zero distance from the cross
                // section's center line. If none matches, the index ends equal to PointCount, no
                // polyline nodes are inserted, and both sides get only the placeholder node.
                while(rowCenterLineIndex < vCenter.PointCount)
                {
                    //if the ROW point is on the Center path then consider using it to Zero out the rows points
                    if(NLMath.IsZeroDistance(xsection.GetCenterLineLocation().Inverse(vCenter.GetPoint(rowCenterLineIndex).Location)))
                    {
                        //map the ROW point on the XSection Plane
                        xsection.XSectionPlane.MapPointOntoXSection(vCenter.GetPoint(rowCenterLineIndex).Location, out dCenterSpot);
                        //exit the while loop
                        break;
                    }
                    rowCenterLineIndex++;
                }
            }
            //loop through all of the right side offsets and insert nodes
            if (vCenter != null && rowCenterLineIndex < vCenter.PointCount)
            {
                // bReverse latches: it turns true at the first point that maps onto the center
                // spot and stays true. That point and every point after it go to rightSideGrid.
                bool bReverse = false;
                // Points before the center spot are inserted at the front of leftSideGrid. This
                // reverses them so that the point nearest the center comes first, matching the
                // order of rightSideGrid.
                for (int i = 0; i < vCenter.PointCount; i++)
                {
                    //map the points onto the XSection Plane
                    NLLocation dMappedPoint;
                    xsection.XSectionPlane.MapPointOntoXSection(vCenter.GetPoint(i).Location, out dMappedPoint);

                    //if the points are zeroed after mapping the point in on the Center Path, then we need to
                    //reverse the zeroing. Asset Explorer's x section templates which had a point on the center path
                    //(i.e. 0,0 snap point) had SEVERAL points at different offsets with the same elevation snap points(named 0,0) 
                    //close to the center path as those points worked as a group. If a curve is defined multiple times to run 
                    //along the same path, SEVERAL shots& multiple row points on same elevation snap points
                    bReverse = NLMath.IsZeroDistance(dMappedPoint.Inverse(dCenterSpot)) || bReverse;

                    //zero out the ROW points if they are not going by the Center PAth
                    if (!bReverse)
                    {
                        // For the left and right side. Offset and Elevation are relative to the center
                        leftSideGrid.Insert(0, new PointOffsetElevation(vCenter.GetPoint(i), dMappedPoint.x, dMappedPoint.y - dCenterSpot.y));
                    }
                    else
                    {
                        rightSideGrid.Add(new PointOffsetElevation(vCenter.GetPoint(i), dMappedPoint.x, dMappedPoint.y - dCenterSpot.y));
                    }
                }
            }

            // By default the right grid is sent as ROAD_SIDE_LEFT and the left grid as
            // ROAD_SIDE_RIGHT. Only the ReverseAutomatic and ReverseRight grid settings keep the
            // names matching.
            ROAD_SIDE rightRoadSide = ROAD_SIDE.ROAD_SIDE_LEFT;
            ROAD_SIDE leftRoadSide = ROAD_SIDE.ROAD_SIDE_RIGHT;
            if (OpenWOWorkflowArgs.GridCoord.IntValue == (int) gridCoordinate.ReverseAutomatic ||
                OpenWOWorkflowArgs.GridCoord.IntValue == (int) gridCoordinate.ReverseRight)
            {
                rightRoadSide = ROAD_SIDE.ROAD_SIDE_RIGHT;
                leftRoadSide = ROAD_SIDE.ROAD_SIDE_LEFT;
            }

            double currentElevation = 0.0;
            double currentOffset = 0.0;

            for (int j = 0; j < rightSideGrid.Count; ++j)
            {
                var pointOffsetEle = rightSideGrid[j];
                // This overwrites the stored elevation in place, so after this loop the list holds
                // steps between nodes, not offsets from the center spot.
                pointOffsetEle.m_Elevation -= currentElevation;
                // Math.Abs turns offsets on either side into distances from the center, and the
                // running sum makes each value a step from the previous node. For distances 0, 3
                // and 7, this sends 0, 3 and 4.
                pointOffsetEle.m_Offset = Math.Abs(pointOffsetEle.m_Offset) - currentOffset;

                // The first node of a side is always passed index -1, and each later node is
                // passed its position in the list.
                P3EngVcAPI.TE_InsertNode((int) rightRoadSide,
                                         j == 0 ? -1 : j,
                                         pointOffsetEle.m_Offset,
                                         pointOffsetEle.m_Elevation,
                                         pointOffsetEle.m_Point.Name);

                // The running totals always equal the previous node's absolute elevation and
                // distance, because each step was formed by subtracting them.
                currentElevation += pointOffsetEle.m_Elevation;
                currentOffset += pointOffsetEle.m_Offset;
            }

            // An empty side still gets one zero node with an empty name at index 0, so the
            // template always has a node on each side.
            if(rightSideGrid.Count == 0)
            {
                P3EngVcAPI.TE_InsertNode((int)rightRoadSide, 0, 0.0, 0.0, "");
            }

            currentElevation = 0.0;
            currentOffset = 0.0;

            for (int j = 0; j < leftSideGrid.Count; ++j)
            {
                var pointOffsetEle = leftSideGrid[j];
                pointOffsetEle.m_Elevation -= currentElevation;
                pointOffsetEle.m_Offset = Math.Abs(pointOffsetEle.m_Offset) - currentOffset;

                P3EngVcAPI.TE_InsertNode((int) leftRoadSide,
                                         j == 0 ? -1 : j,
                                         pointOffsetEle.m_Offset,
                                         pointOffsetEle.m_Elevation,
                                         pointOffsetEle.m_Point.Name);

                currentElevation += pointOffsetEle.m_Elevation;
                currentOffset += pointOffsetEle.m_Offset;
            }

            // This is the same placeholder rule for an empty left side.
            if (leftSideGrid.Count == 0)
            {
                P3EngVcAPI.TE_InsertNode((int)leftRoadSide, 0, 0.0, 0.0, "");
            }
            // This re-applies the name the editor already holds, now that the nodes have changed.
            P3EngVcAPI.TE_UpdateName(P3EngVcAPI.TE_TemplateName());

            return true;
        }

        /// <summary>
        /// This can be expanded to take the RoadID and Hal Index
        /// from the view that the Task Pane was Opened with.
        /// </summary>
        /// <param name="nRoadId"></param>
        /// <param name="nHal"></param>
        /// <param name="dStation"></param>
        /// <returns>always true</returns>
        public bool Activate(int nRoadId, int nHal, double dStation)
        {
            // These values feed DeleteXLinesAtStation and UpdateXLinesAtStation, so call Activate
            // before those methods.
            m_dStation = dStation;
            m_iHalIndex = nHal;
            m_iRoadIndex = nRoadId;

            // A non-negative ID means a finished grade template already exists here and is opened.
            // Otherwise a new unnamed template is started at the station.
            int iTemplateID = P3EngVcAPI.TE_FinishedGradeTemplateExists(nRoadId, nHal, dStation, 2, (int)((TpContext)GlobalData.RoadContext).GetTMFormatUnit(), (int)((TpContext)GlobalData.RoadContext).GetUserTMFormatUnit());
            if (iTemplateID >= 0)
                P3EngVcAPI.TE_TemplateEditor2(nRoadId, nHal, iTemplateID, (int)((TpContext)GlobalData.RoadContext).GetTMFormatUnit(), (int)((TpContext)GlobalData.RoadContext).GetUserTMFormatUnit());
            else
                P3EngVcAPI.TE_TemplateEditor1(nRoadId, nHal, dStation, "", (int)((TpContext)GlobalData.RoadContext).GetTMFormatUnit(), (int)((TpContext)GlobalData.RoadContext).GetUserTMFormatUnit());

            return true;
        }

        /// <summary>
        /// Tell the Template Editor to remove all of its resources and close the Template UI
        /// </summary>
        public void Deactivate()
        {
            P3EngVcAPI.TE_Dispose();
        }

        /// <summary>
        /// Calls the native method to delete the XLines that are between the
        /// Templates Start Station and End Station.
        /// </summary>
        public void DeleteXLinesAtStation()
        {
            ((TpContext) GlobalData.RoadContext).DeleteXLinesAtStation(m_dStation, m_iHalIndex);
        }

        /// <summary>
        /// Calls the native API to update the XLines in the road network for the Station and Hal Index
        /// </summary>
        public void UpdateXLinesAtStation()
        {
            ((TpContext) GlobalData.RoadContext).UpdateXLinesAtStation(m_dStation, m_iHalIndex);
        }

        /// <summary>
        /// m_Offset and m_Elevation first hold values relative to the center spot. AddXSection
        /// later overwrites them with steps between nodes.
        /// </summary>
        protected class PointOffsetElevation
        {
            public PointOffsetElevation(IGCPoint point, double offset, double elev)
            {
                m_Point = point;
                m_Offset = offset;
                m_Elevation = elev;
            }

            public IGCPoint m_Point;
            public double m_Offset;
            public double m_Elevation;
        }

        protected int m_iHalIndex = 0;
        protected int m_iRoadIndex = 0;
        /// <summary>
        /// This holds the missing value until Activate runs. The XLine methods called before that
        /// get this value and hal index 0.
        /// </summary>
        protected double m_dStation = NLConstants.MissingValue;
    }
}
