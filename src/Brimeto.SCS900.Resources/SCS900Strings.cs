/*
 * Holds the texts shown to the user, as NLSmartString properties, each calling FromFixedText again
 * on every read. The texts are fixed English in the code. Most are messages about keying in,
 * saving and updating horizontal and vertical alignments, of the kind a RoadErrorInfo carries. Two
 * methods build tie-slope labels from a roadway id and the side and slope words below.
 */
using Brimeto.Notelib;

namespace Brimeto.SCS900.Resources
{
    /// <summary>The texts shown to the user.</summary>
    public static class SCS900Strings
    {
        /// <summary>
        /// The Lbl_ messages report why building or saving a keyed-in road failed; Lbl_UnknownError
        /// covers any other case.
        /// </summary>
        public static NLSmartString Lbl_OutOfMemory => NLSmartString.FromFixedText("Out of memory");
        public static NLSmartString Lbl_SegmentNotCreated => NLSmartString.FromFixedText("The segment was not created");
        public static NLSmartString Lbl_NodeNotAdded => NLSmartString.FromFixedText("The node was not added");
        public static NLSmartString Lbl_NotValidRecord => NLSmartString.FromFixedText("Not a valid record");
        public static NLSmartString Lbl_NoRecordInfo => NLSmartString.FromFixedText("No record information");
        /// <summary>
        /// Shown when a table has too few rows to make an alignment.
        /// </summary>
        public static NLSmartString Lbl_NeedMorePoints => NLSmartString.FromFixedText("More points are needed");
        public static NLSmartString Lbl_HorizontalAlignmentNotSaved => NLSmartString.FromFixedText("The horizontal alignment was not saved");
        public static NLSmartString Lbl_VerticalAlignmentNotSaved => NLSmartString.FromFixedText("The vertical alignment was not saved");
        public static NLSmartString Lbl_HorizontalAlignmentNotUpdated => NLSmartString.FromFixedText("The horizontal alignment was not updated");
        public static NLSmartString Lbl_VerticalAlignmentNotUpdated => NLSmartString.FromFixedText("The vertical alignment was not updated");
        public static NLSmartString Lbl_BeginningStationNotUpdated => NLSmartString.FromFixedText("The beginning station was not updated");
        /// <summary>
        /// A VAL table's last row before the blank one has to be a ValPIGradeBreak, because a curve
        /// needs a grade on both sides.
        /// </summary>
        public static NLSmartString Lbl_AlignmentMustEndWithGradeBreak => NLSmartString.FromFixedText("The alignment must end with a grade break");
        public static NLSmartString Lbl_UnknownError => NLSmartString.FromFixedText("Unknown error");
        public static NLSmartString Err_CurveNotValid => NLSmartString.FromFixedText("The curve does not fit");
        /// <summary>
        /// The name speaks of distances, but the text tells the user that a station falls inside
        /// the curve before it.
        /// </summary>
        public static NLSmartString Err_StationDistanceGreaterThanBegin => NLSmartString.FromFixedText("The station lies inside the previous curve");
        /// <summary>
        /// Left and Right are the side words of the tie labels, and Cut and Fill name the slope;
        /// together they give labels such as "Roadway 1 Left Cut".
        /// </summary>
        public static NLSmartString Left => NLSmartString.FromFixedText("Left");
        public static NLSmartString Right => NLSmartString.FromFixedText("Right");
        public static NLSmartString Lbl_Cut => NLSmartString.FromFixedText("Cut");
        public static NLSmartString Lbl_Fill => NLSmartString.FromFixedText("Fill");

        /// <summary>A tie slope of a roadway: "Roadway 1 Left Cut".</summary>
        public static NLSmartString Lbl_RoadwayTieFormat(NLSmartString roadwayId, NLSmartString text) => NLSmartString.FromFixedText("Roadway", roadwayId, text);

        /// <summary>The tie slopes of a roadway on a side: "Roadway 1 Left ties".</summary>
        public static NLSmartString Lbl_RoadwayTiesFormat(NLSmartString roadwayId, NLSmartString side) => NLSmartString.FromFixedText("Roadway", roadwayId, side, NLSmartString.FromFixedText("ties"));
    }
}
