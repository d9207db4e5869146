/*
 * Builds a polyline from an in-memory node list, turns it into a P3EngVcAPI polyline record only
 * on demand through CreateRecord, and then works on that record. Every record-based method first
 * calls CreateRecord when m_lRecord <= 0, so nodes must be appended before the first such call;
 * once a record exists, CreateRecord returns at once and does not push nodes appended later.
 * Failures set m_nError and return false, or NLConstants.MissingValue from GetEndStation.
 * ResetRecord and ClearRecord return the object to its empty state, and m_bStored decides whether
 * ResetRecord(true) leaves the engine record in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;

namespace Brimeto.SCS900.Data.ProData {
	public class TpPolyline : TpObject {
		/// <summary>
		/// Engine record number: -1 until CreateRecord succeeds, and any value &lt;= 0 is treated
		/// as no record.
		/// </summary>
		protected int m_lRecord;
		/// <summary>
		/// Set only by StoreAsVAL and StoreAsHAL, so ResetRecord(true) can drop the handle without
		/// deleting a named record.
		/// </summary>
		protected bool m_bStored;
		protected bool m_bViewProfile;
		protected List<TpPlineNode> m_NodeList = new List<TpPlineNode>();

		public TpPolyline(bool bViewprofile) {
			m_lRecord = -1;
			m_bViewProfile = bViewprofile;
		}

		public int GetRecord() { return m_lRecord; }

		/// <summary>
		/// Always clears the nodes, but touches the record only when one exists; with
		/// CheckIfNotStored true on a stored polyline the engine record survives and only the
		/// handle is forgotten.
		/// </summary>
		public void ResetRecord(bool CheckIfNotStored) {
			m_NodeList.Clear();
			if (m_lRecord > 0) {
				if (!CheckIfNotStored || !m_bStored)
					P3EngVcAPI.TM_DeleteRecs(m_lRecord);

				m_lRecord = -1;
				m_bStored = false;
			}
		}

		public void AppendNode(TpPlineNode node) {
			m_NodeList.Add(node);
		}

		/// <summary>
		/// Builds a temporary TpPolyseg from this polyline and converts it, passing 30 as a fixed
		/// argument; the segment is cleared after a successful conversion and after a failed one.
		/// </summary>
		public bool ConvertPolylineToSCS900Polyline(ref SCS900Polyline polyline, double dStartStation, ref Dictionary<StationPoint, AlignmentPointType> tangentPoints) {
			bool bResult = false;
			if (m_lRecord <= 0) {
				bResult = CreateRecord();
				if (m_lRecord <= 0 || !bResult)
					return bResult;
			}
			TpPolyseg cSeg = new TpPolyseg();
			if (!cSeg.CreateFromPline(this)) {
				m_nError = TPOBJECT_FAILEDCREATESEGMENT;
				return false;
			}
			if (!cSeg.ConvertPolysegToPolyline(ref polyline, 30, dStartStation, ref tangentPoints)) {
				cSeg.Clear();
				m_nError = TPOBJECT_FAILEDCREATESEGMENT;
				return false;
			}
			cSeg.Clear();
			return true;
		}

		/// <summary>
		/// Same record-then-segment path as the conversion, but returns NLConstants.MissingValue on
		/// any failure.
		/// </summary>
		public double GetEndStation() {
			bool bResult = false;
			if (m_lRecord <= 0) {
				bResult = CreateRecord();
				if (m_lRecord <= 0 || !bResult)
					return NLConstants.MissingValue;
			}
			TpPolyseg cSeg = new TpPolyseg();
			if (!cSeg.CreateFromPline(this)) {
				m_nError = TPOBJECT_FAILEDCREATESEGMENT;
				return NLConstants.MissingValue;
			}

			double dEnd = cSeg.GetEndStation();
			cSeg.Clear();
			return dEnd;
		}

		public bool SetBeginStation(double dBeginStation) {
			double dElev, dAngle;
			P3EngVcAPIContants.tpDIRECTION ptDirection;
			bool bResult = false;
			if (m_lRecord <= 0) {
				bResult = CreateRecord();
				if (m_lRecord <= 0 || !bResult)
					return bResult;
			}
			// The header is read first so the direction and angle are written back unchanged; only
			// the station value is replaced, converted from meters to engine units.
			if (P3EngVcAPI.TM_PlineGetHeader(m_lRecord, out ptDirection, out dElev, out dAngle) != 0) {
				m_nError = TPOBJECT_FAILEDSETSTATION;
				return false;
			}
			if (P3EngVcAPI.TM_PlineSetHeader(m_lRecord, ptDirection, TpAPI.MetersToTpUnits(dBeginStation),
				dAngle) != 0) {
				m_nError = TPOBJECT_FAILEDSETSTATION;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns false without setting m_nError when the name has no index entry or TM_GetVal
		/// reports no info record; only the info record is deleted.
		/// </summary>
		public bool DeleteVal(String recName) {
			int lValInfoRecNum = 0, nValFlags = 0;
			int lValRecNum = -1;
			byte[] szTpText = ((TpContext)GlobalData.RoadContext).StringToTpText(recName);
			if (P3EngVcAPI.TM_GetValIndex(szTpText, ref lValRecNum) != 0 || lValRecNum < 0)
				return false;
			byte[] szRecName = new byte[17];
			P3EngVcAPI.TM_GetVal(lValRecNum, ref lValInfoRecNum, ref nValFlags, szRecName);
			if (lValInfoRecNum <= 0)
				return false;
			if (P3EngVcAPI.TM_DeleteRecs(lValInfoRecNum) != 0) {
				m_nError = TPOBJECT_FAILEDUPDATEVAL;
				return false;
			}
			return true;
		}

		public bool StoreAsVAL(String recName, bool bOverwrite) {
			int lValRecNum, lValInfoRecNum;
			int nValInfoSize, nValSize;
			bool bResult = false;
			if (m_lRecord <= 0) {
				bResult = CreateRecord();
				if (m_lRecord <= 0 || !bResult)
					return bResult;
			}

			byte[] szTpText = ((TpContext)GlobalData.RoadContext).StringToTpText(recName);
			lValInfoRecNum = 0;
			lValRecNum = -1;
			// Without overwrite, or when no entry with this name exists, lValRecNum stays -1 and a
			// new VAL is saved.
			if (bOverwrite) { //Delete Existing Record
				if (P3EngVcAPI.TM_GetValIndex(szTpText, ref lValRecNum) == 0 && lValRecNum >= 0) {
					nValSize = 0;
					byte[] szRecName = new byte[17];
					P3EngVcAPI.TM_GetVal(lValRecNum, ref lValInfoRecNum, ref nValSize, szRecName);
				}
			}
			P3EngVcAPI.TM_PutRecName(m_lRecord, (int)P3EngVcAPIContants.tmREC.REC_VAL, szTpText);
			if (lValRecNum == -1) {
				nValInfoSize = 0;
				nValSize = 0;
				if (P3EngVcAPI.TM_SaveVal(m_lRecord, szTpText, out nValInfoSize, out nValSize) != 0) {
					m_nError = TPOBJECT_FAILEDSAVEVAL;
					return false;
				}
			}
			else {
				// Editing the existing entry counts as failed if the returned info record number
				// is nonzero; the old info record is then deleted.
				if (P3EngVcAPI.TM_EditVal(lValRecNum, m_lRecord, szTpText, out int hValInfoRecNum) != 0 ||
					hValInfoRecNum != 0) {
					m_nError = TPOBJECT_FAILEDUPDATEVAL;
					return false;
				}
				if (P3EngVcAPI.TM_DeleteRecs(lValInfoRecNum) != 0) {
					m_nError = TPOBJECT_FAILEDUPDATEVAL;
					return false;
				}
			}
			m_bStored = true;
			return true;
		}

		public bool StoreAsHAL(String recName, bool bOverwrite) {
			int lHalRecNum, lHalInfoRecNum, hValInfoRecNum = 0, hValRecNum = 0;
			int nValInfoSize, nValSize;
			double dBeginStation, dAngle;
			bool bResult = false;
			if (m_lRecord <= 0) {
				bResult = CreateRecord();
				if (m_lRecord <= 0 || !bResult)
					return bResult;
			}

			byte[] szTpText = ((TpContext)GlobalData.RoadContext).StringToTpText(recName);
			lHalInfoRecNum = 0;
			lHalRecNum = -1;
			dBeginStation = 0.0;
			if (bOverwrite) { //Delete Existing Record
				if (P3EngVcAPI.TM_GetHalIndex(szTpText, ref lHalRecNum) == 0 && lHalRecNum >= 0) {
					nValSize = 0;
					byte[] szRecName = new byte[17];
					P3EngVcAPIContants.tpDIRECTION ptDirection;
					P3EngVcAPI.TM_GetHal(lHalRecNum, out dBeginStation, out ptDirection, out nValSize, out lHalInfoRecNum,
						szRecName);
				}
			}
			// The begin station stored with the HAL always comes from the polyline header,
			// replacing any value read by TM_GetHal above.
			if (P3EngVcAPI.TM_PlineGetHeader(m_lRecord, out P3EngVcAPIContants.tpDIRECTION _, out dBeginStation,
				out dAngle) != 0) {
				m_nError = TPOBJECT_FAILEDGETRECINFO;
				return false;
			}
			P3EngVcAPI.TM_PutRecName(m_lRecord, (int)P3EngVcAPIContants.tmREC.REC_VAL, szTpText);
			if (lHalRecNum == -1) {
				nValInfoSize = 0;
				if (P3EngVcAPI.TM_SaveHal(dBeginStation, m_lRecord, szTpText, ref hValInfoRecNum,
					ref nValInfoSize) != 0) {
					m_nError = TPOBJECT_FAILEDSAVEHAL;
					return false;
				}
			}
			else {
				if (P3EngVcAPI.TM_EditHal(dBeginStation, lHalRecNum, m_lRecord, szTpText, ref hValRecNum) != 0 || hValRecNum != 0) {
					m_nError = TPOBJECT_FAILEDUPDATEHAL;
					return false;
				}
				if (P3EngVcAPI.TM_DeleteRecs(lHalInfoRecNum) != 0) {
					m_nError = TPOBJECT_FAILEDUPDATEHAL;
					return false;
				}
			}
			m_bStored = true;
			return true;
		}

		/// <summary>
		/// Passes false, so the engine record is deleted even after it has been stored.
		/// </summary>
		public void ClearRecord() {
			ResetRecord(false);
		}

		/// <summary>
		/// Returns null for an empty node list.
		/// </summary>
		public TpPlineNode GetLastNode() {
			return m_NodeList.Count() > 0 ? m_NodeList.Last() : null;
		}

		/// <summary>
		/// Needs at least two nodes, and exactly two only when the second is PTS. With five nodes,
		/// the first three go to TM_NewPlineRec, nodes 1 and 2 are updated if they are not PTS, and
		/// nodes 3 and 4 are appended.
		/// </summary>
		public bool CreateRecord() {
			if (m_lRecord > 0)
				return true;

			int nCount = m_NodeList.Count();
			if (nCount < 2) {
				m_nError = TPOBJECT_NEEDGRADEBREAK;
				return false;
			}
			if (nCount == 2 && m_NodeList[1].GetCurveType() != TpPlineNode.ITEMTYPE.PTS) {
				m_nError = TPOBJECT_NEEDGRADEBREAK;
				return false;
			}

			// the record is created from the first two nodes, or from the first three when more follow
			int nPoints = nCount > 2 ? 3 : 2;
			// Always three long; with two nodes the third entry is left at its default value.
			P3EngVcAPIContants.tmPOINT[] nodes = new P3EngVcAPIContants.tmPOINT[3];
			for (int ii = 0; ii < nPoints; ii++) {
				nodes[ii].x = m_NodeList[ii].GetX();
				nodes[ii].y = m_NodeList[ii].GetY();
			}

			byte[] szLayerName = new byte[18];
			int lLayerRec = 0;
			// lLayerRec stays 0 when no current layer can be read.
			if (P3EngVcAPI.TM_GetCurrentLayer(szLayerName) == 0)
				P3EngVcAPI.TM_GetLayerIndex(szLayerName, ref lLayerRec);

			if ((P3EngVcAPI.TM_NewPlineRec(lLayerRec, m_bViewProfile ? 1 : 0, nPoints, nodes, out m_lRecord) != 0)) {
				m_nError = TPOBJECT_FAILEDCREATESEGMENT;
				return false;
			}

			// for curve node with three nodes inserted, data can be in any
			// combination of two of the three
			// this routine updates the data so that is consistent
			if (nPoints == 2)
				return true;
			if (nPoints > 2) {
				if (m_NodeList[1].GetCurveType() != TpPlineNode.ITEMTYPE.PTS) {
					if (!m_NodeList[1].UpdateNode(m_lRecord, 1))
						return false;
				}
				if (m_NodeList[2].GetCurveType() != TpPlineNode.ITEMTYPE.PTS) {
					if (!m_NodeList[2].UpdateNode(m_lRecord, 2))
						return false;
				}
			}
			// append the remaining nodes to the polyline
			for (int ii = nPoints; ii < nCount; ii++) {
				// A failure here returns false but leaves m_lRecord set, so a later CreateRecord
				// call returns true without adding the remaining nodes.
				if (!m_NodeList[ii].Append(m_lRecord))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Adds the tangent points to the caller's dictionary; the segment is cleared on both
		/// success and failure.
		/// </summary>
		public bool GetPolysegTangentPoints(Dictionary<StationPoint, AlignmentPointType> points) {
			bool bResult = false;
			if (m_lRecord <= 0) {
				bResult = CreateRecord();
				if (m_lRecord <= 0 || !bResult)
					return bResult;
			}
			TpPolyseg cSeg = new TpPolyseg();
			if (!cSeg.CreateFromPline(this)) {
				m_nError = TPOBJECT_FAILEDCREATESEGMENT;
				return false;
			}
			if (!cSeg.GetPolysegTangentPoints(points)) {
				cSeg.Clear();
				m_nError = TPOBJECT_FAILEDCREATESEGMENT;
				return false;
			}
			cSeg.Clear();
			return true;
		}

		/// <summary>
		/// iNode is zero-based, and the engine call gets iNode + 1. If the first curve value in
		/// meters differs from dInput by more than 0.001, only curve types 3, 5 and 11 give false:
		/// with 10.000 m against 10.002, type 5 gives false and type 2 gives true. A failed
		/// CreateRecord also gives false.
		/// </summary>
		public bool IsCurveFit(int iNode, double dInput) {
			double[] dCurveAttrib = null;
			int nCurveType = -1;
			bool bResult = false;
			if (m_lRecord <= 0) {
				bResult = CreateRecord();
				if (m_lRecord <= 0 || !bResult)
					return bResult;
			}
			dCurveAttrib = new double[7];
			P3EngVcAPI.TM_PlineGetCurveCp(m_lRecord, iNode + 1, ref nCurveType, dCurveAttrib);
			if (Math.Abs(TpAPI.TpUnitsToMeters(dCurveAttrib[0]) - dInput) > 0.001) {
				switch (nCurveType) {
				case 3:
				case 5:
				case 11:
					return false;
				}
			}
			return true;
		}
	}
}
