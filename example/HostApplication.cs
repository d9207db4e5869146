using System.Collections.Generic;
using System.Text;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Testing.API;
using Brimeto.SCS900.UI;

namespace ProData.Example
{
    /// <summary>The host application as the road engine sees it: its display language's text encoding.</summary>
    public class HostApplication : IApplication, ILanguageController, ITestLanguage
    {
        public ILanguageController LanguageController => this;

        public object ActiveDisplayLanguage => this;

        public Encoding TextEncoding => Encoding.Latin1;
    }

    /// <summary>The host's table of HAL or VAL elements.</summary>
    public class ElementTable<T> : IElementTable<T>
    {
        public List<T> Items { get; } = new List<T>();

        public void RemoveAll() => Items.Clear();

        public void AddElement(T element) => Items.Add(element);
    }
}
