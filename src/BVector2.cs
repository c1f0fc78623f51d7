/*
 * A byte-sized 2D grid coordinate. Each axis holds 0 to 255, and any construction outside that
 * range yields zeroed axes flagged as overflow. Arithmetic operators build their results through
 * the range-checking constructor, so a sum or difference that leaves the range carries the flag.
 * The implicit conversions map y to the world z axis for Vector3, and they truncate floats toward
 * zero.
 */
using UnityEngine;

public struct BVector2
{
	public byte x, y;
	private bool _over;

	public BVector2(int x, int y)
	{
		_over = false;
		this.x = this.y = 0;
		// Either axis out of range flags overflow and leaves both axes at 0. For example, (300, 5)
		// gives x 0, y 0, overflow true.
		if (x < 0 || 255 < x || y < 0 || 255 < y) {
			_over = true;	
		} else {
			this.x = (byte)x;
			this.y = (byte)y;
		}
	}

	public bool overflow { get { return _over; } }
	public static BVector2 zero { get { return new BVector2(0, 0); } }
	public static BVector2 over { get { return new BVector2(-1, -1); } }

	override public bool Equals(object obj)
	{
		if (obj == null) { return false; }
		if (obj is BVector2) {
			BVector2 v = (BVector2)obj;
			// The flag takes part in equality, so zero and over differ even though both have x and
			// y of 0.
			return (v.x == x && v.y == y && overflow == v.overflow);
		} else {
			return false;
		}
	}

	override public int GetHashCode()
	{
		// x fills the high byte and y the low byte, and 65536 is added for overflow, so distinct
		// values never share a hash.
		return (x * 256 + y) + (65536 * (overflow ? 1 : 0));
	}

	public override string ToString()
	{
		return "x: " + x + ", y:" + y;
	}

	public static bool operator ==(BVector2 v1, BVector2 v2)
	{
		return v1.x == v2.x && v1.y == v2.y && v1.overflow == v2.overflow;
	}

	public static bool operator !=(BVector2 v1, BVector2 v2)
	{
		return !(v1 == v2);
	}

	public static BVector2 operator +(BVector2 v1, BVector2 v2)
	{
		// The operands are read as bytes, so an overflowed input adds 0 on each axis.
		return new BVector2(v1.x + v2.x, v1.y + v2.y);
	}

	public static BVector2 operator +(BVector2 v1, Vector2 v2)
	{
		return new BVector2(v1.x + (int)v2.x, v1.y + (int)v2.y);
	}

	public static BVector2 operator -(BVector2 v1, BVector2 v2)
	{
		return new BVector2(v1.x - v2.x, v1.y - v2.y);
	}

	public static BVector2 operator -(BVector2 v1, Vector2 v2)
	{
		return new BVector2(v1.x - (int)v2.x, v1.y - (int)v2.y);
	}

	public static BVector2 operator *(BVector2 v1, float b)
	{
		return new BVector2(Mathf.RoundToInt(v1.x * b), Mathf.RoundToInt(v1.y * b));
	}

	public static BVector2 operator /(BVector2 v1, float b)
	{
		if (b == 0) {
			// Dividing by zero returns zero without the overflow flag.
			return BVector2.zero;	// 0除算防止
		}
		return new BVector2(Mathf.RoundToInt(v1.x / b), Mathf.RoundToInt(v1.y / b));
	}

	public static implicit operator Vector2(BVector2 vec)
	{
		return new Vector2(vec.x, vec.y);
	}

	public static implicit operator Vector3(BVector2 vec)
	{
		return new Vector3(vec.x, 0, vec.y);
	}

	public static implicit operator BVector2(Vector2 vec)
	{
		return new BVector2((int)vec.x, (int)vec.y);
	}

	public static implicit operator BVector2(Vector3 vec)
	{
		return new BVector2((int)vec.x, (int)vec.z);
	}
}
