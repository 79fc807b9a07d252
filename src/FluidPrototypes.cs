/*
 * Builds one lookup table of fluid definitions, indexed by the numeric value of FluidPrototypeId.
 * Each FluidPrototype takes its lowercase name and icon path from its id and loads that sprite
 * from Resources as it is constructed, so building the table fails a release assert if any icon is
 * missing. The table constructor puts each entry in the slot of its id and asserts that no slot is
 * filled twice and that every defined id has an entry. The static instance field is the shared
 * handle, and this constructor does not assign it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class FluidPrototype
{
    public FluidPrototypeId id;
    public string englishName;
    public Vec3f color;
    public Vec3f pipeViewColor;
    public Sprite sprite;

    /// <summary>
    /// pipeViewColor is optional and falls back to color, so most fluids look the same in both
    /// views.
    /// </summary>
    public FluidPrototype(FluidPrototypeId id, Vec3f color, Vec3f? pipeViewColor = null) {
        this.id = id;
        // The name is just the lowercased enum name, so it matches the icon suffix built on the
        // next lines.
        this.englishName = id.ToString().ToLower();
        this.color = color;
        this.pipeViewColor = pipeViewColor.HasValue ? pipeViewColor.Value : color;
        // The sprite path comes from the lowercased id, so FluidPrototypeId.ChocoGrass loads
        // "Sprites/icon-chocograss".
        this.sprite = Resources.Load<Sprite>("Sprites/icon-" + this.id.ToString().ToLower());
        SUtil.ReleaseAssert(this.sprite != null, "Can't find icon-" + this.id.ToString().ToLower());
    }
}

public class FluidPrototypes
{
    public static FluidPrototypes instance;

    private readonly FluidPrototype[] fluidPrototypes;

    /// <summary>
    /// Indexes straight by the enum's integer value with no bounds or null check.
    /// </summary>
    public FluidPrototype this[FluidPrototypeId id] => fluidPrototypes[(int)id];

    public FluidPrototypes() {
        var _fluidPrototypes = new FluidPrototype[] {
            new FluidPrototype(FluidPrototypeId.None,               new Vec3f(0.0f, 0.0f, 0.0f), new Vec3f(0.7f, 0.7f, 0.7f)),
            new FluidPrototype(FluidPrototypeId.Aether,             new Vec3f(1.0f, 1.0f, 1.0f)),
            new FluidPrototype(FluidPrototypeId.Flux,               new Vec3f(1.0f, 1.0f, 1.0f)),
            new FluidPrototype(FluidPrototypeId.Matter,             new Vec3f(1.0f, 1.0f, 1.0f)),
            new FluidPrototype(FluidPrototypeId.Organics,           new Vec3f(0.8f, 0.165f, 0.843f)),
            new FluidPrototype(FluidPrototypeId.Gearants,           new Vec3f(1.0f, 1.0f, 1.0f)),
            new FluidPrototype(FluidPrototypeId.Alcahest,           new Vec3f(1.0f, 1.0f, 1.0f)),
            new FluidPrototype(FluidPrototypeId.MercuryForceField,  new Vec3f(0.153f, 0.831f, 0.737f)),
            new FluidPrototype(FluidPrototypeId.Fixfoam,            new Vec3f(1.0f, 1.0f, 1.0f)),
            new FluidPrototype(FluidPrototypeId.Fluxweed,           new Vec3f(0.827f, 0.973f, 0.0f)),
            new FluidPrototype(FluidPrototypeId.Tollerack,          new Vec3f(0.647f, 0.345f, 0.0f)),
            new FluidPrototype(FluidPrototypeId.Krakeros,           new Vec3f(1.0f, 0.537f, 0.0f)),
            new FluidPrototype(FluidPrototypeId.Malliacea,          new Vec3f(1.0f, 0.655f, 0.0f)),
            new FluidPrototype(FluidPrototypeId.Karis,              new Vec3f(1.0f, 0.718f, 0.184f)),
            new FluidPrototype(FluidPrototypeId.ChocoGrass,         new Vec3f(0.0f, 0.82f, 0.05f)),
            new FluidPrototype(FluidPrototypeId.Ink,                new Vec3f(0.039f, 0.07f, 0.741f)),
            new FluidPrototype(FluidPrototypeId.LithoChloraxe,      new Vec3f(1.0f, 0.027f, 0.0f)),
            new FluidPrototype(FluidPrototypeId.AGuy,               new Vec3f(0.5f, 0.9f, 1.0f)),
            new FluidPrototype(FluidPrototypeId.SurukiFruit,        new Vec3f(1.0f, 0.5f, 0.9f)),
            new FluidPrototype(FluidPrototypeId.EndoFluid,          new Vec3f(1.0f, 0.9f, 0.5f)),
            new FluidPrototype(FluidPrototypeId.ExoFluid,           new Vec3f(1.0f, 1.0f, 1.0f)),
            new FluidPrototype(FluidPrototypeId.Radioactive,        new Vec3f(1.0f, 1.0f, 1.0f)),
            new FluidPrototype(FluidPrototypeId.Crashdust,          new Vec3f(1.0f, 1.0f, 1.0f))
        };
        // Sizes the array to the largest enum value plus one, so gaps in the enum numbering leave
        // null slots instead of shifting entries.
        int length = Enum.GetValues(typeof(FluidPrototypeId)).Cast<FluidPrototypeId>().Select(x => (int)x).Max() + 1;
        fluidPrototypes = new FluidPrototype[length];
        foreach(var i in _fluidPrototypes) {
            // A second prototype with the same id would trip this assert.
            SUtil.ReleaseAssert(fluidPrototypes[(int)i.id] == null, "");
            fluidPrototypes[(int)i.id] = i;
        }
        // Checks that every defined id got a prototype, skipping numbers that are gaps in the
        // enum.
        for(byte i = 0; i < length; ++i) {
            if(!Enum.IsDefined(typeof(FluidPrototypeId), i))
                continue; // not a valid enum value, likely missing ID sequentially for whatever reason
            SUtil.ReleaseAssert(fluidPrototypes[i] != null, "");
        }
    }
}
