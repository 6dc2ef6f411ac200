/*
 * Holds per-level tuning values as serializable data, plus a scene component whose levels array
 * supplies them; UserData finds that component by type and sizes its save list from it.
 */
using System;
using UnityEngine;

[Serializable]
public class GameLevel
{
    public int threeStarsScore;
    public int totalCats;

    public int initialCats;
    public int minCats;
    public int maxCats;
    public float catChance;
    public float sameBelowChance;

    public int entityTypes;
    public float[] superEntityChances;

    public int moves;
    public bool canHaveCatOnOdge;
    public int maxBlocks;
    public float blockChance;

    public int maxSuperBlocks;
    public float superBlockChance;
}

public class GameData : MonoBehaviour
{
    public GameLevel[] levels;

}
