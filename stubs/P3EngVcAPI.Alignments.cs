// Stand-in for the maker's native road engine (P3EngVcAPI): the HAL, VAL and road tables. A HAL is a
// named plan record with its start station and its station equations; a VAL a named profile record; a
// road a named HAL with a description and its roadways (HAL and VAL, -1 = none) and its finished-grade
// templates. Cross-section lines belong to a HAL (the one whose record they are made on); the calls that
// look them up see those of the HAL that is open with a road (TM_OpenXsections). Names are unique within a
// table and looked up by their bytes up to the NUL.
//
// Stations and lengths: a length is the running distance along the HAL's polyseg (its first node has the
// HAL's start station). Station equations split it into zones, numbered from 1: zone 1 starts at the
// HAL's start, where station = length; equation i (0-based) ends zone i + 1 at its back station and starts
// zone i + 2 at its ahead station, after which the station grows with the length again. Without equations
// the station is the length, in zone 1. A station of a zone must lie between the zone's first and last
// stations (the first zone has no first and the last no last: they run on past the HAL's ends).
using System;
using System.Collections.Generic;

namespace Brimeto.SCS900.Data.ProData
{
    public static partial class P3EngVcAPI
    {
        internal class Hal
        {
            public string Name = "";
            public double StartStation;
            public int Rec;
            public List<Equation> Equations = new List<Equation>();
        }

        /// <summary>A station equation: the back station (ending a zone), the ahead station (starting the next), a direction.</summary>
        internal class Equation
        {
            public double Back;
            public double Ahead;
            public int Dir;
        }

        internal class Val
        {
            public string Name = "";
            public int Rec;
            public int Flags;
        }

        internal class Road
        {
            public string Name = "";
            public string Description = "";
            public int Hal;
            public int[] R = new int[4];
            public List<Roadway> Roadways = new List<Roadway>();
            public List<Template> Templates = new List<Template>();
        }

        internal class Roadway
        {
            public string Name = "";
            public int Hal;
            public int Val = -1;
            public int[] Ints = new int[3];
        }

        /// <summary>A finished-grade template of a road at a station (TM units): its nodes and shapes left and right (P3EngVcAPI.Templates.cs).</summary>
        internal class Template
        {
            public double Station;
            public string Name = "";
            public List<TemplateNode>[] Nodes = { new List<TemplateNode>(), new List<TemplateNode>() };
            public List<Shape>[] Shapes = { new List<Shape>(), new List<Shape>() };
        }

        /// <summary>A cross-section line at a station of a HAL.</summary>
        internal class Xsection
        {
            public int Hal;
            public double Station;
            public int Zone;
            public double Width;
            public double Rod;
            public int HalRec;
        }

        private static Hal HalOf(int hal) => hal >= 0 && hal < Ctx.Hals.Count ? Ctx.Hals[hal] : null;

        private static Road RoadOf(int road) => road >= 0 && road < Ctx.Roads.Count ? Ctx.Roads[road] : null;

        public static int TM_GetHalIndex(byte[] name, ref int hal)
        {
            hal = Ctx.Hals.FindIndex(h => h != null && h.Name == NameOf(name));
            return hal < 0 ? 1 : 0;
        }

        /// <summary>The HAL's start station, 0 (one record), 0, its record and its name.</summary>
        public static int TM_GetHal(int hal, ref double startStation, ref int zero, ref int b, ref int rec, byte[] name)
        {
            Hal h = HalOf(hal);
            if (h == null)
            {
                return 1;
            }
            startStation = h.StartStation;
            zero = 0;
            b = 0;
            rec = h.Rec;
            PutName(h.Name, name);
            return 0;
        }

        /// <summary>As the other TM_GetHal, the count given as a direction.</summary>
        public static int TM_GetHal(int hal, out double startStation, out P3EngVcAPIContants.tpDIRECTION zero, out int b, out int rec, byte[] name)
        {
            startStation = 0.0;
            int count = 0;
            b = 0;
            rec = 0;
            int result = TM_GetHal(hal, ref startStation, ref count, ref b, ref rec, name);
            zero = (P3EngVcAPIContants.tpDIRECTION)count;
            return result;
        }

        /// <summary>A new HAL of the plan record; a gives its index.</summary>
        public static int TM_SaveHal(double startStation, int rec, byte[] name, ref int a, ref int b)
        {
            int existing = -1;
            if (RecordOf(rec) == null || RecordOf(rec).Profile != 0 || TM_GetHalIndex(name, ref existing) == 0 || NameOf(name).Length == 0)
            {
                return 1;
            }
            Ctx.Hals.Add(new Hal { Name = NameOf(name), StartStation = startStation, Rec = rec });
            a = Ctx.Hals.Count - 1;
            b = 0;
            return 0;
        }

