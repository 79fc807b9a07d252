/*
 * Research topics and the set of topics unlocked; a topic counts as unlocked only while it is in
 * the set.
 */
using System.Collections.Generic;

public enum ResearchId
{
    Base,
    Pipes,
    Platforms,
    OrganicsProcessing,
    Nanites,
    Lights,
    WorkshopAccess,
    OverrideModules,
    HackSpikes,
    PowerCellManufacture,
    DisintegrationTool,
    FixFoamHarvesting,
}

public class ResearchData
{
    public HashSet<ResearchId> unlocked = new HashSet<ResearchId>();

    public bool getUnlocked(ResearchId id) => unlocked.Contains(id);
}
