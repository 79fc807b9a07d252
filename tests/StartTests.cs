/*
 * Runs SystemHolder as the engine would, first Awake and then Update. Awake must set the shared
 * instance, both catalogues and a 10 by 10 level, and one Update must settle the pipe network.
 */
using Xunit;

// SystemHolder, the catalogues and the icon files are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    [Fact]
    public unsafe void awakeStartsTheGameAndUpdateRunsThePipeNetwork()
    {
        var holder = new SystemHolder();
        holder.Awake();
        Assert.Same(holder, SystemHolder.instance);
        Assert.NotNull(FluidPrototypes.instance);
        Assert.NotNull(InventoryItemPrototypes.instance);
        Assert.Equal((10, 10), (holder.levelGenerator.width, holder.levelGenerator.height));

        // A lone output node needs no inputs, so one Update should mark it satisfied.
        var source = NodeLogic.addNode(holder.world, new() { new ConnectionPointPrototype { connectionType = ConnectionPointType.Output } });
        holder.Update();
        Assert.False(holder.world.data.dirty);
        Assert.True(holder.world.get(source)->satisfied);
    }
}
