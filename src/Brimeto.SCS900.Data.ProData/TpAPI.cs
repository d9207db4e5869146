/*
 * Converts lengths between meters and engine units, reading the linear unit type from the current
 * road context on every call so a unit change applies at once.
 */
#nullable disable

namespace Brimeto.SCS900.Data.ProData;

public static class TpAPI
{
	public static double MetersToTpUnits(double x)
	{
		return TpUnitsApi.MetersToTpUnits(x, (TMFormatUnits.LinearType)Brimeto.SCS900.Framework.Data.GlobalData.RoadContext.GetTMFormatUnitInt());
	}

	public static double TpUnitsToMeters(double x)
	{
		return TpUnitsApi.TpUnitsToMeters(x, (TMFormatUnits.LinearType)Brimeto.SCS900.Framework.Data.GlobalData.RoadContext.GetTMFormatUnitInt());
	}
}
