/*
 * Engine component that sets up the prototype singletons and world in Awake, generates a 10 by 10
 * level, and steps node logic each frame.
 */
using UnityEngine;

public class SystemHolder : MonoBehaviour
{
    public static SystemHolder instance;

    public World world;
    public LevelGeneratorSystem levelGenerator;

    public void Awake()
    {
        instance = this;
        FluidPrototypes.instance = new FluidPrototypes();
        InventoryItemPrototypes.instance = new InventoryItemPrototypes();
        world = new World();
        levelGenerator = new LevelGeneratorSystem();
        levelGenerator.generate(10, 10);
    }

    public void Update()
    {
        NodeLogic.updateIfNeeded(world);
    }
}