        /// <summary>Points the HAL at a new record (the old one stays in the table until deleted).</summary>
        public static int TM_EditHal(double startStation, int hal, int rec, byte[] name, ref int rc)
        {
            Hal h = HalOf(hal);
            if (h == null || RecordOf(rec) == null)
            {
                rc = 1;
                return 1;
            }
            h.StartStation = startStation;
            h.Rec = rec;
            h.Name = NameOf(name);
            rc = 0;
            return 0;
        }

        /// <summary>The length at which each zone starts: zone 1 at minus infinity, zone k + 1 at equation k - 1.</summary>
        private static List<double> ZoneStarts(Hal h)
        {
            List<double> starts = new List<double> { double.NegativeInfinity };
            double length = 0.0, station = 0.0;
            for (int i = 0; i < h.Equations.Count; i++)
            {
                length = i == 0 ? h.Equations[0].Back : length + h.Equations[i].Back - station;
                station = h.Equations[i].Ahead;
                starts.Add(length);
            }
            return starts;
        }

        /// <summary>The equated station and zone of a length.</summary>
        public static int TM_LengthToStationHal(double length, int hal, ref double station, ref int zone)
        {
            Hal h = HalOf(hal);
            if (h == null)
            {
                return 1;
            }
            List<double> starts = ZoneStarts(h);
            int k = starts.FindLastIndex(start => length >= start);
            station = k == 0 ? length : h.Equations[k - 1].Ahead + length - starts[k];
            zone = k + 1;
            return 0;
        }

        /// <summary>The length of a station of a zone; fails for a zone the HAL lacks or a station outside its zone.</summary>
        public static int TM_StationToLengthHal(double station, int zone, int hal, ref double length)
        {
            Hal h = HalOf(hal);
            if (h == null || zone < 1 || zone > h.Equations.Count + 1)
            {
                return 1;
            }
            double first = zone == 1 ? double.NegativeInfinity : h.Equations[zone - 2].Ahead;
            double last = zone == h.Equations.Count + 1 ? double.PositiveInfinity : h.Equations[zone - 1].Back;
            if (station < first - 1e-9 || station > last + 1e-9)
            {
                return 1;
            }
            length = zone == 1 ? station : ZoneStarts(h)[zone - 1] + station - first;
            return 0;
        }

        public static int TM_GetNumberEquations(int hal, ref int count)
        {
            Hal h = HalOf(hal);
            if (h == null)
            {
                return 1;
            }
            count = h.Equations.Count;
            return 0;
        }

        /// <summary>The back and ahead stations and direction of the HAL's equation (0-based).</summary>
        public static int TM_GetStationEquation(int hal, int eqIndex, ref double back, ref double ahead, ref int dir)
        {
            Hal h = HalOf(hal);
            if (h == null || eqIndex < 0 || eqIndex >= h.Equations.Count)
            {
                return 1;
            }
            back = h.Equations[eqIndex].Back;
            ahead = h.Equations[eqIndex].Ahead;
            dir = h.Equations[eqIndex].Dir;
            return 0;
        }

        public static int TM_GetValIndex(byte[] name, ref int val)
        {
            val = Ctx.Vals.FindIndex(v => v != null && v.Name == NameOf(name));
            return val < 0 ? 1 : 0;
        }

        public static int TM_GetVal(int val, ref int rec, ref int flags, byte[] name)
        {
            Val v = val >= 0 && val < Ctx.Vals.Count ? Ctx.Vals[val] : null;
            if (v == null)
            {
                return 1;
            }
            rec = v.Rec;
            flags = v.Flags;
            PutName(v.Name, name);
            return 0;
        }

        /// <summary>A new VAL of the profile record; a gives its index.</summary>
        public static int TM_SaveVal(int rec, byte[] name, out int a, out int b)
        {
            a = -1;
            b = 0;
            int existing = -1;
            if (RecordOf(rec) == null || RecordOf(rec).Profile == 0 || TM_GetValIndex(name, ref existing) == 0 || NameOf(name).Length == 0)
            {
                return 1;
            }
            Ctx.Vals.Add(new Val { Name = NameOf(name), Rec = rec });
            a = Ctx.Vals.Count - 1;
            return 0;
        }

