/// <summary>
/// Describes a graph held in World's slab allocators: each Node lists up to eight connection points
/// by handle, and each ConnectionPoint records its owning node, its index there and the point it is
/// connected to. Handles are kept as index and generation, so a freed point is detected on lookup
/// rather than read. PropLogic walks this graph to decide whether an output point is supplied by
/// its node's inputs.
/// </summary>
public enum PipeType
{
}

public enum ConnectionPointType
{
    Reserved0,
    Input,
    Output,
    IntermediateConnection,
    Reserved1,
}

public class ConnectionPointPrototype
{
    public PipeType pipeType;
    public ConnectionPointType connectionType;
    public FluidPrototypeId staticItemType;
}

public unsafe struct Node
{
    public const int MAX_CONNECTION_POINTS = 8;

    public SlabHeader slabHeader;
    public bool satisfied;
    public int connectionPointCount;
    /// <summary>
    /// Split into two parallel fixed buffers, slot i of each forming handle i, which keeps Node
    /// unmanaged so it can live in slab memory.
    /// </summary>
    private fixed int connectionPointIndices[MAX_CONNECTION_POINTS];
    private fixed uint connectionPointGenerations[MAX_CONNECTION_POINTS];

    public void addConnectionPoint(ConnectionPointHandle handle)
    {
        // Throws on a ninth point before anything is written past the buffers.
        SUtil.ReleaseAssert(connectionPointCount < MAX_CONNECTION_POINTS, "too many connection points");
        connectionPointIndices[connectionPointCount] = handle.real.v;
        connectionPointGenerations[connectionPointCount] = handle.real.generation;
        connectionPointCount++;
    }

    public ConnectionPointHandle getConnectionPoint(int i)
    {
        SUtil.DebugAssert(i < connectionPointCount);
        return new ConnectionPointHandle { real = new SlabHandle { v = connectionPointIndices[i], generation = connectionPointGenerations[i] } };
    }

    // addNode doesn't let intermediate connections mix with others, so the first point tells
    public bool isIntermediateNode(World world)
    {
        // On a freshly allocated node with no points, this reads the zeroed null handle, which is
        // rejected with a throw.
        return world.get(getConnectionPoint(0))->connectionType == ConnectionPointType.IntermediateConnection;
    }
}

public unsafe struct ConnectionPoint
{
    public SlabHeader slabHeader;
    public PipeType pipeType;
    public ConnectionPointType connectionType;
    public FluidPrototypeId staticItemType;
    public FluidPrototypeId currentItemType;
    public short distanceFromProducer;
    public bool satisfied;
    public bool consuming;
    public NodeHandle owner;
    public int indexInOwner;
    public ConnectionPointHandle connectedTo;

    public void setStaticItemType(World world, FluidPrototypeId type)
    {
        staticItemType = type;
        // Setting the type through here also sets world.data.dirty; writing the field directly
        // leaves that flag unchanged.
        world.data.dirty = true;
    }

    public ConnectionPointHandle getHandleToSelf()
    {
        return new ConnectionPointHandle { real = new SlabHandle { v = slabHeader.index, generation = slabHeader.generation } };
    }
}

public struct ConnectionPair
{
    public ConnectionPointHandle from;
    public ConnectionPointHandle to;

    public ConnectionPair(World world, ConnectionPointHandle from, ConnectionPointHandle to)
    {
        this.from = from;
        this.to = to;
    }
}

public static class PropLogic
{
    // an output is supplied when every input of its node is; a node with no inputs is a source
    public unsafe static bool outputPointSatisfied(World world, ConnectionPoint* output)
    {
        // Example: with inputs A satisfied and B not, the loop returns false at B; output and
        // intermediate points never change the result.
        var node = world.get(output->owner);
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            var cp = world.get(node->getConnectionPoint(i));
            if (cp->connectionType == ConnectionPointType.Input && !cp->satisfied)
                return false;
        }
        return true;
    }
}
