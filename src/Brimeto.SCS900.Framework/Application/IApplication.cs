namespace Brimeto.SCS900.Framework.Application
{
    /// <summary>The host application.</summary>
    public interface IApplication
    {
        ILanguageController LanguageController { get; }
    }

    /// <summary>The host's languages.</summary>
    public interface ILanguageController
    {
        /// <summary>The display language, an ITestLanguage.</summary>
        object ActiveDisplayLanguage { get; }
    }
}