        public static int TM_EditVal(int val, int rec, byte[] name, out int rc)
        {
            Val v = val >= 0 && val < Ctx.Vals.Count ? Ctx.Vals[val] : null;
            rc = v == null || RecordOf(rec) == null ? 1 : 0;
            if (rc != 0)
            {
                return 1;
            }
            v.Rec = rec;
            v.Name = NameOf(name);
            return 0;
        }

        public static int TM_GetNumberRoad(ref int n)
        {
            n = Ctx.Roads.Count;
            return 0;
        }

        /// <summary>The road's name, description, HAL and r2..r5 (r2 = its first roadway, 0).</summary>
        public static int TM_GetRoad(int road, byte[] name, byte[] desc, ref int hal, ref int r2, ref int r3, ref int r4, ref int r5)
        {
            Road r = RoadOf(road);
            if (r == null)
            {
                return 1;
            }
            PutName(r.Name, name);
            PutName(r.Description, desc);
            hal = r.Hal;
            r2 = r.R[0];
            r3 = r.R[1];
            r4 = r.R[2];
            r5 = r.R[3];
            return 0;
        }

        /// <summary>A new road on the HAL; fails when the name is taken. pav is 0 (its first roadway to come).</summary>
        public static int TM_SaveRoad(byte[] name, byte[] desc, int hal, ref int roadIndex, ref int pav)
        {
            string key = NameOf(name);
            if (key.Length == 0 || HalOf(hal) == null || Ctx.Roads.Exists(r => r.Name == key))
            {
                return 1;
            }
            Ctx.Roads.Add(new Road { Name = key, Description = NameOf(desc), Hal = hal });
            roadIndex = Ctx.Roads.Count - 1;
            pav = 0;
            return 0;
        }

        /// <summary>Sets a roadway: roadway -1 replaces the one of that name or adds one; pav gives its index.</summary>
        public static int TM_SaveRoadway(int road, int roadway, int hal, int val, byte[] name, ref int pav)
        {
            Road r = RoadOf(road);
            if (r == null || HalOf(hal) == null || roadway >= r.Roadways.Count)
            {
                return 1;
            }
            if (roadway < 0)
            {
                roadway = r.Roadways.FindIndex(w => w.Name == NameOf(name));
            }
            if (roadway < 0)
            {
                r.Roadways.Add(new Roadway());
                roadway = r.Roadways.Count - 1;
            }
            r.Roadways[roadway] = new Roadway { Name = NameOf(name), Hal = hal, Val = val };
            pav = roadway;
            return 0;
        }

        public static int TM_EditRoad(int road, int hal, byte[] name, byte[] desc)
        {
            Road r = RoadOf(road);
            if (r == null || HalOf(hal) == null)
            {
                return 1;
            }
            r.Hal = hal;
            r.Name = NameOf(name);
            r.Description = NameOf(desc);
            return 0;
        }

        /// <summary>The roadway's HAL, VAL (-1 = none), three ints and name.</summary>
        public static int TM_GetRoadway(int road, int roadway, ref int hal, ref int val, ref int a, ref int b, ref int c, byte[] name)
        {
            Road r = RoadOf(road);
            if (r == null || roadway < 0 || roadway >= r.Roadways.Count)
            {
                return 1;
            }
            Roadway w = r.Roadways[roadway];
            hal = w.Hal;
            val = w.Val;
            a = w.Ints[0];
            b = w.Ints[1];
            c = w.Ints[2];
            PutName(w.Name, name);
            return 0;
        }

        public static int TE_GetNumberOfFinishedGradeTemplates(int road)
        {
            return RoadOf(road)?.Templates.Count ?? 0;
        }

        /// <summary>The station (meters, through fileUnit) and name of the road's first template.</summary>
        public static bool TE_GetFirstTemplateStation(int road, int hal, out double station, ref string name, int fileUnit, int userUnit)
        {
            return NextTemplate(road, double.MinValue, out station, ref name, fileUnit);
        }

        /// <summary>The first template after the station (meters).</summary>
        public static bool TE_GetNextTemplateStation(int road, int hal, double station, out double next, ref string name, int fileUnit, int userUnit)
        {
            return NextTemplate(road, station, out next, ref name, fileUnit);
        }

        /// <summary>The last template before the station (meters).</summary>
        public static bool TE_GetPreviousTemplateStation(int road, int hal, double station, out double prev, ref string name, int fileUnit, int userUnit)
        {
            prev = station;
            TMFormatUnits.LinearType unit = (TMFormatUnits.LinearType)fileUnit;
            Template found = null;
            foreach (Template t in RoadOf(road)?.Templates ?? new List<Template>())
            {
                if (TpUnitsApi.TpUnitsToMeters(t.Station, unit) < station - 1e-9 && (found == null || t.Station > found.Station))
                {
                    found = t;
                }
            }
            if (found == null)
            {
                return false;
            }
            prev = TpUnitsApi.TpUnitsToMeters(found.Station, unit);
            name = found.Name;
            return true;
        }

