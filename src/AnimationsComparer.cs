/*
 * Equality comparer for the Animations enum that compares with == and hashes by the integer value.
 * Instance creates one shared comparer on first use.
 */
using System.Collections.Generic;

public class AnimationsComparer : IEqualityComparer<Animations>
{
	#region Static Fields
	private static AnimationsComparer instance;
	#endregion

	#region Properties
	public static AnimationsComparer Instance
	{
		get { return instance ?? (instance = new AnimationsComparer()); }
	}
	#endregion
	
	#region IEqualityComparer

	public bool Equals(Animations x, Animations y)
	{
		return x == y;
	}

	public int GetHashCode(Animations type)
	{
		return (int)type;
	}

	#endregion

}
