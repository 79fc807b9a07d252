/*
 * Checks item prototypes and the tooltips built from them. A tooltip is read back as the text of
 * its children, each cast to Label. Lines seen are a heading, a research requirement while that
 * research is locked, a cost, and a description; the flags and the item's own data decide which
 * appear.
 */
using System;
using System.Linq;
using UnityEngine.UIElements;
using Xunit;

public class InventoryItemPrototypesTests
{
    /// <summary>
    /// xUnit creates this class anew for each test, so Awake runs before every test and sets
    /// SystemHolder.instance, its world and the catalogues the tooltips read.
    /// </summary>
    public InventoryItemPrototypesTests() => new SystemHolder().Awake();

    static TooltipElement tooltip(InventoryItemPrototypeId id, bool includeRecipe, bool includeMod, bool includeDescription)
    {
        var tooltip = new TooltipElement();
        InventoryItemPrototypes.instance.addItemTooltip(tooltip, id, includeRecipe, includeMod, includeDescription);
        return tooltip;
    }

    /// <summary>
    /// Throws InvalidCastException if the tooltip holds a child that is not a Label.
    /// </summary>
    static string[] texts(VisualElement tooltip) => Enumerable.Range(0, tooltip.childCount).Select(i => ((Label)tooltip.ElementAt(i)).text).ToArray();

    [Fact]
    public void tooltipAsksForTheResearchUntilItIsUnlocked()
    {
        var locked = tooltip(InventoryItemPrototypeId.Platform, true, true, true);
        Assert.Equal(new[] { "Platform x5", "Requires research Platforms", "Costs 1 Obtainium" }, texts(locked));
        // The heading is named heading and styled hudtext-large; the locked-research line is
        // styled both hudtext and incorrect.
        Assert.Equal("heading", locked.ElementAt(0).name);
        Assert.True(locked.ElementAt(0).ClassListContains("hudtext-large"));
        Assert.True(locked.ElementAt(1).ClassListContains("hudtext") && locked.ElementAt(1).ClassListContains("incorrect"));

        // Unlocking Platforms drops only the requirement line, while the heading and cost stay.
        SystemHolder.instance.world.data.researchData.unlocked.Add(ResearchId.Platforms);
        Assert.Equal(new[] { "Platform x5", "Costs 1 Obtainium" }, texts(tooltip(InventoryItemPrototypeId.Platform, true, true, true)));
    }

    [Fact]
    public void tooltipLeavesOutWhatTheItemLacksOrTheCallerDeclines()
    {
        // Even with every flag set, GreenSlate is expected to give just its heading.
        Assert.Equal(new[] { "Green upgrade slate" }, texts(tooltip(InventoryItemPrototypeId.GreenSlate, true, true, true)));
        // With all flags off, Obtainium shows only its name; setting the description flag alone
        // adds the description line.
        Assert.Equal(new[] { "Obtainium" }, texts(tooltip(InventoryItemPrototypeId.Obtainium, false, false, false)));
        Assert.Equal(new[] { "Obtainium", "The most useful material in the universe. Made of everything you can get." },
            texts(tooltip(InventoryItemPrototypeId.Obtainium, false, false, true)));
    }

    [Fact]
    public void everyItemButNoneHasAPrototype()
    {
        var items = new InventoryItemPrototypes();
        // Indexing with None gives null, and every other id maps to an entry whose id matches it.
        Assert.Null(items[InventoryItemPrototypeId.None]);
        foreach (InventoryItemPrototypeId id in Enum.GetValues(typeof(InventoryItemPrototypeId)))
            if (id != InventoryItemPrototypeId.None)
                Assert.Equal(id, items[id].id);
    }
}
