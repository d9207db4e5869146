using Brimeto.Notelib;

namespace Brimeto.SCS900.Framework.Data
{
    /// <summary>What went wrong with a keyed-in table: the message, the row and its field.</summary>
    public class RoadErrorInfo<T>
    {
        public RoadErrorInfo(NLSmartString message, int elementIndex, T field)
        {
            Message = message;
            ElementIndex = elementIndex;
            Field = field;
        }

        public NLSmartString Message { get; }

        public int ElementIndex { get; }

        public T Field { get; }
    }

    /// <summary>Keys in a road as HAL and VAL element tables, saves it and loads it back (the host calls it).</summary>
    public interface IKeyInRoadBuilder
    {
    }
}
