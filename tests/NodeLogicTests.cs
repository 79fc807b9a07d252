/*
 * Exercises the fluid node network through NodeLogic on a World that belongs to the test. Nodes
 * are built from connection point prototypes and points are linked in pairs;
 * NodeLogic.updateIfNeeded then computes, for each point, whether it is satisfied and consuming,
 * its distance from the producer and its fluid. world.get returns raw pointers, hence the unsafe
 * class, and cp resolves a node handle to its i-th point through the world on every call. The line
 * helper builds source, pipe and consumer and updates once, and each test checks the resulting
 * state or refused input.
 */
using System;
using System.Linq;
using Xunit;
using static ConnectionPointType;

public unsafe class NodeLogicTests
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own World.
    /// </summary>
    readonly World world = new World();

    /// <summary>
    /// staticItemType carries the fluid a point gives or needs, and is None unless given.
    /// </summary>
    static ConnectionPointPrototype point(ConnectionPointType type, FluidPrototypeId fluid = FluidPrototypeId.None) =>
        new ConnectionPointPrototype { connectionType = type, staticItemType = fluid };

    NodeHandle node(params ConnectionPointPrototype[] points) => NodeLogic.addNode(world, points.ToList());

    /// <summary>
    /// Two lookups: first from the node handle to the node, then from the point handle stored at
    /// index i to the point.
    /// </summary>
    ConnectionPoint* cp(NodeHandle node, int i) => world.get(world.get(node)->getConnectionPoint(i));

    void connect(NodeHandle a, int i, NodeHandle b, int j) => NodeLogic.connect(world, cp(a, i), cp(b, j));

    // source -> pipe -> consumer
    (NodeHandle source, NodeHandle pipe, NodeHandle consumer) line(FluidPrototypeId consumed)
    {
        var source = node(point(Output, FluidPrototypeId.Aether));
        // The pipe's point 0 faces the source and point 1 faces the consumer.
        var pipe = node(point(IntermediateConnection), point(IntermediateConnection));
        var consumer = node(point(Input, consumed));
        connect(source, 0, pipe, 0);
        connect(pipe, 1, consumer, 0);
        // Linking alone does not compute state; after this update, world.data.dirty is expected to
        // be false.
        NodeLogic.updateIfNeeded(world);
        return (source, pipe, consumer);
    }

    [Fact]
    public void aSourceSuppliesItsConsumerThroughAPipe()
    {
        var (source, pipe, consumer) = line(FluidPrototypeId.Aether);
        var points = new[] { cp(source, 0), cp(pipe, 0), cp(pipe, 1), cp(consumer, 0) };
        for (int i = 0; i < points.Length; i++)
        {
            Assert.True(points[i]->satisfied);
            Assert.True(points[i]->consuming);
            // Distance counts points from the producer: source 0, pipe in 1, pipe out 2, consumer
            // 3.
            Assert.Equal(i, points[i]->distanceFromProducer);
            Assert.Equal(FluidPrototypeId.Aether, points[i]->currentItemType);
        }
        Assert.All(new[] { source, pipe, consumer }, n => Assert.True(world.get(n)->satisfied));
        // The two links are expected to give 4 directed connections, two per link.
        Assert.Equal(4, world.directedConnections.Count);
        Assert.False(world.data.dirty);
    }

    [Fact]
    public void removingThePipeCutsTheConsumerOffAndStalesItsHandles()
    {
        var (source, pipe, consumer) = line(FluidPrototypeId.Aether);
        // The point handle is kept from before removal, to check later that it no longer resolves.
        var pipePoint = world.get(pipe)->getConnectionPoint(0);
        NodeLogic.removeNode(world, pipe);
        NodeLogic.updateIfNeeded(world);

        Assert.False(cp(consumer, 0)->satisfied);
        Assert.False(cp(source, 0)->consuming);
        // With the pipe gone no link is left, so the directed list empties.
        Assert.Empty(world.directedConnections);
        node(point(IntermediateConnection), point(IntermediateConnection)); // takes the freed slots
        // tryGet is checked after the slots are reused, so the old handles must not resolve to the
        // new node.
        Assert.True(world.tryGet(pipe) == null);
        Assert.True(world.tryGet(pipePoint) == null);
    }

    [Fact]
    public void theFluidMustMatchAndANodeNeedsAllItsInputs()
    {
        // The consumer wants Flux but the source gives Aether, so neither end is satisfied and the
        // source is not consuming.
        var (source, _, fluxConsumer) = line(FluidPrototypeId.Flux);
        Assert.False(cp(fluxConsumer, 0)->satisfied);
        Assert.False(world.get(fluxConsumer)->satisfied);
        Assert.False(cp(source, 0)->consuming);

        var aether = node(point(Output, FluidPrototypeId.Aether));
        var converter = node(point(Input, FluidPrototypeId.Aether), point(Output, FluidPrototypeId.Flux));
        var consumer = node(point(Input, FluidPrototypeId.Flux));
        connect(converter, 1, consumer, 0);
        NodeLogic.updateIfNeeded(world);
        // Only the converter's output is linked so far, so with its input unfed no Flux reaches
        // the consumer.
        Assert.False(cp(consumer, 0)->satisfied);

        connect(aether, 0, converter, 0);
        NodeLogic.updateIfNeeded(world);
        Assert.True(cp(consumer, 0)->satisfied);
        // Distance restarts at the converter, whose output acts as producer, so the consumer's
        // point is 1 away.
        Assert.Equal(1, cp(consumer, 0)->distanceFromProducer);
        Assert.True(world.get(converter)->satisfied);
        Assert.True(cp(aether, 0)->consuming);

        var first = node(point(Output, FluidPrototypeId.Aether));
        var second = node(point(Output, FluidPrototypeId.Aether));
        var mixer = node(point(Input, FluidPrototypeId.Aether), point(Input, FluidPrototypeId.Aether));
        connect(first, 0, mixer, 0);
        NodeLogic.updateIfNeeded(world);
        // With only one of its two inputs linked, the mixer stays unsatisfied, so even the linked
        // source does not consume.
        Assert.False(cp(first, 0)->consuming);
        connect(second, 0, mixer, 1);
        NodeLogic.updateIfNeeded(world);
        Assert.True(cp(first, 0)->consuming && cp(second, 0)->consuming);
    }

    [Fact]
    public void badNodesAndConnectionsAreRefused()
    {
        var (source, pipe, _) = line(FluidPrototypeId.Aether);
        var other = node(point(Input));
        // Source point 0 already leads into the pipe, so linking it again is refused; the message
        // names the argument in position a or b.
        Assert.Equal("a is already connected", Assert.Throws<Exception>(() => connect(source, 0, other, 0)).Message);
        Assert.Equal("b is already connected", Assert.Throws<Exception>(() => connect(other, 0, pipe, 1)).Message);

        // (PipeType)1 differs from the default pipe type of the other points, so the link is
        // refused.
        var otherPipe = node(new ConnectionPointPrototype { connectionType = Output, pipeType = (PipeType)1 });
        Assert.Equal("Trying to connect points with different pipe types", Assert.Throws<Exception>(() => connect(other, 0, otherPipe, 0)).Message);

        // last: a refused node stays half built in the world
        Assert.Equal("empty node is not allowed", Assert.Throws<Exception>(() => node()).Message);
        // A point built with all default fields is refused.
        Assert.Throws<Exception>(() => node(new ConnectionPointPrototype()));
        // Input and output points may not share a node with intermediate ones.
        Assert.Throws<Exception>(() => node(point(Input), point(IntermediateConnection)));
        Assert.Throws<Exception>(() => node(point(IntermediateConnection), point(Output)));
        // An intermediate point may not carry a fluid.
        Assert.Throws<Exception>(() => node(point(IntermediateConnection, FluidPrototypeId.Aether)));
    }
}
