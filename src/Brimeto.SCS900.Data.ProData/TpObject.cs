using Brimeto.Notelib;
using Brimeto.SCS900.Resources;

namespace Brimeto.SCS900.Data.ProData;

public class TpObject
{
	public const int TPOBJECT_OUTOFMEMORY = 1;

	public const int TPOBJECT_FAILEDCREATESEGMENT = 2;

	public const int TPOBJECT_FAILEDAPPEND = 3;

	public const int TPOBJECT_NOTVALIDEREC = 4;

	public const int TPOBJECT_FAILEDGETRECINFO = 5;

	public const int TPOBJECT_NEEDMOREPOINTS = 6;

	public const int TPOBJECT_FAILEDSAVEHAL = 7;

	public const int TPOBJECT_FAILEDSAVEVAL = 8;

	public const int TPOBJECT_FAILEDUPDATEHAL = 9;

	public const int TPOBJECT_FAILEDUPDATEVAL = 10;

	public const int TPOBJECT_FAILEDSETSTATION = 11;

	public const int TPOBJECT_NEEDGRADEBREAK = 12;

	protected int m_nError;

	public TpObject()
	{
		m_nError = -1;
	}

	public NLSmartString GetLastError()
	{
		return m_nError switch
		{
			1 => SCS900Strings.Lbl_OutOfMemory, 
			2 => SCS900Strings.Lbl_SegmentNotCreated, 
			3 => SCS900Strings.Lbl_NodeNotAdded, 
			4 => SCS900Strings.Lbl_NotValidRecord, 
			5 => SCS900Strings.Lbl_NoRecordInfo, 
			6 => SCS900Strings.Lbl_NeedMorePoints, 
			7 => SCS900Strings.Lbl_HorizontalAlignmentNotSaved, 
			8 => SCS900Strings.Lbl_VerticalAlignmentNotSaved, 
			9 => SCS900Strings.Lbl_HorizontalAlignmentNotUpdated, 
			10 => SCS900Strings.Lbl_VerticalAlignmentNotUpdated, 
			11 => SCS900Strings.Lbl_BeginningStationNotUpdated, 
			12 => SCS900Strings.Lbl_AlignmentMustEndWithGradeBreak, 
			_ => SCS900Strings.Lbl_UnknownError, 
		};
	}

	public int GetLastErrorCode()
	{
		return m_nError;
	}

	public void SetLastError(int iError)
	{
		m_nError = iError;
	}
}
