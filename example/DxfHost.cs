/*
 * Opens a DXF drawing with arcs and circles loaded, copies its shapes into a ShapeStore and prints
 * the stakeout points and points, then the arc and circle names, then each line entity from the
 * native iterator converted to a polyline in meters. A file that does not open prints an error and
 * returns 1; otherwise the document is closed and 0 returned.
 */
using System;
using Brimeto.Notelib;
using Brimeto.Notelib.Units;
using Brimeto.SCS900.Data.DxfData;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.WorkflowArgs;
using SCS900DxfUnmanaged;

namespace ProData.Example
{
    /// <summary>Opens a DXF drawing as the host does and prints its points and lines.</summary>
    public static class DxfHost
    {
        // The native DXF library's entity codes (GetRecType) of the arcs and circles.
        private const int RecTypeArc = 3, RecTypeCircle = 4;

        public static int Run(string fileName)
        {
            DxfDocument document = new DxfDocument { ShouldLoadArc = true, ShouldLoadCircle = true };
            if (!document.OpenDocument(fileName, true))
            {
                Console.Error.WriteLine($"cannot open {fileName}");
                return 1;
            }
            ShapeStore store = new ShapeStore();
            document.LoadShapeObjects(store, null);
            // Only x carries a value: starting at 1.0, UserUnitsToMeters scales it to meters per
            // drawing unit, for example 0.3048 for Feet or 1200/3937 for US survey feet; y and z
            // are scratch.
            double dxfUnitToMeter = 1.0, y = 0.0, z = 0.0;
            NLConvert.UserUnitsToMeters((SurveyUnits)OpenWOWorkflowArgs.SurveyUnit.IntValue, ref dxfUnitToMeter, ref y, ref z);
            foreach (IGCPoint point in store.StakeoutPoints)
            {
                Console.WriteLine($"stakeout point {point.Name} '{point[PointAttributes.Description]}' at {point.Location}");
            }
            foreach (IGCPoint point in store.Points)
            {
                Console.WriteLine($"point {point.Name} '{point[PointAttributes.Description]}' at {point.Location}");
            }
            Console.WriteLine($"arcs: {string.Join(", ", document.GetArcNames())}");
            Console.WriteLine($"circles: {string.Join(", ", document.GetCircleNames())}");
            NativeDxfLineIterator lines = document.GetDxfLineIterator();
            // StartIterate comes before the first Iterate; Iterate returns null after the last
            // entity, which ends the loop.
            lines.StartIterate();
            for (NativeDxfEntity entity = lines.Iterate(); entity != null; entity = lines.Iterate())
            {
                SCS900Polyline line = Convert(entity, dxfUnitToMeter);
                NLBoundary boundary = line.Boundary;
                // Boundary can be null, which prints as no boundary.
                Console.WriteLine($"line '{line.Name}' colour {line.ColorIndex}: {line.GetHSegmentCount()} segments, length {line.Length:F3} m, "
                    + (boundary == null ? "no boundary" : $"boundary {boundary.MinLoc} - {boundary.MaxLoc}"));
            }
            document.CloseDocument();
            return 0;
        }

        /// <summary>
        /// Re-wraps the entity's native pointer as an arc, circle or, for any other record type, a
        /// polyline, then converts it with the unit factor; the false flag keeps the new wrapper
        /// from owning the native entity.
        /// </summary>
        private static SCS900Polyline Convert(NativeDxfEntity entity, double dxfUnitToMeter)
        {
            IntPtr handle = NativeDxfEntity.getCPtr(entity);
            switch (entity.GetRecType())
            {
                case RecTypeArc:
                    return SCS900DxfUnmanagedLib.ConvertLine(new NativeDxfArc(handle, false), dxfUnitToMeter);
                case RecTypeCircle:
                    return SCS900DxfUnmanagedLib.ConvertLine(new NativeDxfCircle(handle, false), dxfUnitToMeter);
                default:
                    return SCS900DxfUnmanagedLib.ConvertLine(new NativeDxfPLine(handle, false), dxfUnitToMeter);
            }
        }
    }
}
