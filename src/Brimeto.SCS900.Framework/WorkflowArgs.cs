namespace Brimeto.SCS900.Framework.WorkflowArgs
{
    /// <summary>One workflow argument; the host sets its value.</summary>
    public class WorkflowArg
    {
        public int IntValue { get; set; }
        public bool BoolValue { get; set; }
        public string StringValue { get; set; } = "";
    }

    /// <summary>The arguments of the open work order.</summary>
    public static class OpenWOWorkflowArgs
    {
        /// <summary>The site's survey unit, as the int of a Notelib SurveyUnits.</summary>
        public static readonly WorkflowArg SurveyUnit = new WorkflowArg();
    }

    /// <summary>What the map shows.</summary>
    public static class MapOptionArgs
    {
        public static readonly WorkflowArg ShowStakeoutPts = new WorkflowArg { BoolValue = true };
    }
}
