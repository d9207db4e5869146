using System.Collections.Generic;

namespace Brimeto.SCS900.Framework.Data
{
    /// <summary>Edits a keyed-in road's templates at stations and the template files of the project (the host calls it).</summary>
    public interface IKeyInRoadTemplateEditor
    {
        void GetTemplateList(List<string> listOfTemplates);
        string GetTemplateName();
        void UpdateTemplateName(string name);
        void DeleteTemplate();
        bool ExportTemplate(string name, double dStartStation);
        bool ImportTemplate(string name);
        bool AddXSection(IGCXSection xsection);
        bool Activate(int nRoadId, int nHal, double dStation);
        void Deactivate();
        void DeleteXLinesAtStation();
        void UpdateXLinesAtStation();
    }
}
