namespace Brimeto.SCS900.Data.ProData
{
	/// <summary>
	/// Defines TpObject related to polylines.
	/// </summary>
	public class TpPlineNode: TpObject
	{
		#region Declarations

		public enum ITEMTYPE 
		{
			EMPTY  = 0,
			POB	 = 1,
			LINES  = 2,
			ARC    = 3,
			SPIRAL = 4,
			SPIRAL_IN = 5,	
			SPIRAL_OUT = 6,	
			COMBINING  = 7,
			PTS		   = 8,
			VARC	   = 9,
			VERT       = 10
		}

		protected TpPlineNode.ITEMTYPE m_eType;		// type of item
		protected double m_dX;							// coordinates of Pob or PTS point
		protected double m_dY;							// coordinates of Pob or PTS point
		protected double[] m_dCurveAttrib = new double[7];	// spiral basic parameters : pb, pi, pe; 



		#endregion

		#region Constructors

		public TpPlineNode()
		{
		}

		/// <summary>
		/// Creates instance of TpPlineNode class and assigns given values.
		/// Used for POB and spiral points.
		/// </summary>
		/// <param name="eType">type of node</param>
		/// <param name="dX">X-coordinate of node</param>
		/// <param name="dY">Y-coordinate of node</param>
		/// <param name="attrib">attributes of the curve (radius, pi, etc.)</param>
		public TpPlineNode(TpPlineNode.ITEMTYPE eType, double dX, double dY, double[] attrib)
		{
			int i;
			m_eType = eType;
			m_dX = dX;
			m_dY = dY;
			for (i = 0; i<7; i++)
			{
				m_dCurveAttrib[i] = attrib[i];
			}
		}

		/// <summary>
		/// Creates instance of TpPlineNode class and assigns given values.
		/// Used for a PTS point. 
		/// </summary>
		/// <param name="dX">X-coordinate of node</param>
		/// <param name="dY">Y-coordinate of node</param>
		public TpPlineNode(double dX, double dY)
		{
			m_eType = TpPlineNode.ITEMTYPE.PTS;
			m_dX = dX;
			m_dY = dY;
		}

		/// <summary>
		/// Creates instance of TpPlineNode class and assigns given values.
		/// </summary>
		/// <param name="node">TpPlineNode object</param>
		public TpPlineNode(TpPlineNode node)
		{
			int i;
			m_eType = node.m_eType;
			m_dX = node.m_dX;
			m_dY = node.m_dY;
			for (i = 0; i<7; i++)
			{
				m_dCurveAttrib[i] = node.m_dCurveAttrib[i];
			}
		}

		#endregion

