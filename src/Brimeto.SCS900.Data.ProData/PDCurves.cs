using System;
using Brimeto.Notelib;
using Brimeto.SCS900.Base;
using Brimeto.SCS900.Data;
using Brimeto.SCS900.InformApplications;
using Brimeto.SCS900.InformApplications.ProData;
using Brimeto.SCS900.Resources.Strings;

namespace Brimeto.SCS900.Data.ProData
{
	// Line Data Class
	public class TpLine : TpObject
	{
		protected double m_dAngle;
		protected double m_dBeginStation;
		private TpPoint m_ptBeg;
		private TpPoint m_ptEnd;

		public TpLine()
		{
		}

		public TpLine(double dAng, double dSta, TpPoint p1, TpPoint p2)
		{
			m_dAngle = dAng;
			m_dBeginStation = dSta;
			m_ptBeg = p1;
			m_ptEnd = p2;
		}

		public bool Solve(TpPoint ptBeg, double dAzimuth, double dLength)
		{
			GeoAPI.DPT2D ptEnd;

			// Missing azimuth or length is rejected. A zero length is accepted and gives an end
			// point equal to the start.
			if (NLConstants.IsMissingValue(dAzimuth) || NLConstants.IsMissingValue(dLength))
				return false;

			if (dLength < 0)
				return false;

			GeoAPI.DPT2D ptTmp = new GeoAPI.DPT2D();

			// GeoAPI works in polyline units, so inputs are converted in and the result is
			// converted back to meters.
			ptTmp.y = TpAPI.MetersToTpUnits(ptBeg.Y());
			ptTmp.x = TpAPI.MetersToTpUnits(ptBeg.X());

			double slDist = TpAPI.MetersToTpUnits(dLength);
			ptEnd = new GeoAPI.DPT2D();

			GeoAPI.GEO_TraversePolar(ref ptTmp, ref dAzimuth, ref slDist, ref ptEnd);

			m_ptBeg = ptBeg;
			m_ptEnd = new TpPoint(TpAPI.TpUnitsToMeters(ptEnd.x), TpAPI.TpUnitsToMeters(ptEnd.y));
			m_dAngle = dAzimuth;
			m_dBeginStation = m_ptBeg.X();

			return true;
		}

		public void Append(TpPolysegHeader polySeg)
		{
			int slErrorNumber = 0;
			GeoAPI.DPT3D ptTmp = new GeoAPI.DPT3D();

			if (polySeg == null)
				return;

			// Only the end point is inserted, after the header's last node. The line's start is
			// whatever node is already last. Z is always 0.
			ptTmp.x = TpAPI.MetersToTpUnits(m_ptEnd.X());
			ptTmp.y = TpAPI.MetersToTpUnits(m_ptEnd.Y());
			ptTmp.z = 0;

			PolysegAPIConstants.POLYSEG_NODE pNode = P3EngVcAPI.PSEG_InsertPointPolyseg((int)(IntPtr)polySeg,
				((PolysegAPIConstants.POLYSEG_HEADER)polySeg).last, ref ptTmp, 1,
				22, 0, 0, 0, "", ref slErrorNumber);

			if (pNode == null)
			{
				// Failure is recorded in m_nError rather than thrown: error 1 maps to out of
				// memory, anything else to a failed append.
				m_nError = (slErrorNumber == 1) ? TPOBJECT_OUTOFMEMORY : TPOBJECT_FAILEDAPPEND;
				return;
			}

			// The header is synced only after a successful insert.
			polySeg.SyncHeader();
		}
	}

	// Curve Data Class
	public class TpCurve : TpObject
	{
		protected TpPoint m_PC;
		protected TpPoint m_RP;
		protected TpPoint m_PT;
		protected double m_dRadius;
		protected double m_dLength;
		protected int m_nCurveDirection;

		#region Constructors and Destructors

		public TpCurve()
		{
		}

		#endregion

		public double GetLength()
		{
			GeoAPI.DPT2D ptPC, ptROP, ptPT;
			double slRadius;
			double slDeltaAng, slDeltaDis;

			// A positive stored length from Solve is returned as is. Otherwise the length is
			// computed from the PC, RP and PT points.
			if (m_dLength > 0)
				return m_dLength;

			// With this radius value the radius is taken as the PC-to-RP distance instead.
			if (m_dRadius == -9.99e+29)
			{
				ptPC = new GeoAPI.DPT2D();
				ptROP = new GeoAPI.DPT2D();
				ptPC.x = TpAPI.MetersToTpUnits(m_PC.X());
				ptPC.y = TpAPI.MetersToTpUnits(m_PC.Y());
				ptROP.x = TpAPI.MetersToTpUnits(m_RP.X());
				ptROP.y = TpAPI.MetersToTpUnits(m_RP.Y());

				slRadius = GeoAPI.GEO_DistanceLine(ref ptPC, ref ptROP);
			}
			else
				slRadius = TpAPI.MetersToTpUnits(m_dRadius);

			ptPC = new GeoAPI.DPT2D();
			ptROP = new GeoAPI.DPT2D();
			ptPT = new GeoAPI.DPT2D();
			ptPC.x = TpAPI.MetersToTpUnits(m_PC.X());
			ptPC.y = TpAPI.MetersToTpUnits(m_PC.Y());
			ptROP.x = TpAPI.MetersToTpUnits(m_RP.X());
			ptROP.y = TpAPI.MetersToTpUnits(m_RP.Y());
			ptPT.x = TpAPI.MetersToTpUnits(m_PT.X());
			ptPT.y = TpAPI.MetersToTpUnits(m_PT.Y());
			slDeltaAng = GeoAPI.GEO_AngleOfArc(m_nCurveDirection, ref ptPC, ref ptROP, ref ptPT);
			// Arc length is the angle in degrees converted to radians times the radius. E.g. 90°
			// at radius 100 gives about 157.08.
			slDeltaDis = slDeltaAng / 180.0f * Math.PI * slRadius;

			return TpAPI.TpUnitsToMeters(slDeltaDis);
		}

