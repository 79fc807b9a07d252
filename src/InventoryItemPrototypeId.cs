/// <summary>
/// Ids for inventory item prototypes stored in one byte, with None as zero so a cleared value means
/// no item; also item categories and an empty prop id enum.
/// </summary>
public enum InventoryItemPrototypeId : byte
{
    None = 0,
    Obtainium,
    Platform,
    Congealer,
    Loom,
    BioVat,
    Cauldron,
    Reducer,
    NanitePress,
    VendingMachine,
    LightUnit,
    GreenSlate,
    Socket,
    OverrideModule,
    HackSpike,
    PowerCell,
    CapacityBottle,
    DisintegratorCharge,
    PlasmaCell,
    Substrate,
    EndGoalSink,
    Recycler,
    Refinery,
    Consolidator,
}

public enum InventoryItemCategory
{
    SpecialBuilding,
    Building,
    UpgradeSlate,
}

public enum PropPrototypeId
{
}
