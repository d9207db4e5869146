namespace Brimeto.SCS900.Framework.Settings
{
    /// <summary>The settings of all sites; the host sets them.</summary>
    public static class AllSiteSettings
    {
        /// <summary>The project folder, which holds a folder per site.</summary>
        public static string ProjectPath { get; set; } = "";
    }
}