		public double GetRadius()
		{
			return m_dRadius;
		}

		public int GetDirection()
		{
			return m_nCurveDirection;
		}

		public bool Solve(TpPoint ptBeg, double dAzimuth, double dRadius, double dLength, int iSide)
		{
			double slBrg;
			GeoAPI.DPT2D ptBEG;
			GeoAPI.DPT2D ptROP;
			GeoAPI.DPT2D ptEnd;
			double slDistance;
			double slDeltaAng;

			// A zero radius or iSide 0 cannot define a curve. The sign of iSide picks the side of
			// the radius point.
			if (NLConstants.IsMissingValue(dAzimuth) || NLConstants.IsMissingValue(dRadius) || 
				NLConstants.IsMissingValue(dLength) || dRadius <= 0 || dLength < 0 || iSide == 0)
				return false;

			m_PC = ptBeg;
			m_dRadius = dRadius;
			m_dLength = dLength;
			m_nCurveDirection = iSide;

			// iSide +1 turns the bearing by +90° and -1 by -90°.
			slBrg = NLMath.Mod360(dAzimuth + (90 * m_nCurveDirection));	// bearing to the Radius Point

			ptBEG = new GeoAPI.DPT2D();
			ptBEG.x = TpAPI.MetersToTpUnits(ptBeg.X());
			ptBEG.y = TpAPI.MetersToTpUnits(ptBeg.Y());

			ptROP = new GeoAPI.DPT2D();									// Calulate the Radius Point
			ptEnd = new GeoAPI.DPT2D();
			slDistance = TpAPI.MetersToTpUnits(dRadius);

			GeoAPI.GEO_TraversePolar(ref ptBEG, ref slBrg, ref slDistance, ref ptROP);

			// Delta angle is length / radius in radians, shown in degrees. E.g. length 50 at
			// radius 100 gives 0.5 rad, about 28.65°.
			slDeltaAng = NLMath.RAD2DEG(TpAPI.MetersToTpUnits(dLength) / slDistance);

			// Caculate the Tangent Point
			slBrg = NLMath.Mod360(slBrg + 180.0 + slDeltaAng * m_nCurveDirection);

			// The bearing from RP back to PC is slBrg + 180. Turning it by delta in the curve
			// direction and traversing the radius gives the PT.
			GeoAPI.GEO_TraversePolar(ref ptROP, ref slBrg, ref slDistance, ref ptEnd);

			m_RP = new TpPoint(TpAPI.TpUnitsToMeters(ptROP.x), TpAPI.TpUnitsToMeters(ptROP.y));
			m_PT = new TpPoint(TpAPI.TpUnitsToMeters(ptEnd.x), TpAPI.TpUnitsToMeters(ptEnd.y));

			return true;
		}

		public void Append(TpPolysegHeader polySeg)
		{
			int slErrorNumber = 0;
			GeoAPI.DPT2D ptROP, ptPC;
			GeoAPI.DPT3D ptTmpB = new GeoAPI.DPT3D();
			GeoAPI.DPT3D ptTmpR = new GeoAPI.DPT3D();

			// A zero-length curve appends nothing.
			if (polySeg == null || m_dLength == 0)
				return;

			ptTmpR.x = TpAPI.MetersToTpUnits(m_RP.X());
			ptTmpR.y = TpAPI.MetersToTpUnits(m_RP.Y());
			ptTmpR.z = TpAPI.MetersToTpUnits(m_RP.Z());

			ptTmpB.x = TpAPI.MetersToTpUnits(m_PT.X());
			ptTmpB.y = TpAPI.MetersToTpUnits(m_PT.Y());
			ptTmpB.z = TpAPI.MetersToTpUnits(m_PT.Z());

			double slRadius;
			if (m_dRadius == -9.99e+29)
			{
				ptPC = new GeoAPI.DPT2D();
				ptROP = new GeoAPI.DPT2D();
				ptPC.x = TpAPI.MetersToTpUnits(m_PC.X());
				ptPC.y = TpAPI.MetersToTpUnits(m_PC.Y());
				ptROP.x = ptTmpR.x;
				ptROP.y = ptTmpR.y;
				slRadius = GeoAPI.GEO_DistanceLine(ref ptPC, ref ptROP);
			}
			else
				slRadius = TpAPI.MetersToTpUnits(m_dRadius);

			// The arc is given by its radius point, end point and direction. Its start is the node
			// already last in the polyseg.
			PolysegAPIConstants.POLYSEG_NODE pNode = P3EngVcAPI.PSEG_InsertArcPolyseg(0, (int)(IntPtr)polySeg,
				((PolysegAPIConstants.POLYSEG_HEADER)polySeg).last, ref ptTmpR, ref ptTmpB, m_nCurveDirection, 22, 0, 0, 0, 0, "", ref slErrorNumber);

			if (pNode == null)
			{
				m_nError = (slErrorNumber == 1) ? TPOBJECT_OUTOFMEMORY : TPOBJECT_FAILEDAPPEND;
				return;
			}

			polySeg.SyncHeader();
		}
	}
}
