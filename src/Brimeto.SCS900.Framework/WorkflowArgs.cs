namespace Brimeto.SCS900.Framework.WorkflowArgs
{
    /// <summary>One workflow argument; the host sets its value.</summary>
    public class WorkflowArg
    {
        public int IntValue { get; set; }
        public bool BoolValue { get; set; }
        public string StringValue { get; set; } = "";
    }

    /// <summary>The grid coordinate systems of OpenWOWorkflowArgs.GridCoord that matter here: the reversed ones.</summary>
    public enum gridCoordinate
    {
        ReverseAutomatic = 3,
        ReverseRight = 4,
    }

    /// <summary>The arguments of the open work order.</summary>
    public static class OpenWOWorkflowArgs
    {
        /// <summary>The site's survey unit, as the int of a Notelib SurveyUnits.</summary>
        public static readonly WorkflowArg SurveyUnit = new WorkflowArg();

        /// <summary>The grid coordinate system; 3 and 4 are the reversed ones (curve sides flip).</summary>
        public static readonly WorkflowArg GridCoord = new WorkflowArg();

        /// <summary>The site's folder under the project path.</summary>
        public static readonly WorkflowArg SelectedSite = new WorkflowArg();

        /// <summary>The design's folder under the site's folder.</summary>
        public static readonly WorkflowArg SelectedDesign = new WorkflowArg();
    }

    /// <summary>What the map shows.</summary>
    public static class MapOptionArgs
    {
        public static readonly WorkflowArg ShowStakeoutPts = new WorkflowArg { BoolValue = true };

        public static readonly WorkflowArg ShowRoadway = new WorkflowArg { BoolValue = true };
    }

    /// <summary>How stakeout goes along an alignment.</summary>
    public static class StakeoutSettingArgs
    {
        /// <summary>
        /// Which corner (tangent point) stations stepping stops at: 0 all but PCs, 1 all but PTs, 2 all, 3 none.
        /// </summary>
        public static readonly WorkflowArg TangentPointMethod = new WorkflowArg { IntValue = 2 };
    }
}
