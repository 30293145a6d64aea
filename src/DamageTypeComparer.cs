/*
 * Compares DamageType values with == and hashes each by its integer value, through one shared
 * instance made on first use.
 */
using System.Collections.Generic;

public class DamageTypeComparer : IEqualityComparer<DamageType>
{
    private static DamageTypeComparer instance;

    public static DamageTypeComparer Instance
    {
        get { return instance ?? (instance = new DamageTypeComparer()); }
    }

    public bool Equals(DamageType x, DamageType y)
    {
        return x == y;
    }

    public int GetHashCode(DamageType type)
    {
        return (int)type;
    }
}
