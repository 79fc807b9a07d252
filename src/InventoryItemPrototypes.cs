/*
 * Holds the definitions of inventory items in one array indexed by InventoryItemPrototypeId, and
 * builds tooltips from them. Each entry is put together with the private fluent Builder, which
 * sets fields on one prototype and hands that same object back from build. The constructor places
 * each entry in the slot of its id, asserts that there are no duplicates, and asserts that every
 * defined id except 0 has an entry, so the None slot stays null. addItemTooltip reads through the
 * static instance field rather than through this, so that field must be assigned before it is
 * called. It also reads research state from SystemHolder's world.
 */
using UnityEngine.UIElements;

public class ItemRecipePrototype
{
    /// <summary>
    /// Price in Obtainium, shown in the tooltip as "Costs N Obtainium".
    /// </summary>
    public int cost;

    /// <summary>
    /// Base is the default, and the tooltip treats it as needing no research, so recipes without
    /// requiredResearch never show a research line.
    /// </summary>
    public ResearchId requiredResearch = ResearchId.Base;
}

public class InventoryItemPrototype
{
    public InventoryItemPrototypeId id;
    public InventoryItemCategory category;
    public string name;
    /// <summary>
    /// The empty string means no description; the tooltip skips this line when it is "".
    /// </summary>
    public string description = "";
    /// <summary>
    /// The tooltip appends " xN" to the name only when this is above 1.
    /// </summary>
    public int stackMod = 1;
    /// <summary>
    /// Null means no recipe, and then the tooltip shows neither a cost nor a research line.
    /// </summary>
    public ItemRecipePrototype recipe = null;
    public PropPrototypeId placedBuildingId; // for building things
}

public class InventoryItemPrototypes
{
    /// <summary>
    /// Each Builder wraps exactly one prototype. The setters change it in place and return the
    /// Builder so calls can chain.
    /// </summary>
    private class Builder
    {
        private InventoryItemPrototype prototype = new InventoryItemPrototype();

        public Builder(InventoryItemPrototypeId id, InventoryItemCategory category, string name) {
            prototype.id = id;
            prototype.category = category;
            prototype.name = name;
        }

        public Builder stackMod(int stackMod) {
            prototype.stackMod = stackMod;
            return this;
        }

        public Builder recipe(ItemRecipePrototype recipe) {
            prototype.recipe = recipe;
            return this;
        }

        public Builder description(string description) {
            prototype.description = description;
            return this;
        }

        /// <summary>
        /// Returns the wrapped object itself, so any later setter call on the same Builder would
        /// still change the built prototype.
        /// </summary>
        public InventoryItemPrototype build() { return prototype; }
    }

    public static InventoryItemPrototypes instance;

    private readonly InventoryItemPrototype[] itemPrototypes;

    /// <summary>
    /// Indexes directly by enum value, so None, at index 0, gives null.
    /// </summary>
    public InventoryItemPrototype this[InventoryItemPrototypeId id] => itemPrototypes[(int)id];

