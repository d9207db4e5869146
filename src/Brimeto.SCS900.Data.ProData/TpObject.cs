/*
 * Base for engine objects that record their last failure as an integer code and turn that code
 * into a localized message.
 */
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

	/// <summary>
	/// Starts at -1, which no constant uses, so before any SetLastError call GetLastError returns
	/// the unknown-error label.
	/// </summary>
	protected int m_nError;

	public TpObject()
	{
		m_nError = -1;
	}

	/// <summary>
	/// Codes 1 to 12 map to their own labels; any other value, including -1 and 0, falls through to
	/// Lbl_UnknownError.
	/// </summary>
	public NLSmartString GetLastError()
	{
		return m_nError switch
		{
			TPOBJECT_OUTOFMEMORY => SCS900Strings.Lbl_OutOfMemory, 
			TPOBJECT_FAILEDCREATESEGMENT => SCS900Strings.Lbl_SegmentNotCreated, 
			TPOBJECT_FAILEDAPPEND => SCS900Strings.Lbl_NodeNotAdded, 
			TPOBJECT_NOTVALIDEREC => SCS900Strings.Lbl_NotValidRecord, 
			TPOBJECT_FAILEDGETRECINFO => SCS900Strings.Lbl_NoRecordInfo, 
			TPOBJECT_NEEDMOREPOINTS => SCS900Strings.Lbl_NeedMorePoints, 
			TPOBJECT_FAILEDSAVEHAL => SCS900Strings.Lbl_HorizontalAlignmentNotSaved, 
			TPOBJECT_FAILEDSAVEVAL => SCS900Strings.Lbl_VerticalAlignmentNotSaved, 
			TPOBJECT_FAILEDUPDATEHAL => SCS900Strings.Lbl_HorizontalAlignmentNotUpdated, 
			TPOBJECT_FAILEDUPDATEVAL => SCS900Strings.Lbl_VerticalAlignmentNotUpdated, 
			TPOBJECT_FAILEDSETSTATION => SCS900Strings.Lbl_BeginningStationNotUpdated, 
			TPOBJECT_NEEDGRADEBREAK => SCS900Strings.Lbl_AlignmentMustEndWithGradeBreak, 
			_ => SCS900Strings.Lbl_UnknownError, 
		};
	}

	public int GetLastErrorCode()
	{
		return m_nError;
	}

	/// <summary>
	/// Stores the code as given without checking its range; GetLastError decides how it reads.
	/// </summary>
	public void SetLastError(int iError)
	{
		m_nError = iError;
	}
}
