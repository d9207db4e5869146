/*
 * Opens a cross-section template shape through the native engine and defines the keys and value
 * records used to cache such shapes. OpenShape looks up the template and shape ids for a slot and
 * reads the shape header. Only after that does it build a PolysegHandle, and it disposes the
 * handle if loading the geometry fails. KeyPacker folds small indices into single integers, while
 * ShapeKey and its two subclasses compare and hash field by field so that equal keys hash alike.
 * CacheEntry and DesignEntry pair a handle with the station or slope kind it was read for.
 */
using System;
using System.Runtime.CompilerServices;
using Brimeto.SCS900.Data.ProData;
using Brimeto.SCS900.Framework.Data;
namespace Brimeto.SCS900.Data.ProData;

internal partial class CrossSectionReader
{
	internal partial class PolysegHandle : IDisposable
	{
		/// <summary>
		/// One static buffer receives the header bytes for every OpenShape call instead of a new
		/// array per call, and it is passed by reference to TryGetShape.
		/// </summary>
		private static byte[] headerBuffer = new byte[81];

		/// <summary>
		/// Returns null when either native call reports a non-zero code, when the active flag is
		/// not 1, when the type is not positive, or when loading the geometry fails. shapeType is
		/// written by the header call, so a caller can read it even when null comes back.
		/// </summary>
		public static PolysegHandle OpenShape(int designIndex, int roadwayId, int side, int subIndex, int templateIndex, int slopeIndex, ref int shapeType)
		{
			int unused = 0;
			int templateId = 0;
			int shapeId = 0;
			int lastValue = 0;
			int active = 0;
			int pointCount = 0;
			double value = UndefinedValue;
			if (P3EngVcAPI.TM_GetShapeinTemplate(designIndex, roadwayId, subIndex, templateIndex, side, slopeIndex, ref value, ref value, ref value, ref templateId, ref shapeId, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused) != 0)
			{
				return null;
			}
			if (P3EngVcAPI.TM_GetShapeHeader(templateId, shapeId, ref value, ref unused, ref unused, ref shapeType, ref unused, ref unused, ref unused, ref active, ref unused, ref unused, ref unused, ref unused, ref pointCount, ref lastValue, headerBuffer) != 0)
			{
				return null;
			}
			if (active != 1 || shapeType <= 0)
			{
				return null;
			}
			PolysegHandle result = new PolysegHandle();
			if (result.TryGetShape(templateId, shapeId, ref shapeType, ref active, ref headerBuffer))
			{
				return result;
			}
			// The handle is disposed here because the caller only receives null and never sees it.
			result.Dispose();
			return null;
		}
	}

	private sealed class KeyPacker
	{
		/// <summary>
		/// Puts low in bits 0–15, the two low bits of mode in bits 16–17 and high from bit 18 up;
		/// low=5, high=2, mode=1 gives 524288 + 65536 + 5 = 589829.
		/// </summary>
		public static ulong PackThreeIndex(int low, int high, int mode)
		{
			return (ulong)((int)(ushort)(0xFFFFu & (uint)high) << 18 | (mode & 3) << 16 | (int)(ushort)(0xFFFFu & (uint)low));
		}

		/// <summary>
		/// Same layout with a second mode: modeB goes in bits 16–17, modeA in bits 18–19 and high
		/// from bit 20 up.
		/// </summary>
		public static ulong PackFourIndex(int low, int high, int modeA, int modeB)
		{
			return (ulong)((int)(ushort)(0xFFFFu & (uint)high) << 20 | (modeA & 3) << 18 | (modeB & 3) << 16 | (int)(ushort)(0xFFFFu & (uint)low));
		}

		/// <summary>
		/// low=7, mode=2 gives 2&lt;&lt;16 | 7 = 131079.
		/// </summary>
		public static uint PackTwoIndex(int low, int mode)
		{
			return (uint)((mode & 3) << 16 | (int)(ushort)(0xFFFFu & (uint)low));
		}
	}

	private class ShapeKey
	{
		private int shapeId;

		private int kind;

		private int row;

		private int column;

		private int slot;

		public int ShapeId
		{
			get
			{
				return shapeId;
			}
			private set
			{
				shapeId = value;
			}
		}

		public int Kind
		{
			get
			{
				return kind;
			}
			private set
			{
				kind = value;
			}
		}