    public InventoryItemPrototypes() {
        var _itemPrototypes = new InventoryItemPrototype[] {
            // None doesn't have a prototype.
            new Builder(InventoryItemPrototypeId.Obtainium, InventoryItemCategory.SpecialBuilding, "Obtainium")
                .description("The most useful material in the universe. Made of everything you can get.")
                .stackMod(5)
                .recipe(new ItemRecipePrototype() { cost = 1, requiredResearch = ResearchId.Pipes})
                .build(),
            new Builder(InventoryItemPrototypeId.Platform, InventoryItemCategory.SpecialBuilding, "Platform")
                .stackMod(5)
                .recipe(new ItemRecipePrototype(){ cost = 1, requiredResearch = ResearchId.Platforms})
                .build(),

            // stuff you can remove/add from a research base
            new Builder(InventoryItemPrototypeId.Congealer, InventoryItemCategory.Building, "Congealer")
                .description("Produces Chunks.")
                .recipe(new ItemRecipePrototype(){cost = 500, requiredResearch = ResearchId.OrganicsProcessing}).build(),
            new Builder(InventoryItemPrototypeId.Loom, InventoryItemCategory.Building, "Loom")
                .description("Produces Filament.")
                .recipe(new ItemRecipePrototype(){cost = 500, requiredResearch = ResearchId.OrganicsProcessing})
                .build(),
            new Builder(InventoryItemPrototypeId.BioVat, InventoryItemCategory.Building, "BioVat")
                .description("Produces Sludge.")
                .recipe(new ItemRecipePrototype(){cost = 400})
                .build(),
            new Builder(InventoryItemPrototypeId.Cauldron, InventoryItemCategory.Building, "Cauldron")
                .description("Produces Endo and Exo.")
                .recipe(new ItemRecipePrototype(){cost = 250})
                .build(),
            new Builder(InventoryItemPrototypeId.Reducer, InventoryItemCategory.Building, "Reducer")
                .description("Produces Gel.")
                .recipe(new ItemRecipePrototype(){cost = 500, requiredResearch = ResearchId.OrganicsProcessing})
                .build(),
            new Builder(InventoryItemPrototypeId.NanitePress, InventoryItemCategory.Building, "NanitePress")
                .description("Produces Nanites.")
                .recipe(new ItemRecipePrototype(){cost = 500, requiredResearch = ResearchId.Nanites})
                .build(),
            new Builder(InventoryItemPrototypeId.VendingMachine, InventoryItemCategory.Building, "Vending machine")
                .description("Produces various items from Obtainium.")
                .recipe(new ItemRecipePrototype(){cost = 500})
                .build(),
            new Builder(InventoryItemPrototypeId.LightUnit, InventoryItemCategory.Building, "Light Unit")
                .description("A placeable and self powered emergency lighting solution.")
                .recipe(new ItemRecipePrototype(){cost = 5, requiredResearch = ResearchId.Lights})
                .build(),

            // item slates
            new Builder(InventoryItemPrototypeId.GreenSlate, InventoryItemCategory.UpgradeSlate, "Green upgrade slate")
                .build(),
            new Builder(InventoryItemPrototypeId.Socket, InventoryItemCategory.UpgradeSlate, "Fluid Socket")
                .description("Gives access to the fluid inside.")
                .recipe(new ItemRecipePrototype(){cost = 100, requiredResearch = ResearchId.WorkshopAccess})
                .build(),
            new Builder(InventoryItemPrototypeId.OverrideModule, InventoryItemCategory.UpgradeSlate, "Override Module")
                .description("A hacking tool for opening high security things.")
                .recipe(new ItemRecipePrototype(){cost = 100, requiredResearch = ResearchId.OverrideModules})
                .build(),
            new Builder(InventoryItemPrototypeId.HackSpike, InventoryItemCategory.UpgradeSlate, "Hack Spike")
                .description("A simple hacking tool for opening locked things.")
                .recipe(new ItemRecipePrototype(){cost = 60, requiredResearch = ResearchId.HackSpikes})
                .build(),
            new Builder(InventoryItemPrototypeId.PowerCell, InventoryItemCategory.UpgradeSlate, "Power Cell")
                .description("Used to upgrade machines.")
                .recipe(new ItemRecipePrototype(){cost = 100, requiredResearch = ResearchId.PowerCellManufacture})
                .build(),
            new Builder(InventoryItemPrototypeId.CapacityBottle, InventoryItemCategory.UpgradeSlate, "Capacity bottle")
                .build(),
            new Builder(InventoryItemPrototypeId.DisintegratorCharge, InventoryItemCategory.SpecialBuilding, "Disintegrator Charge")
                .description("Packaged nanites which can recycle objects made of Obtainium instantly.")
                .recipe(new ItemRecipePrototype(){cost = 10, requiredResearch = ResearchId.DisintegrationTool})
                .build(),
            new Builder(InventoryItemPrototypeId.PlasmaCell, InventoryItemCategory.UpgradeSlate, "Plasma Cell")
                .build(),
            new Builder(InventoryItemPrototypeId.Substrate, InventoryItemCategory.UpgradeSlate, "Tech Substrate")
                .description("A crystalline structure that serves as both Processor and Memory for modern computing.")
                .build(),

            // other one use items the player can use for crafting
            new Builder(InventoryItemPrototypeId.EndGoalSink, InventoryItemCategory.SpecialBuilding, "Overclocker")
                .description("Speeds up various ship systems when placed nearby.")
                .recipe(new ItemRecipePrototype(){cost = 50})
                .build(),
            new Builder(InventoryItemPrototypeId.Recycler, InventoryItemCategory.SpecialBuilding, "Recycler")
                .description("Converts Scrap into Obtainium.")
                .recipe(new ItemRecipePrototype(){cost = 100})
                .build(),
            new Builder(InventoryItemPrototypeId.Refinery, InventoryItemCategory.SpecialBuilding, "Refinery")
                .description("Refines Aether into Matter and Flux.")
                .recipe(new ItemRecipePrototype(){cost = 300})
                .build(),
            new Builder(InventoryItemPrototypeId.Consolidator, InventoryItemCategory.SpecialBuilding, "Consolidator")
                .description("Collects Fixfoam and turns it into Scrap.")
                .recipe(new ItemRecipePrototype(){cost = 150, requiredResearch = ResearchId.FixFoamHarvesting})
                .build(),
        };
        // The table has a fixed 0x19 slots, so every item id stored here must be below that value
        // or the store below goes out of range.
        const int length = 0x19;
        itemPrototypes = new InventoryItemPrototype[length];
        foreach(var i in _itemPrototypes) {
            // A second prototype with the same id would trip this assert.
            SUtil.ReleaseAssert(itemPrototypes[(int)i.id] == null, "");
            itemPrototypes[(int)i.id] = i;
        }
        for(byte i = 0; i < length; ++i) {
            if(!System.Enum.IsDefined(typeof(InventoryItemPrototypeId), i))
                continue; // not a valid enum value, likely missing ID sequentially for whatever reason
            // Slot 0 is None, which the list above leaves empty on purpose, so it is exempt from
            // the completeness check.
            if(i == 0)
                continue; // empty slot has no recipe so its intentional
            SUtil.ReleaseAssert(itemPrototypes[i] != null, "");
        }
    }

