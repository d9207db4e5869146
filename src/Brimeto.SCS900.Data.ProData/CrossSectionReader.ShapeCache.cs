using System;
using System.Runtime.CompilerServices;
using Brimeto.SCS900.Data.ProData;
using Brimeto.SCS900.Framework.Data;
namespace Brimeto.SCS900.Data.ProData;

internal partial class CrossSectionReader
{
	internal partial class PolysegHandle : IDisposable
	{
		private static byte[] headerBuffer = new byte[81];

		public static PolysegHandle OpenShape(int templateId, int shapeId, int kind, int row, int column, int slot, ref int count)
		{
			int unused = 0;
			int shapeHandle = 0;
			int shapeIndex = 0;
			int flags = 0;
			int type = 0;
			int id = 0;
			double value = -9.99E+27;
			if (P3EngVcAPI.TM_GetShapeinTemplate(templateId, shapeId, row, column, kind, slot, ref value, ref value, ref value, ref shapeHandle, ref shapeIndex, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused) != 0)
			{
				return null;
			}
			if (P3EngVcAPI.TM_GetShapeHeader(shapeHandle, shapeIndex, ref value, ref unused, ref unused, ref count, ref unused, ref unused, ref unused, ref type, ref unused, ref unused, ref unused, ref unused, ref id, ref flags, headerBuffer) != 0)
			{
				return null;
			}
			if (type != 1 || count <= 0)
			{
				return null;
			}
			PolysegHandle result = new PolysegHandle();
			if (result.TryGetShape(shapeHandle, shapeIndex, ref count, ref type, ref headerBuffer))
			{
				return result;
			}
			result.Dispose();
			return null;
		}
	}

	private sealed class KeyPacker
	{
		public static ulong PackThreeIndex(int low, int high, int mode)
		{
			return (ulong)((int)(ushort)(0xFFFFu & (uint)high) << 18 | (mode & 3) << 16 | (int)(ushort)(0xFFFFu & (uint)low));
		}

		public static ulong PackFourIndex(int low, int high, int modeA, int modeB)
		{
			return (ulong)((int)(ushort)(0xFFFFu & (uint)high) << 20 | (modeA & 3) << 18 | (modeB & 3) << 16 | (int)(ushort)(0xFFFFu & (uint)low));
		}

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
				return base.Equals(obj);
			}
			if (!(obj is ShapeKey))
			{
				return false;
			}
			return Equals(obj as ShapeKey);
		}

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

		private double length;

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

		public double Length
		{
			get
			{
				return length;
			}
			private set
			{
				length = value;
			}
		}

		public CacheEntry(PolysegHandle shape, double length)
		{
			Shape = shape;
			Length = length;
		}
	}

	private class DesignEntry
	{
		private PolysegHandle shape;

		private int index;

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

		public int Index
		{
			get
			{
				return index;
			}
			private set
			{
				index = value;
			}
		}

		public DesignEntry(PolysegHandle shape, int index)
		{
			Shape = shape;
			Index = index;
		}
	}
}