		public int Row
		{
			get
			{
				return row;
			}
			private set
			{
				row = value;
			}
		}

		public int Column
		{
			get
			{
				return column;
			}
			private set
			{
				column = value;
			}
		}

		public int Slot
		{
			get
			{
				return slot;
			}
			private set
			{
				slot = value;
			}
		}

		public ShapeKey(int shapeId, int kind, int row, int column, int slot)
		{
			ShapeId = shapeId;
			Kind = kind;
			Row = row;
			Column = column;
			Slot = slot;
		}

		/// <summary>
		/// Compares all five fields; the derived keys extend this check with their own extra field.
		/// </summary>
		public virtual bool Equals(ShapeKey other)
		{
			if (ShapeId != other.ShapeId)
			{
				return false;
			}
			if (Kind != other.Kind)
			{
				return false;
			}
			if (Row != other.Row)
			{
				return false;
			}
			if (Column != other.Column)
			{
				return false;
			}
			return Slot == other.Slot;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				// object.Equals with a null argument yields false here, since this instance is not
				// null.
				return base.Equals(obj);
			}
			if (!(obj is ShapeKey))
			{
				return false;
			}
			return Equals(obj as ShapeKey);
		}

		/// <summary>
		/// Seeded with 37 and multiplied by 23 before each field is added, so swapping two field
		/// values usually changes the hash.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 37;
			hash = hash * 23 + ShapeId;
			hash = hash * 23 + Kind;
			hash = hash * 23 + Row;
			hash = hash * 23 + Column;
			hash = hash * 23 + Slot;
			return hash;
		}
	}

	private class CacheKey : ShapeKey
	{
		private int anchor;

		public int Anchor
		{
			get
			{
				return anchor;
			}
			private set
			{
				anchor = value;
			}
		}

		public CacheKey(int shapeId, int kind, int row, int column, int slot, int anchor)
			: base(shapeId, kind, row, column, slot)
		{
			Anchor = anchor;
		}

		/// <summary>
		/// The extra as-check makes a CacheKey unequal to any key that is not a CacheKey, even when
		/// the five base fields match.
		/// </summary>
		public override bool Equals(ShapeKey other)
		{
			if (!base.Equals(other))
			{
				return false;
			}
			CacheKey key = other as CacheKey;
			if (key == null)
			{
				return false;
			}
			return Anchor == key.Anchor;
		}

		public override int GetHashCode()
		{
			int hash = base.GetHashCode();
			hash *= 23;
			hash += Anchor;
			return hash;
		}
	}

	private class DesignKey : ShapeKey
	{
		private int headerCode;

		public int HeaderCode
		{
			get
			{
				return headerCode;
			}
			private set
			{
				headerCode = value;
			}
		}

		public DesignKey(int shapeId, int kind, int row, int column, int slot, int headerCode)
			: base(shapeId, kind, row, column, slot)
		{
			HeaderCode = headerCode;
		}

		public override bool Equals(ShapeKey other)
		{
			if (!base.Equals(other))
			{
				return false;
			}
			DesignKey key = other as DesignKey;
			if (key == null)
			{
				return false;
			}
			return HeaderCode == key.HeaderCode;
		}

		public override int GetHashCode()
		{
			int hash = base.GetHashCode();
			hash *= 23;
			hash += HeaderCode;
			return hash;
		}
	}

	private class CacheEntry
	{
		private PolysegHandle shape;

		private double station;

		public PolysegHandle Shape
		{
			get
			{
				return shape;
			}
			private set
			{
				shape = value;
			}
		}

		public double Station
		{
			get
			{
				return station;
			}
			private set
			{
				station = value;
			}
		}

		public CacheEntry(PolysegHandle shape, double station)
		{
			Shape = shape;
			Station = station;
		}
	}

	private class DesignEntry
	{
		private PolysegHandle shape;

		private int slopeKind;

		public PolysegHandle Shape
		{
			get
			{
				return shape;
			}
			private set
			{
				shape = value;
			}
		}

		public int SlopeKind
		{
			get
			{
				return slopeKind;
			}
			private set
			{
				slopeKind = value;
			}
		}

		public DesignEntry(PolysegHandle shape, int slopeKind)
		{
			Shape = shape;
			SlopeKind = slopeKind;
		}
	}
}
