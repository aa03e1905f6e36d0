/*
 * Sums the amount of every Energy in the list; an empty list gives 0.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class EnergyList
{
    public List<Energy> list;

    public float TotalEnergy()
    {
        float total = 0;
        foreach (Energy energy in list)
        {
            total += energy.amount;
        }
        return total;
    }
}
