/*
 * Checks the fluid catalogue built by the FluidPrototypes constructor: an entry's name and
 * colours, and a sprite for every id. The second test moves one icon file aside, expects the
 * constructor to throw naming that icon, and moves the file back in finally so later tests still
 * load it.
 */
using System;
using System.IO;
using Xunit;

public class FluidPrototypesTests
{
    [Fact]
    public void everyFluidHasItsNameColoursAndIcon()
    {
        var fluids = new FluidPrototypes();
        var organics = fluids[FluidPrototypeId.Organics];
        Assert.Equal("organics", organics.englishName);
        Assert.Equal(new Vec3f(0.8f, 0.165f, 0.843f), organics.color);
        Assert.Equal(organics.color, organics.pipeViewColor);
        // Organics shows its own colour in pipe view, while None gets a fixed grey there.
        Assert.Equal(new Vec3f(0.7f, 0.7f, 0.7f), fluids[FluidPrototypeId.None].pipeViewColor);
        foreach (FluidPrototypeId id in Enum.GetValues(typeof(FluidPrototypeId)))
            Assert.NotNull(fluids[id].sprite);
    }

    [Fact]
    public void aMissingIconStopsTheCatalogue()
    {
        var icon = Path.Combine(AppContext.BaseDirectory, "Resources", "Sprites", "icon-mercuryforcefield.png");
        File.Move(icon, icon + ".away");
        try
        {
            var e = Assert.Throws<Exception>(() => new FluidPrototypes());
            Assert.Equal("Can't find icon-mercuryforcefield", e.Message);
        }
        finally
        {
            File.Move(icon + ".away", icon);
        }
    }
}
