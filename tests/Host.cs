using System.Collections.Generic;
using System.Text;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Testing.API;
using Brimeto.SCS900.UI;

namespace ProData.Tests
{
    /// <summary>The host's application: its display language's encoding.</summary>
    public class Application : IApplication, ILanguageController, ITestLanguage
    {
        public ILanguageController LanguageController => this;

        public object ActiveDisplayLanguage => this;

        public Encoding TextEncoding => Encoding.Latin1;
    }

    /// <summary>The host's table of elements.</summary>
    public class ElementTable<T> : IElementTable<T>
    {
        public List<T> Items { get; } = new List<T>();

        public void RemoveAll() => Items.Clear();

        public void AddElement(T element) => Items.Add(element);
    }

    /// <summary>The host's store of the shape objects a document loads (here: its polylines).</summary>
    public class ShapeStore : IShapeObjectStore
    {
        public List<IGCPolyline> Polylines { get; } = new List<IGCPolyline>();

        public void AddPoint(IGCPoint point)
        {
        }

        public void AddStakeoutPoint(IGCPoint point)
        {
        }

        public void AddPolyline(IGCPolyline polyline) => Polylines.Add(polyline);
    }
}
