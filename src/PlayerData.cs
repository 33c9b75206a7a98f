/*
 * Serializable record of saved game state: floating city and player coordinates, gecko location,
 * slab and cutscene flags, time of day, indoor flag and ambient index.
 */
using UnityEngine;

[System.Serializable]
class PlayerData
{
    public float floatingcityPositionx;
    public float floatingcityPositionz;
    public float playerLocationx;
    public float playerLocationy;
    public float playerLocationz;
    public int geckoLocation;
    public bool[] slabUnlocks;
    public float timeOfDay;
    public bool[] cutsceneCompleted;
    public bool isIndoors;
    public bool gameContinue;
    public int currentAmbient;
}
