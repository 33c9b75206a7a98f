/*
 * Round-trips SaveControl's fields through its file. One test saves from the live scene and loads
 * into a separate, inactive SaveControl. The other loads in a fresh save folder where nothing has
 * been written and expects its fields untouched.
 */
using UnityEngine;
using Xunit;

public class SaveTests : SceneTest
{
    [Fact]
    public void J4_SaveThenLoadInAFreshObjectGivesBackEveryField()
    {
        Launch();
        Save.floatingcityPosition = new Vector3(7, 300, 9);
        Save.playerPosition = new Vector3(1, 2, 3);
        Save.geckoLocation = 2;
        Save.slabUnlocks = new[] { true, false, true, false, false, false, true };
        Save.timeOfDay = 0.45f;
        Save.cutsceneCompleted = new[] { true, true, false, false };
        Save.isIndoors = true;
        Save.gameContinue = true;
        Save.currentAmbient = 5;
        Save.Save(false);

        var fresh = new GameObject("Fresh");
        fresh.SetActive(false);
        var loaded = fresh.AddComponent<SaveControl>();
        // The floating city keeps the loading object's height while x and z come from the file:
        // saving (7, 300, 9) and loading over (0, 123, 0) gives (7, 123, 9).
        loaded.floatingcityPosition = new Vector3(0, 123, 0);
        loaded.Load();

        Assert.Equal(new Vector3(7, 123, 9), loaded.floatingcityPosition);
        Assert.Equal(new Vector3(1, 2, 3), loaded.playerPosition);
        Assert.Equal(2, loaded.geckoLocation);
        Assert.Equal(new[] { true, false, true, false, false, false, true }, loaded.slabUnlocks);
        Assert.Equal(0.45f, loaded.timeOfDay);
        Assert.Equal(new[] { true, true, false, false }, loaded.cutsceneCompleted);
        Assert.True(loaded.isIndoors);
        Assert.True(loaded.gameContinue);
        Assert.Equal(5, loaded.currentAmbient);
    }

    [Fact]
    public void LoadWithoutAFileKeepsTheFields()
    {
        Launch();
        Save.geckoLocation = 3;
        Save.playerPosition = new Vector3(4, 5, 6);
        Save.Load();
        Assert.Equal(3, Save.geckoLocation);
        Assert.Equal(new Vector3(4, 5, 6), Save.playerPosition);
    }
}
