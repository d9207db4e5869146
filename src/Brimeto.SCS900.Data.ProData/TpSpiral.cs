using System;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Data.ProData
{
	/// <summary>
	/// Summary description for TpSpiral.
	/// </summary>
	/// 
	public class TpSpiral: TpObject
	{
		protected double  m_dLength;	// Length of spiral to be appended to polyseg
		protected double  m_dBeginRadius;	// Radius of begining of spiral (0 for open spiral)
		protected double  m_dEndRadius;	// Radius of ending of spiral (0 for open spiral)
		protected double  m_dBeginStation;// Station used for offset calculation (0 for no offset)
		protected int     m_nCurveDirection;	// 1 for clockwise, -1 for counterclockwise
		protected TpPoint m_PI;		// PI of spiral calculated by spiral object, can be used to update point file
		protected TpPoint m_End;	// End of spiral, calculated, can be used to update point file

		public TpSpiral() { }

		/// <summary>
		/// Get length of solved spiral 
		/// </summary>
		/// <returns>Length of Spiral, in meters</returns>
		public double GetLength()
		{
			return m_dLength;
		}

		/// <summary>
		/// Solve spiral paramters for PE polyseg element
		/// </summary>
		/// <param name="pBeg">Begining Point of the spiral</param>
		/// <param name="dAzimuth">Tangent azimuth at the begining of the spiral, in degrees</param>
		/// <param name="dRadius1">Radius at the begining of the spiral, 0 for open spiral</param>
		/// <param name="dRadius2">Radius at the end of the spiral, 0 for open spiral</param>
		/// <param name="dLength">Expected length of the spiral</param>
		/// <param name="iSide">1 if curve to RIGHT, -1 if curve to LEFT, 0 is not valid</param>
		/// <returns>True if spiral solved</returns>
		public bool Solve(TpPoint pBeg, double dAzimuth, double dRadius1, double dRadius2, double dLength, int iSide)
		{	
			double dAngle = 0.0, dValue1 = 0.0, dValue2 = 0.0, dTangentIn = 0.0, dTangentOut = 0.0, dValue3 = 0.0, dValue4 = 0.0;
			double dR1, dR2, dLen, dBegToPI, dPIToEnd, dDirection;
			GeoAPI.DPT2D dptBeg, dptPI, dptEnd;

			// At least one radius must be positive. Either end may be 0, which makes it an open
			// end.
			if(dRadius1 <= 0.0 && dRadius2 <= 0.0)
				return false; // at least one radius needed

			if(dLength < 0.0)
				return false;

			if(iSide == 0)
				return false;

			// These fields are stored only after every check passes, so a rejected call keeps the
			// previous spiral.
			m_dLength = dLength;
			m_dBeginRadius = dRadius1;
			m_dEndRadius = dRadius2;
			m_nCurveDirection = iSide;

			// solve spiral	parameter
			dR1 = TpAPI.MetersToTpUnits(m_dBeginRadius);
			dR2 = TpAPI.MetersToTpUnits(m_dEndRadius);
			dLen = TpAPI.MetersToTpUnits(m_dLength);
			GeoAPI.GEO_ParametersOfSpiral(0.0, dR1, dR2, dLen, ref dAngle, ref dValue1, ref dValue2, 
											ref dTangentIn, ref dTangentOut, ref dValue3, ref dValue4);

			dBegToPI = dTangentIn;
			dPIToEnd = dTangentOut;

			// spiral leaving a curve
			if(dRadius1 != 0.0 && dRadius2 == 0.0)
				NLMath.Swap<double>(ref dBegToPI, ref dPIToEnd);
			
			// solve spiral
			dDirection = dAzimuth;
			dptBeg = new GeoAPI.DPT2D();
			dptPI = new GeoAPI.DPT2D();
			dptEnd = new GeoAPI.DPT2D();
			dptBeg.x = TpAPI.MetersToTpUnits(pBeg.X());
			dptBeg.y = TpAPI.MetersToTpUnits(pBeg.Y());
			GeoAPI.GEO_TraversePolar( ref dptBeg, ref dDirection, ref dBegToPI, ref dptPI );
			// iSide sets the sign of the deflection: 1 adds dAngle to the azimuth and -1 subtracts
			// it.
			dDirection += dAngle * m_nCurveDirection;
			GeoAPI.GEO_TraversePolar( ref dptPI, ref dDirection, ref dPIToEnd, ref dptEnd );

			m_PI = new TpPoint(TpAPI.TpUnitsToMeters(dptPI.x),TpAPI.TpUnitsToMeters(dptPI.y));
			m_End = new TpPoint(TpAPI.TpUnitsToMeters(dptEnd.x),TpAPI.TpUnitsToMeters(dptEnd.y));

			return true;
		}

		/// <summary>
		/// Append spiral to PE polyseg
		/// </summary>
		/// <param name="polySeg">PolySeg.Instance that the curve to be appended to</param>
		public void Append( TpPolysegHeader polySeg )
		{	
			if(polySeg == null)
				return;
			
			// no spiral to add
			if(m_dLength==0.0) 
				return;
			
			// make sure parameters are valid
			if(!m_PI.IsValid()  ||  !m_End.IsValid())
				return;

			// add information
			double dR1 = TpAPI.MetersToTpUnits(m_dBeginRadius);
			double dR2 = TpAPI.MetersToTpUnits(m_dEndRadius);
			double dLen = TpAPI.MetersToTpUnits(m_dLength);
			GeoAPI.DPT3D dptPI = new GeoAPI.DPT3D();
			GeoAPI.DPT3D dptEnd = new GeoAPI.DPT3D();
			dptPI.x = TpAPI.MetersToTpUnits(m_PI.X());
			dptPI.y = TpAPI.MetersToTpUnits(m_PI.Y());
			dptPI.z = TpAPI.MetersToTpUnits(m_PI.Z());

			dptEnd.x = TpAPI.MetersToTpUnits(m_End.X());
			dptEnd.y = TpAPI.MetersToTpUnits(m_End.Y());
			dptEnd.z = TpAPI.MetersToTpUnits(m_End.Z());
			int nErr = 0;
			// The end node is inserted after the current last node first. The spiral is then
			// formed on the segment that ends at that new node.
			PolysegAPIConstants.POLYSEG_NODE segSpec = P3EngVcAPI.PSEG_InsertPointPolyseg((int)(IntPtr)polySeg, ((PolysegAPIConstants.POLYSEG_HEADER)polySeg).last, ref dptEnd, 1, 22, 0, 0, 0, "", ref nErr );
			// This refreshes the header so that last, read below, is the node just inserted.
			polySeg.SyncHeader();
			if(segSpec != null)
			{
				PolysegAPIConstants.POLYSEG_NODE segSpecLast;
				int iLast = ((PolysegAPIConstants.POLYSEG_HEADER)polySeg).last;
				P3EngVcAPI.TMO_MarshalPolysegNode(iLast, out segSpecLast);
				// segSpecLast.prev is the node before the new end, which was the last node before
				// the insert.
				P3EngVcAPI.PSEG_FormSegmentPolyseg( (int)(IntPtr)polySeg, segSpecLast.prev, 4, m_nCurveDirection, 0, ref dptPI, ref dR1, ref dR2, ref dLen, ref nErr );
				polySeg.SyncHeader();
			}
			else
				m_nError = (nErr==1)? TPOBJECT_OUTOFMEMORY:TPOBJECT_FAILEDAPPEND;
		}
	}
}
