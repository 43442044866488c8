/*
 * Serializable pair of integers named colum and row with no behavior.
 */
using System;

[Serializable]
public class Inventory
{
    public int colum, row;
}
