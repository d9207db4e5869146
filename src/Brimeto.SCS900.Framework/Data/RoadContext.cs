namespace Brimeto.SCS900.Framework.Data
{
    /// <summary>The road engine's context that the module works in.</summary>
    public interface IRoadContext
    {
        /// <summary>The project's linear unit, as the int of a TMFormatUnits.LinearType.</summary>
        int GetTMFormatUnitInt();
        bool IsInitialized();
        int ContextId { get; }
    }

    public static class GlobalData
    {
        /// <summary>The current road context: made by a road document or by the host.</summary>
        public static IRoadContext RoadContext { get; set; }
    }
}