		/// <summary>
		/// Change data in the polyline; change the last node added.
		/// </summary>
		/// <param name="plineRec">polyline</param>
		/// <param name="lNode">node</param>
		/// <returns>true if the node was successfully updated, else false</returns>
		public bool UpdateNode(int plineRec, int lNode)
		{
			if(plineRec <= 0)
			{
				m_nError = TPOBJECT_NOTVALIDEREC;
				return false;
			}

			if(P3EngVcAPI.TM_ValidRec(plineRec, 0) != 0)
			{
				m_nError = TPOBJECT_NOTVALIDEREC;
				return false;
			}

			// change anchor point
			if(P3EngVcAPI.TM_PlineMoveCp(m_dX, m_dY, plineRec, lNode + 1) != 0)
			{
				m_nError = TPOBJECT_FAILEDAPPEND;
				return false;
			}

			// change curve points
			if(P3EngVcAPI.TM_PlineAddCurveCp(plineRec, lNode + 1, TranslateType(m_eType), m_dCurveAttrib) != 0)
			{
				m_nError = TPOBJECT_FAILEDAPPEND;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Append this node to the polyline.
		/// </summary>
		/// <param name="plineRec">polyline reference</param>
		/// <returns>true if the node was successfully added, else false</returns>
		public bool Append(int plineRec)
		{
			int nType = -1,
				j = -1,
				i = -1,
				k = -1, 
				h = -1,
				nAtFront = -1,
				nCurve = -1,
				m = -1,
				nLast = -1;
			
			if(plineRec == 0)
			{
				m_nError = TPOBJECT_NOTVALIDEREC;
				return false;
			}

			if(P3EngVcAPI.TM_ValidRec(plineRec, 0) != 0)
			{
				m_nError = TPOBJECT_NOTVALIDEREC;
				return false;
			}

			if(P3EngVcAPI.TM_GetRecInfo(plineRec, ref nType, ref j, ref i, ref k, ref h, ref nAtFront, ref nCurve, ref m, ref nLast) != 0)
			{
				m_nError = TPOBJECT_FAILEDGETRECINFO;
				return false;
			}

			if(P3EngVcAPI.TM_PlineAddCp(m_dX, m_dY, plineRec, nLast + 1) != 0)
			{
				m_nError = TPOBJECT_FAILEDAPPEND;
				return false;
			}

			if(m_eType == TpPlineNode.ITEMTYPE.POB  ||  m_eType == TpPlineNode.ITEMTYPE.PTS)
				return true;

			// add curve points
			if(P3EngVcAPI.TM_PlineAddCurveCp(plineRec, nLast + 1, TranslateType(m_eType), m_dCurveAttrib) != 0)
			{
				m_nError = TPOBJECT_FAILEDAPPEND;
				return false;
			}
			return true;
		}

		//-------------------------------------------------------------
		//	Get functions

		/// <summary> Returns X coordinate. </summary>
		public double GetX()
		{
			return m_dX;
		}

		/// <summary> Returns Y coordinate. </summary>
		public double GetY()
		{
			return m_dY;
		}

		/// <summary> Returns the attribute in specified position. </summary>
		public double GetAttribute(int id)
		{
			return m_dCurveAttrib[id];
		}

		/// <summary> Returns item type. </summary>
		public TpPlineNode.ITEMTYPE GetCurveType()
		{
			return m_eType;
		}

		//-------------------------------------------------------------
		//	Set functions

		/// <summary> Sets X coordinate. </summary>
		public void SetX(double dX)
		{
			m_dX = dX;
		}

		/// <summary> Sets Y coordinate. </summary>
		public void SetY(double dY)
		{
			m_dY = dY;
		}

		/// <summary> Sets X and Y coordinates. </summary>
		public void SetLocation(double dX, double dY)
		{
			m_dX = dX;
			m_dY = dY;
		}

		/// <summary> Sets item type. </summary>
		public void SetType(TpPlineNode.ITEMTYPE type)
		{
			m_eType = type;
		}

		//------------------------------------------------------------

		/// <summary>
		/// Change the type stored in TpPlineNode to the one the PE library will accept. 
		/// </summary>
		/// <param name="eType"> value to be translated</param>
		/// <returns> translated value or 1 if passed invalid value</returns>
		public int TranslateType(TpPlineNode.ITEMTYPE eType)
		{
			int wType = 1;
			switch(eType)
             {
				 case TpPlineNode.ITEMTYPE.EMPTY:		wType = 1;	break;
				 case TpPlineNode.ITEMTYPE.POB:			wType = 1;	break;
				 case TpPlineNode.ITEMTYPE.LINES:		wType = 1;	break;
				 case TpPlineNode.ITEMTYPE.ARC:			wType = 5;	break;
				 case TpPlineNode.ITEMTYPE.SPIRAL:		wType = 11;	break;
				 case TpPlineNode.ITEMTYPE.SPIRAL_IN:	wType = 1;	break;
				 case TpPlineNode.ITEMTYPE.SPIRAL_OUT:	wType = 1;	break;
				 case TpPlineNode.ITEMTYPE.COMBINING:	wType = 1;	break;
				 case TpPlineNode.ITEMTYPE.PTS:			wType = 1;	break;
				 case TpPlineNode.ITEMTYPE.VARC:		wType = 5;	break;
				 case TpPlineNode.ITEMTYPE.VERT:		wType = 3;  break;
			 }
			
			 return wType;
		}
	}
}
