/*
 * Checks moving the panel. F8 with the rod held enters edit mode and frees the cursor, a drag that
 * starts on the title row moves the panel, and F8 again saves the position to the config and
 * relocks the cursor.
 */
using UnityEngine;
using Xunit;

public class MoveTests : GuideTest
{
    // The title row starts at (1920 - 1297, 110) = (623, 110) and is 560 wide and 42 high.
    const string DragTitle = "\nmouse down 700 120\nrun 0.1\nmouse drag 900 300\nrun 0.1\nmouse up 900 300\nrun 0.1";

    [Fact]
    public void MoveGuide_F8UnlocksTheCursorADragMovesThePanelAndF8RestoresIt()
    {
        World(OnShoreWithRod + "\nkey F8\nrun 0.1");
        Assert.True(Cursor.visible);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.Contains("My Fishing Guide  [DRAG | F8 SAVE]", host.Drawn);
        // The drag moves 200 right and 180 down, so the panel's corner goes from 623,110 to
        // 823,290.
        World(DragTitle + "\nkey F8\nrun 0.1");
        Assert.Contains("SavedPositionX = 823", ConfigText);
        Assert.Contains("SavedPositionY = 290", ConfigText);
        Assert.False(Cursor.visible);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Contains("My Fishing Guide", host.Drawn);
    }

    [Fact]
    public void MoveGuide_NeedsTheRodAndAGripOnTheTitleRow()
    {
        World("player 0 0 0\nkey F8\nrun 0.1");
        Assert.False(Cursor.visible);
        // A press at y 200 falls below the 42-high title row, which spans 110 to 152, so nothing
        // moves and the saved X stays -1.
        World("hold \"Fishing rod\"\nkey F8\nmouse down 700 200\nrun 0.1\nmouse drag 900 300\nrun 0.1\nmouse up 900 300\nrun 0.1");
        Assert.Contains("SavedPositionX = -1", ConfigText);
        // Putting the rod away ends edit mode and locks the cursor again.
        World("hold -\nrun 0.1");
        Assert.False(Cursor.visible);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void MoveGuide_ReadsTheSavedPositionBackOnTheNextLoad()
    {
        World(OnShoreWithRod + "\nkey F8\nrun 0.1" + DragTitle);
        Restart();
        // After the restart the panel starts at the saved 823,290, so 830,300 is on the title row
        // and a drag of 100,100 saves 923,390.
        World(OnShoreWithRod + "\nkey F8\nrun 0.1\nmouse down 830 300\nrun 0.1\nmouse drag 930 400\nrun 0.1\nmouse up 930 400\nrun 0.1");
        Assert.Contains("SavedPositionX = 923", ConfigText);
        Assert.Contains("SavedPositionY = 390", ConfigText);
    }
}