    /// <summary>
    /// Adds the heading, then an optional unmet-research line, then an optional cost line, then an
    /// optional description, in that order. Item data comes from the static instance.
    /// </summary>
    public void addItemTooltip(TooltipElement tooltip, InventoryItemPrototypeId itemId, bool includeRecipe = false, bool includeMod = false, bool includeDescription = true) {
        // builds the tooltip for a vanilla inventory item, allows you to optionally add things to it
        var iip = instance[itemId];
        string name = iip.name;
        // For example, Obtainium with includeMod set is titled "Obtainium x5". Items with stackMod
        // 1 never get a suffix.
        if(iip.stackMod > 1 && includeMod)
            name += $" x{iip.stackMod}";
        var header = new Label { name = "heading", text = name };
        header.AddToClassList("hudtext-large");
        tooltip.Add(header);

        // All four conditions must hold: a recipe exists, it needs research other than Base,
        // includeRecipe is set, and that research is still locked. Only then is the red
        // "incorrect" requirement line added.
        if(iip.recipe != null && iip.recipe.requiredResearch != ResearchId.Base && includeRecipe && !SystemHolder.instance.world.data.researchData.getUnlocked(iip.recipe.requiredResearch)) {
            var line1 = new Label { name = "description", text = $"Requires research {iip.recipe.requiredResearch}" };
            line1.AddToClassList("hudtext");
            line1.AddToClassList("incorrect");
            tooltip.Add(line1);
        }

        // The cost line appears whenever a recipe exists and includeRecipe is set, even if the
        // research line above was also shown.
        if(iip.recipe != null && includeRecipe) {
            var line1 = new Label { name = "description", text = $"Costs {iip.recipe.cost} Obtainium" };
            line1.AddToClassList("hudtext");
            tooltip.Add(line1);
        }
        if(iip.description != "" && includeDescription) {
            var line1 = new Label { name = "description", text = iip.description };
            line1.AddToClassList("hudtext");
            tooltip.Add(line1);
        }
    }
}
