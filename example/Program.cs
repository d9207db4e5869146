using System;

namespace ProData.Example
{
    /// <summary>Plays the host: creates the module's documents, hands in its own interfaces and prints what comes back.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "";
            switch (command)
            {
                case "dxf" when args.Length == 2:
                    return DxfHost.Run(args[1]);
                case "keyin" when args.Length == 2: return KeyInHost.Run(args[1]);
                case "road" when args.Length == 2: return RoadHost.Run(args[1]);
                default:
                    Console.Error.WriteLine("usage: example dxf <file.dxf> | keyin <folder> | road <file.pro>");
                    return 2;
            }
        }
    }
}
