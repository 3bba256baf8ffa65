/*
 * Plain data holder pairing an x value with a player number.
 */
using UnityEngine;

public class CellInfo
{
    public int x;
    public int player;
}
