/*
 * Holds six primary character attributes with in-place arithmetic for building totals. CopyFrom,
 * Add and Subtract change this instance rather than returning a new one. A null source clears the
 * stats in CopyFrom but changes nothing in Add or Subtract. CreateHumanFighter builds a preset
 * through the private Create factory, and PurrEquals compares all six fields.
 */
using PurrNet.Packing;
using System;

[Serializable]
public class CharacterStats : IPurrEquatable<CharacterStats>
{
    public int str;
    public int dex;
    public int con;
    public int intelligence;
    public int wit;
    public int men;

    public void Clear()
    {
        str = 0;
        dex = 0;
        con = 0;
        intelligence = 0;
        wit = 0;
        men = 0;
    }

    /// <summary>
    /// Treats null as an all-zero source.
    /// </summary>
    public void CopyFrom(CharacterStats source)
    {
        if (source == null)
        {
            Clear();
            return;
        }

        str = source.str;
        dex = source.dex;
        con = source.con;
        intelligence = source.intelligence;
        wit = source.wit;
        men = source.men;
    }

    public void Add(CharacterStats source)
    {
        if (source == null)
        {
            return;
        }

        str += source.str;
        dex += source.dex;
        con += source.con;
        intelligence += source.intelligence;
        wit += source.wit;
        men += source.men;
    }

    /// <summary>
    /// Undoes a matching Add. For example, 40 + 5 - 5 gives 40 again.
    /// </summary>
    public void Subtract(CharacterStats source)
    {
        if (source == null)
        {
            return;
        }

        str -= source.str;
        dex -= source.dex;
        con -= source.con;
        intelligence -= source.intelligence;
        wit -= source.wit;
        men -= source.men;
    }

    public static CharacterStats CreateHumanFighter()
    {
        // Human fighter defaults: STR 40, DEX 30, CON 43, INT 21, WIT 11, MEN 25.
        return Create(40, 30, 43, 21, 11, 25);
    }

    private static CharacterStats Create(int str, int dex, int con, int intelligence, int wit, int men)
    {
        return new CharacterStats
        {
            str = str,
            dex = dex,
            con = con,
            intelligence = intelligence,
            wit = wit,
            men = men
        };
    }

    /// <summary>
    /// Compares every field, so two instances with the same six values are equal regardless of
    /// identity.
    /// </summary>
    public bool PurrEquals(CharacterStats other)
    {
        return other.str == str
            && other.dex == dex
            && other.con == con
            && other.intelligence == intelligence
            && other.wit == wit
            && other.men == men;
    }
}