        private static bool NextTemplate(int road, double after, out double station, ref string name, int fileUnit)
        {
            station = after;
            TMFormatUnits.LinearType unit = (TMFormatUnits.LinearType)fileUnit;
            Template found = null;
            foreach (Template t in RoadOf(road)?.Templates ?? new List<Template>())
            {
                double meters = TpUnitsApi.TpUnitsToMeters(t.Station, unit);
                if (meters > after + 1e-9 && (found == null || t.Station < found.Station))
                {
                    found = t;
                }
            }
            if (found == null)
            {
                return false;
            }
            station = TpUnitsApi.TpUnitsToMeters(found.Station, unit);
            name = found.Name;
            return true;
        }

        public static int TM_OpenXsections(int hal, int road, ref int specificPolyseg)
        {
            if (HalOf(hal) == null || (road != -1 && RoadOf(road) == null))
            {
                return 1;
            }
            Ctx.XsectionsOpen = true;
            Ctx.XsectionHal = hal;
            Ctx.XsectionRoad = road;
            return 0;
        }

        public static void TM_CloseXsections()
        {
            Ctx.XsectionsOpen = false;
        }

        private static List<Xsection> OpenXsections()
        {
            return Ctx.XsectionsOpen ? Ctx.Xsections.FindAll(x => x.Hal == Ctx.XsectionHal) : new List<Xsection>();
        }

        public static void TM_NumberXsections(ref int n)
        {
            n = OpenXsections().Count;
        }

        /// <summary>Mode 2 finds the cross-section at the station, mode 5 the next one after it; 0 when found.</summary>
        public static int TM_FindXsection(double station, int zone, int mode, ref double foundStation, ref double d, ref int foundZone, ref int i2, ref int i3)
        {
            Xsection found = null;
            foreach (Xsection x in OpenXsections())
            {
                bool match = mode == 2 ? Math.Abs(x.Station - station) < 1e-6 && (zone == 0 || x.Zone == zone)
                    : x.Station > station + 1e-6 && (found == null || x.Station < found.Station);
                if (match && (mode != 2 || found == null))
                {
                    found = x;
                }
            }
            if (found == null)
            {
                return 1;
            }
            foundStation = found.Station;
            foundZone = found.Zone;
            return 0;
        }

        /// <summary>A cross-section line at the station of the HAL whose record is halRec, unless it has one there.</summary>
        public static void TM_CreateXlineAtStation(double station, double width, double rod, int unused, int halRec, int unused2, ref int created)
        {
            int hal = Ctx.Hals.FindIndex(h => h != null && h.Rec == halRec);
            created = 0;
            if (hal >= 0 && Ctx.Xsections.Count < Ctx.MaxXsections && !Ctx.Xsections.Exists(x => x.Hal == hal && Math.Abs(x.Station - station) < 1e-6))
            {
                Ctx.Xsections.Add(new Xsection { Hal = hal, Station = station, Zone = 1, Width = width, Rod = rod, HalRec = halRec });
                created = 1;
            }
        }

        /// <summary>Cross-sections at every geometry point of the HAL record between the stations.</summary>
        public static void TM_CreateXlinesAtHalPts(double startStation, double endStation, double width, double rod, int unused, int halRec, int unused2)
        {
            double a = 0.0, b = 0.0;
            int ps = 0;
            if (TM_ComputePolysegRec(halRec, 1, 0.0, ref a, ref b, ref ps) != 0)
            {
                return;
            }
            for (Node node = NodeOf(PolysegOf(ps).First); node != null; node = NodeOf(node.Next))
            {
                if (node.Station >= startStation - 1e-6 && node.Station <= endStation + 1e-6)
                {
                    int created = 0;
                    TM_CreateXlineAtStation(node.Station, width, rod, 0, halRec, -1, ref created);
                }
            }
            TM_DeletePolyseg(ps);
        }

        public static void TM_DeleteXsection(double station, int zone, int i1, int i2)
        {
            Ctx.Xsections.RemoveAll(x => OpenXsections().Contains(x) && Math.Abs(x.Station - station) < 1e-6 && (zone == 0 || x.Zone == zone));
        }
    }
}
