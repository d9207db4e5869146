namespace Brimeto.SCS900.Framework.Data
{
    /// <summary>Edits a keyed-in road's templates at stations and the template files of the project (the host calls it).</summary>
    public interface IKeyInRoadTemplateEditor
    {
    }
}
