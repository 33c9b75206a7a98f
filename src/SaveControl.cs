using System.IO;
using UnityEngine;

/// <summary>
/// Holds the save state for the scene. Awake makes it the shared instance and loads the save, so
/// every Start sees it; Save writes a PlayerData file and Load reads it back.
/// </summary>
public class SaveControl : MonoBehaviour
{
    public static SaveControl control;

    public Vector3 floatingcityPosition;
    public Vector3 playerPosition;
    public int geckoLocation;
    public bool[] slabUnlocks = new bool[7];
    public float timeOfDay;
    public bool[] cutsceneCompleted = new bool[4];
    public bool isIndoors;
    public bool gameContinue;
    public int currentAmbient;
    // Scene objects, indexed like slabUnlocks; not saved.
    public GameObject[] slabList;

    string SavePath
    {
        get { return Path.Combine(Application.persistentDataPath, "playerInfo.json"); }
    }

    void Awake()
    {
        control = this;
        Load();
    }

    public void Save(bool quit)
    {
        PlayerData data = new PlayerData();
        // Only the city's x and z are stored; its height stays as the scene places it.
        data.floatingcityPositionx = floatingcityPosition.x;
        data.floatingcityPositionz = floatingcityPosition.z;
        data.playerLocationx = playerPosition.x;
        data.playerLocationy = playerPosition.y;
        data.playerLocationz = playerPosition.z;
        data.geckoLocation = geckoLocation;
        data.slabUnlocks = slabUnlocks;
        data.timeOfDay = timeOfDay;
        data.cutsceneCompleted = cutsceneCompleted;
        data.isIndoors = isIndoors;
        data.gameContinue = gameContinue;
        data.currentAmbient = currentAmbient;
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(SavePath, JsonUtility.ToJson(data));
    }

    /// <summary>
    /// Without a save file the fields keep their values.
    /// </summary>
    public void Load()
    {
        if (!File.Exists(SavePath))
        {
            return;
        }
        PlayerData data = JsonUtility.FromJson<PlayerData>(File.ReadAllText(SavePath));
        floatingcityPosition = new Vector3(data.floatingcityPositionx, floatingcityPosition.y, data.floatingcityPositionz);
        playerPosition = new Vector3(data.playerLocationx, data.playerLocationy, data.playerLocationz);
        geckoLocation = data.geckoLocation;
        slabUnlocks = data.slabUnlocks;
        timeOfDay = data.timeOfDay;
        cutsceneCompleted = data.cutsceneCompleted;
        isIndoors = data.isIndoors;
        gameContinue = data.gameContinue;
        currentAmbient = data.currentAmbient;
    }
}
