/*
 * Checks that open game windows hide the guide and that edit mode draws it anyway.
 */
using Xunit;

public class WindowTests : GuideTest
{
    [Fact]
    public void OpenWindows_HideTheGuide()
    {
        World(OnShoreWithRod + "\nrun 0.1");
        // Each window is closed before the next one opens, so every window is checked on its own.
        foreach (string window in new[] { "InventoryGui", "Menu", "StoreGui", "TextInput" })
        {
            World("window " + window + " open\nrun 0.1");
            Assert.Empty(host.Drawn);
            World("window " + window + " closed\nrun 0.1");
            Assert.Contains("My Fishing Guide", host.Drawn);
        }
    }

    [Fact]
    public void EditMode_StillDrawsWhileAWindowIsOpen()
    {
        World(OnShoreWithRod + "\nwindow Menu open\nkey F8\nrun 0.1");
        Assert.Contains("My Fishing Guide  [DRAG | F8 SAVE]", host.Drawn);
    }
}
