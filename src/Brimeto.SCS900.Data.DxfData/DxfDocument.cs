/*
 * Wraps a DXF drawing parsed by native code as a read-only shape document. OpenDocument fills a
 * native file object through a short-lived reader. LoadShapeObjects then walks every entity,
 * adding point blocks to the store as stakeout or plain points and, when enabled, collecting arc
 * and circle names. Line iterators run over the same native object, so they need an open document.
 * Every create, edit or delete member refuses with false or null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Timers;
using Brimeto.Notelib;
using Brimeto.Notelib.Units;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Resources.Strings;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Data.DxfData
{
	public class DxfDocument : IGCDxfDocument, IGCShapeObjectDocument, IGCDocument
	{
		private string m_Filename;

		/// <summary>
		/// Created in OpenDocument and disposed and nulled in CloseDocument, so it is null before
		/// opening, after closing and after a failed read.
		/// </summary>
		private SCS900DxfUnmanaged.NativeDxfFile m_DxfDoc;

		/// <summary>
		/// Filled during LoadShapeObjects and cleared on each successful open and on close, so
		/// names from an earlier file never carry over; duplicates are kept.
		/// </summary>
		private List<string> m_ArcNames;

		private List<string> m_CircleNames;

		public GCDocumentType DocumentType => GCDocumentType.Dxf;

		public bool IsReadOnly()
		{
			return true;
		}

		public bool ShouldLoadStakeoutPoints { get; set; }

		public bool ShouldLoadArc { get; set; }

		public bool ShouldLoadCircle { get; set; }

		public DxfDocument()
		{
			// By default point blocks become stakeout points, and arcs and circles are skipped
			// unless a caller sets their flags before LoadShapeObjects.
			ShouldLoadStakeoutPoints = true;
			ShouldLoadArc = false;
			ShouldLoadCircle = false;
			m_ArcNames = new List<string>();
			m_CircleNames = new List<string>();
		}

		~DxfDocument()
		{
		}

		public bool OpenDocument(string fileName, bool readOnly)
		{
			m_DxfDoc = new SCS900DxfUnmanaged.NativeDxfFile();
			SCS900DxfUnmanaged.NativeDxfReader nativeDxfReader = null;
			try
			{
				nativeDxfReader = new SCS900DxfUnmanaged.NativeDxfReader(false);
				// A nonzero result counts as failure; CloseDocument then disposes the partly
				// filled native file, leaving m_DxfDoc null before returning false.
				if (nativeDxfReader.ReadDXF(fileName, m_DxfDoc) != 0)
				{
					CloseDocument();
					return false;
				}
				m_Filename = fileName;
				m_ArcNames.Clear();
				m_CircleNames.Clear();
			}
			finally
			{
				// The reader is disposed whether the read succeeds, fails or throws, while the
				// file object it filled stays alive.
				if (nativeDxfReader != null)
				{
					nativeDxfReader.Dispose();
				}
			}
			return true;
		}

		public bool CloseDocument()
		{
			if (m_DxfDoc != null)
			{
				m_DxfDoc.Dispose();
				m_DxfDoc = null;
			}
			m_Filename = "";
			m_ArcNames.Clear();
			m_CircleNames.Clear();
			return true;
		}

		public bool LoadShapeObjects(IShapeObjectStore store, IGCUIFactory uiFactory)
		{
			// File coordinates are taken as being in the open work order's survey unit and are
			// converted to meters below.
			SurveyUnits surveyUnits = (SurveyUnits)Framework.WorkflowArgs.OpenWOWorkflowArgs.SurveyUnit.IntValue;
			StringBuilder nameBuilder = new StringBuilder(1024);
			StringBuilder descriptionBuilder = new StringBuilder(1024);
			using SCS900DxfUnmanaged.NativeDxfObjectIterator nativeDxfObjectIterator = new SCS900DxfUnmanaged.NativeDxfObjectIterator(m_DxfDoc, false);
			nativeDxfObjectIterator.StartIterate();
			SCS900DxfUnmanaged.NativeDxfEntity nativeDxfEntity = nativeDxfObjectIterator.Iterate();
			while (nativeDxfEntity != null)
			{
				// The builders are reused across entities, so resetting their length keeps one
				// entity's text from prefixing the next.
				nameBuilder.Length = 0;
				descriptionBuilder.Length = 0;
				using SCS900DxfUnmanaged.NativeDxfLocation nativeDxfLocation = new SCS900DxfUnmanaged.NativeDxfLocation();
				// The checks run in order, so a point block is never also recorded as an arc or
				// circle, and the short-circuit skips the native arc and circle queries when their
				// flags are off.
				if (m_DxfDoc.GetDxfPointBlock(nativeDxfEntity, nameBuilder, descriptionBuilder, nativeDxfLocation))
				{
					nativeDxfLocation.GetPosition(out var x, out var y, out var z);
					NLConvert.UserUnitsToMeters(surveyUnits, ref x, ref y, ref z);
					NLLocation location = new NLLocation(x, y, z);
					if (!ShouldLoadStakeoutPoints)
					{
						DxfPoint dxfPoint = new DxfPoint(this, location, nameBuilder.ToString(), descriptionBuilder.ToString());
						store.AddPoint(dxfPoint);
					}
					else
					{
						DxfStakeoutShapePoint stakeoutPoint = new DxfStakeoutShapePoint(this, location, nameBuilder.ToString(), descriptionBuilder.ToString());
						store.AddStakeoutPoint(stakeoutPoint);
					}
				}
				else if (ShouldLoadArc && m_DxfDoc.GetDxfArcBlock(nativeDxfEntity, nameBuilder))
				{
					AddArcName(nameBuilder.ToString());
				}
				else if (ShouldLoadCircle && m_DxfDoc.GetDxfCircleBlock(nativeDxfEntity, nameBuilder))
				{
					AddCircleName(nameBuilder.ToString());
				}
				nativeDxfEntity = nativeDxfObjectIterator.Iterate();
			}
			// Runs once, after every entity has been visited.
			m_DxfDoc.StripStakeoutPoints();
			return true;
		}

		public SCS900DxfUnmanaged.NativeDxfLineIterator GetDxfLineIterator()
		{
			// Returns a new iterator over the whole native file on each call, so it needs an open
			// document.
			return new SCS900DxfUnmanaged.NativeDxfLineIterator(m_DxfDoc, true);
		}

		public SCS900DxfUnmanaged.NativeDxfLineIterator GetDxfLineIterator(double x, double y, double dSearchRadius, bool visibleOnly)
		{
			// Limits iteration to lines within dSearchRadius of (x, y), optionally only visible
			// ones.
			return new SCS900DxfUnmanaged.NativeDxfLineIterator(m_DxfDoc, x, y, dSearchRadius, visibleOnly);
		}

		public void AddArcName(string sArcName)
		{
			m_ArcNames.Add(sArcName);
		}

		public IEnumerable<string> GetArcNames()
		{
			// Returns the live list rather than a copy, so later adds or a close show through to
			// callers holding it.
			return m_ArcNames;
		}

		public void AddCircleName(string sCircleName)
		{
			m_CircleNames.Add(sCircleName);
		}

		public IEnumerable<string> GetCircleNames()
		{
			return m_CircleNames;
		}

		public object GetInternalObject()
		{
			// Returns null while no document is open.
			return m_DxfDoc;
		}

		public IGCPoint CreatePoint(NLLocation location)
		{
			return null;
		}

		public bool DeletePoint(IGCPoint point)
		{
			return false;
		}

		public bool SavePoint(IGCPoint point)
		{
			return false;
		}

		public bool SavePolyline(IGCPolyline polyline, bool bSaveHeaderOnly)
		{
			return false;
		}

		public bool AddPolyline(IGCPolyline polyline)
		{
			return false;
		}

		public IGCPolyline CreatePolyline()
		{
			return null;
		}

		public IGCLineSegment CreateLineSegment(IGCPolyline polyline, IGCPoint pt1, IGCPoint pt2, bool bSaveToFile)
		{
			return null;
		}

		public bool DeletePolyline(IGCPolyline polyline)
		{
			return false;
		}

		public bool SetAttributeValue(IGCShapeObject shapeObj, ShapeAttribute attribute, object attrObj)
		{
			return false;
		}

		public IShapeAttributeMap CreateAttributeMap(IGCShapeObject shapeObj)
		{
			return null;
		}

		public bool SetAttributeValues(IGCShapeObject shapeObj, IShapeAttributeMap attrMap)
		{
			return false;
		}

		public bool RemoveAttribute(IGCShapeObject shapeObj, ShapeAttribute attribute)
		{
			return false;
		}
	}
}
