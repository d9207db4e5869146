/*
 * Tests the key-in template editor and the shape API against a saved road. SaveRoad keys in Road1
 * and saves it, Template activates an editor at a station and can rename it, and Open reloads the
 * project and makes Road1 the active alignment. The alignment then reads back the stored
 * templates, cross-section lines and shapes. Most tests make their changes through
 * KeyInProTemplateEditor or NativeRoadShape first and only then call Open, so the assertions after
 * Open check what was stored. XSectionTests builds on SaveRoad and Open as well.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.SCS900.Data.ProData;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Settings;
using Brimeto.SCS900.Framework.WorkflowArgs;
using ProData.Example;
using SCS900DxfUnmanaged;
using Xunit;
using Side = SCS900DxfUnmanaged.NativeRoadShape.eSideOfTemplate;

namespace ProData.Tests
{
    /// <summary>
    /// Each test here calls SaveRoad() first, so each starts from a freshly keyed-in Road1.
    /// </summary>
    public class TemplateEditorTests
    {
        // a template file as a host would write it: two nodes left, one right, cut and fill slopes
        private const string Crown = "P3ENG-STANDIN-ROD 1\nname\tCrown\nstation\t0\nleft\t3.5\t-0.07\tEP\nleft\t4.5\t-0.12\tSH\n"
            + "right\t3.5\t-0.07\tEP\ncut\t0.5\t0.5\nfill\t-0.25\t-0.25\n";

        /// <summary>Keys in and saves Road1 (HAL from station 100: 100 m east, 100 m north-east; VAL) in a new project folder, or over itself.</summary>
        internal static void SaveRoad(bool overwrite = false)
        {
            // With overwrite a plain builder is used, and it must load the existing Road1;
            // otherwise NewProject supplies the builder.
            KeyInProRoadBuilder road = overwrite ? new KeyInProRoadBuilder() : KeyInRoadTests.NewProject();
            if (overwrite)
            {
                // Four empty element tables go to LoadRoad with the name Road1, and a false result
                // fails the test, so overwrite needs an earlier SaveRoad.
                Assert.True(road.LoadRoad("Road1", true, new ElementTable<IHalElement>(), new ElementTable<IHalElement>(), new ElementTable<IValElement>(), new ElementTable<IValElement>()));
            }
            // The POB puts station 100 at E1000 N5000, as XSectionTests reads it back. The VAL
            // rises from 100.0 at 100 to 102.0 at 300, a grade of 0.01, so station 180 sits at
            // 100.8.
            KeyInRoadTests.SaveRoad(road, new IHalElement[]
            {
                new HalPOBElement(100.0, 5000.0, 1000.0),
                new HalSegmentLine(road.GetDirectionFromNorthAzimuth(90.0), 100.0),
                new HalSegmentLine(road.GetDirectionFromNorthAzimuth(45.0), 100.0),
            }, new IValElement[] { new ValPOBElement(100.0, 100.0), new ValPIGradeBreak(300.0, 102.0) }, "HAL", "VAL", "Road1", overwrite);
        }

        /// <summary>Saves the project file, opens it and makes Road1 the active alignment.</summary>
        internal static IGCAlignment Open(out ProDocument document, out ProRoadwayPolyline roadway, bool showXSections = false)
        {
            // The test takes Road1 to be the first roadway in the returned list.
            document = ProDocumentTests.Open(ProDocumentTests.SaveRoadFile(), out List<ProRoadwayPolyline> roadways);
            roadway = roadways[0];
            // showXSections is passed straight through; the tests that count or read cross-section
            // lines pass true.
            return document.SetActiveRoadAlignment(roadway, showXSections);
        }

        /// <summary>
        /// Activates a new editor at the station with both leading arguments 0 and asserts success.
        /// A null name skips renaming, so an imported template keeps the name from its file.
        /// </summary>
        private static KeyInProTemplateEditor Template(double station, string name)
        {
            KeyInProTemplateEditor editor = new KeyInProTemplateEditor();
            Assert.True(editor.Activate(0, 0, station));
            if (name != null)
            {
                editor.UpdateTemplateName(name);
            }
            return editor;
        }

        [Fact]
        public void ActivateOpensOrStartsTheTemplateAtAStation()
        {
            SaveRoad();
            // Templates are made at 250 and then at 150, out of station order, yet the read-back
            // below lists 150 first.
            Template(250.0, "T250").Deactivate();
            KeyInProTemplateEditor editor = Template(150.0, "T150");
            editor.Deactivate();
            // Nothing was made at 200, so activating there gives an empty name, and Open later
            // shows that nothing was stored there either.
            Assert.Equal("", NameAt(editor, 200.0));
            Assert.Equal("T250", NameAt(editor, 250.0));
            // NameAt left the editor active at 250, so this renames T250, and Open reports it as
            // Wide.
            editor.UpdateTemplateName("Wide");
            // A template made and then deleted at 280 leaves no name there, and Open lists only
            // 150 and 250.
            Template(280.0, "T280").DeleteTemplate();
            Assert.Equal("", NameAt(editor, 280.0));
            editor.Deactivate();
            // After Deactivate the editor reports an empty name.
            Assert.Equal("", editor.GetTemplateName());

            IGCAlignment alignment = Open(out ProDocument document, out ProRoadwayPolyline roadway);
            // Template stations appear among the tangent stations tagged RoadAlignment, in station
            // order.
            Assert.Equal(new[] { 150.0, 250.0 }, roadway.GetTangentStations().Where(p => p.Value == AlignmentPointType.RoadAlignment).Select(p => p.Key.Station));
            StationPoint template = null;
            string name = null;
            Assert.True(alignment.GetFirstTemplateStation(ref template, ref name));
            // Station 150 lies 50 m along the eastward first line from E1000, which gives x 1050.
            Assert.Equal((150.0, "T150", 1050.0), (template.Station, name, template.Point.x));
            Assert.True(alignment.GetNextTemplateStation(template, ref template, ref name));
            Assert.Equal((250.0, "Wide"), (template.Station, name));
            // Asking for the next station after the last template returns false.
            Assert.False(alignment.GetNextTemplateStation(template, ref template, ref name));
            // The previous-station search looks strictly before the given station: from 249 it
            // finds 150, and from 150 itself it finds nothing.
            Assert.True(alignment.GetPrevTemplateStation(new StationPoint(null, 249.0), ref template, ref name));
            Assert.Equal((150.0, "T150"), (template.Station, name));
            Assert.False(alignment.GetPrevTemplateStation(new StationPoint(null, 150.0), ref template, ref name));
            // With a 40 m interval and the tangent-point setting at 2, stepping forward from 140
            // stops at the template station 150. TangentPointMethod is reached through the type,
            // so the value stays set after this test.
            alignment.StationInterval = 40.0;
            StakeoutSettingArgs.TangentPointMethod.IntValue = 2;
            Assert.Equal(150.0, alignment.GetNextStation(new StationPoint(null, 140.0), false).Station);
            document.CloseDocument();
        }

        [Fact]
        public void TemplateFilesAreExportedListedAndImported()
        {
            SaveRoad();
            string folder = AllSiteSettings.ProjectPath;
            // The .rod text is written into the project folder, and ImportTemplate then finds it
            // by its bare name.
            File.WriteAllText(Path.Combine(folder, "Crown.rod"), Crown);
            // No name is passed, so the name comes from the file's name line, Crown.
            KeyInProTemplateEditor editor = Template(150.0, null);
            Assert.True(editor.ImportTemplate("Crown"));
            Assert.Equal("Crown", editor.GetTemplateName());
            // Exporting as Copy also renames the active template, as NameAt at 150 shows below.
            Assert.True(editor.ExportTemplate("Copy", 150.0));
            // The list starts with a stale entry, and the assertion shows GetTemplateList leaves
            // only the two files Copy and Crown. The names are sorted because the listing order is
            // not relied on.
            List<string> list = new List<string> { "old" };
            editor.GetTemplateList(list);
            Assert.Equal(new[] { "Copy", "Crown" }, list.OrderBy(n => n));

            Assert.Equal("Copy", NameAt(editor, 150.0));
            // A file that does not exist makes the import return false.
            Assert.False(editor.ImportTemplate("Missing"));
            Assert.True(editor.ExportTemplate("Again", 150.0));
            // Activating at 300 moves the editor off 150; Open later finds no template there.
            Assert.Equal("", NameAt(editor, 300.0));
            editor.Deactivate();
            // After Deactivate no template is active, and export fails.
            Assert.False(editor.ExportTemplate("None", 0.0));

            IGCAlignment alignment = Open(out ProDocument document, out _);
            StationPoint template = null;
            string name = null;
            Assert.True(alignment.GetFirstTemplateStation(ref template, ref name));
            // The last export name, Again, is the one stored at 150.
            Assert.Equal((150.0, "Again"), (template.Station, name));
            Assert.False(alignment.GetNextTemplateStation(template, ref template, ref name));
            document.CloseDocument();
        }

        [Fact]
        public void CrossSectionLinesAtTheHalPointsAndTemplateStations()
        {
            SaveRoad();
            Template(150.0, "T150").Deactivate();
            // Saving Road1 over itself keeps the template at 150. The count is four: the three HAL
            // points plus 150.
            SaveRoad(true);
            Assert.Equal(4L, Lines(Open(out ProDocument document, out ProRoadwayPolyline roadway, true)));

            KeyInProTemplateEditor editor = Template(250.0, "T250");
            // Calling this twice adds only one line, since the count below is five, not six.
            editor.UpdateXLinesAtStation();
            editor.UpdateXLinesAtStation();
            // The alignment is closed and activated again before each count.
            document.CloseActiveRoadAlignment();
            Assert.Equal(5L, Lines(document.SetActiveRoadAlignment(roadway, true)));
            Assert.Equal("T150", NameAt(editor, 150.0));
            // NameAt left the editor at 150, and deleting there brings the count back to four.
            editor.DeleteXLinesAtStation();
            editor.Deactivate();
            document.CloseActiveRoadAlignment();
            Assert.Equal(4L, Lines(document.SetActiveRoadAlignment(roadway, true)));
            document.CloseDocument();
        }

        [Fact]
        public void ShapesGoIntoTheRoadsTemplatesAndComeBack()
        {
            SaveRoad();
            Template(250.0, "T250").Deactivate();
            Template(150.0, "T150").Deactivate();
            NativeRoadShape ditch = new NativeRoadShape(0, Side.right_side_of_template, 2);
            // CreateNewSCS900Shape(2) returns -1, and with no shape made the insert fails;
            // CreateNewSCS900Shape(1) then gives shape index 0.
            Assert.Equal(-1, ditch.CreateNewSCS900Shape(2));
            Assert.False(ditch.InsertIntoTemplate(0, 2, 1, -1));
            Assert.Equal(0, ditch.CreateNewSCS900Shape(1));
            // Index -1 appends Ditch. Inserting at 1 twice puts Toe and then Low before Toe,
            // giving Ditch, Low, Toe, so Low is node 1.
            Assert.True(ditch.InsertNodeIntoShape(-1, 1.0, -0.5, "Ditch") && ditch.InsertNodeIntoShape(1, 2.0, -0.5, "Toe") && ditch.InsertNodeIntoShape(1, 1.5, -0.6, "Low"));
            // Position 4 is past the end of a three-node shape and is refused.
            Assert.False(ditch.InsertNodeIntoShape(4, 0.0, 0.0, ""));
            // Lookup matches both coordinates, so the same offset with the elevation's sign
            // flipped gives -1.
            Assert.Equal((3, 1, -1), (ditch.GetNodeCount(), ditch.GetNodeIndex(1.5, -0.6), ditch.GetNodeIndex(1.5, 0.6)));
            // Deleting segment 1 removes Low, since the read-back finds only Ditch and Toe. With
            // two nodes left there is no segment 2.
            Assert.True(ditch.DeleteSegment(1));
            Assert.False(ditch.DeleteSegment(2));
            ditch.EditSlope(-0.5);
            // Before InsertIntoTemplate the shape has no index in a template.
            Assert.Equal(-1, ditch.GetShapeIndexFromTemplate());
            Assert.True(ditch.InsertIntoTemplate(0, 1, 1, -1));
            Assert.Equal(0, ditch.GetShapeIndexFromTemplate());
            ditch.EditSlope(-0.25);
            // RollBack undoes the -0.25 edit made after the insert but keeps the earlier delete
            // and the -0.5 slope.
            ditch.RollBack();
            Assert.Equal((2, -0.5), (ditch.GetNodeCount(), ditch.GetSlope()));

            // a copy put into the first template and taken out again; a copy of its nodes on the left there
            NativeRoadShape copy = new NativeRoadShape(0, Side.right_side_of_template, 2);
            // Template 0 has no right-side shape yet, so the read fails.
            Assert.False(copy.GetShapeFromTemplate(0));
            // copy takes ditch's content, goes into template 0, and DeleteMe takes it out again,
            // leaving it with no index.
            copy.CopyForExport(ditch, 0);
            Assert.True(copy.InsertIntoTemplate(0, 0, 1, 0));
            copy.DeleteMe();
            Assert.Equal(-1, copy.GetShapeIndexFromTemplate());
            NativeRoadShape left = new NativeRoadShape(0, Side.left_side_of_template, 2);
            left.CreateNewSCS900Shape(0);
            // left gets ditch's nodes through CopyPolySeg and goes into template 0 on the left
            // side.
            left.CopyPolySeg(ditch);
            Assert.True(left.InsertIntoTemplate(0, 0, 0, -1));

            // Opening reads the shapes back without another SaveRoad.
            Open(out ProDocument document, out _);
            NativeRoadShape read = new NativeRoadShape(0, Side.right_side_of_template, 2);
            // On the right, template 0 is empty after DeleteMe. Template 1, the value
            // InsertIntoTemplate was given for ditch, holds its two nodes and its -0.5 slope.
            Assert.False(read.GetShapeFromTemplate(0));
            Assert.True(read.GetShapeFromTemplate(1));
            Assert.Equal((2, 0, -0.5, 1), (read.GetNodeCount(), read.GetNodeIndex(1.0, -0.5), read.GetSlope(), read.GetNodeIndex(2.0, -0.5)));
            // Pointed at template 0, read finds no right-side shape index there.
            read.TemplateIndex(0);
            Assert.Equal(-1, read.GetShapeIndexFromTemplate());
            Assert.True(new NativeRoadShape(0, Side.left_side_of_template, 2).GetShapeFromTemplate(0));
            document.CloseDocument();
        }

        private static long Lines(IGCAlignment alignment) => ((ProRoadingAlignment)alignment).XSectionLinesNum;

        private static string NameAt(KeyInProTemplateEditor editor, double station)
        {
            Assert.True(editor.Activate(0, 0, station));
            return editor.GetTemplateName();
        }
    }
}
