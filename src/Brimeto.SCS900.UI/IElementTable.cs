namespace Brimeto.SCS900.UI
{
    /// <summary>The host's table of HAL or VAL elements that the user edits.</summary>
    public interface IElementTable<T>
    {
        void RemoveAll();
        void AddElement(T element);
    }
}
