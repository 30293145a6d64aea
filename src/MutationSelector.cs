using System;
using System.Collections.Generic;

/// <summary>The player's DNA, and the mutations it is spent on.</summary>
public class MutationSelector : ComponentSingleton<MutationSelector>
{
    /// <summary>The new amount, the maximum and the amount before.</summary>
    public static event Action<int, int, int> OnGainDna;
    /// <summary>A mutation that costs no DNA used, and how many times it has been used.</summary>
    public static event Action<MutationType, int> OnUseNonDnaMutation;

    public int DnaMax = 9999;
    public int Dna { get; private set; }

    private readonly Dictionary<MutationType, int> uses = new Dictionary<MutationType, int>();

    public void GainDna(int amount)
    {
        SetDna(Math.Min(Dna + amount, DnaMax));
    }

    /// <summary>Spends the cost in DNA; false when there is not enough.</summary>
    public bool UseMutation(MutationType type, int dnaCost)
    {
        if (dnaCost > Dna)
            return false;
        if (dnaCost > 0)
        {
            SetDna(Dna - dnaCost);
            return true;
        }
        int count;
        uses.TryGetValue(type, out count);
        uses[type] = ++count;
        OnUseNonDnaMutation?.Invoke(type, count);
        return true;
    }

    private void SetDna(int dna)
    {
        int previous = Dna;
        Dna = dna;
        OnGainDna?.Invoke(Dna, DnaMax, previous);
    }
}
