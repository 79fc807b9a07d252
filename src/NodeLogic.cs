/*
 * Keeps a graph of nodes whose connection points are linked in pairs, and works out which points
 * receive an item and which feed a node that can run. addNode, removeNode, connect and disconnect
 * edit the graph and set world.data.dirty. updateIfNeeded does nothing until that flag is set;
 * then it resets every point, runs the satisfied pass, runs the consuming pass that reads its
 * results, sets each node's flag and rebuilds world.directedConnections. Both passes repeat over a
 * set of unsettled point indices until a pass changes nothing. Intermediate nodes act as pipes:
 * each point takes state from the sibling point on its node or from the point it is linked to.
 */
using System;
using System.Collections.Generic;

public static class NodeLogic
{
    public static int BUCKET_MAX = 6;

    public unsafe static NodeHandle addNode(World world, List<ConnectionPointPrototype> connections)
    {
        if (connections.Count == 0) throw new Exception("empty node is not allowed");

        var handle = world.nodes.allocate();
        var node = world.get(handle);
        for (int i = 0; i < connections.Count; i++)
        {
            var cp = connections[i];
            // Reserved connection types are rejected before a point is allocated for them.
            SUtil.ReleaseAssert(cp.connectionType != ConnectionPointType.Reserved0 && cp.connectionType != ConnectionPointType.Reserved1);

            ConnectionPointHandle connectionPointHandle = world.connectionPoints.allocate();
            ConnectionPoint* connectionPoint = world.get(connectionPointHandle);

            connectionPoint->pipeType = cp.pipeType;
            connectionPoint->connectionType = cp.connectionType;
            connectionPoint->setStaticItemType(world, cp.staticItemType);

            // owner and indexInOwner let a point reach its node and, on intermediate nodes, its
            // sibling through intermediateGetOtherSide.
            connectionPoint->owner = handle;
            connectionPoint->indexInOwner = i;

            node->addConnectionPoint(connectionPointHandle);

            // Each point is compared with the first one, so a node holds either only intermediate
            // points or none.
            if (connections[0].connectionType == ConnectionPointType.IntermediateConnection && cp.connectionType != ConnectionPointType.IntermediateConnection)
                throw new Exception("intermediate + non intermediate connections can't be mixed");

            if (connections[0].connectionType != ConnectionPointType.IntermediateConnection && cp.connectionType == ConnectionPointType.IntermediateConnection)
                throw new Exception("intermediate + non intermediate connections can't be mixed");

            if (cp.connectionType == ConnectionPointType.IntermediateConnection && cp.staticItemType != FluidPrototypeId.None)
                throw new Exception("intermediate connections are not allowed to have static types");
        }
        world.data.dirty = true;
        return handle;
    }

    public unsafe static void removeNode(World world, NodeHandle nodeHandle)
    {
        var node = world.get(nodeHandle);
        // Each point is disconnected before it is freed, so its partner no longer refers to the
        // freed slot; the node itself is freed last.
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            ConnectionPointHandle cpHandle = node->getConnectionPoint(i);
            NodeLogic.disconnect(world, cpHandle);
            world.free(cpHandle);
        }

        world.free(nodeHandle);

        world.data.dirty = true;
    }

    public unsafe static void connect(World world, ConnectionPointHandle aHandle, ConnectionPointHandle bHandle)
    {
        var a = world.get(aHandle);
        var b = world.get(bHandle);

        // A point holds a single link, so connecting a point that is already linked throws instead
        // of replacing the old link.
        if (world.tryGet(a->connectedTo) != null) throw new Exception("a is already connected");
        if (world.tryGet(b->connectedTo) != null) throw new Exception("b is already connected");

        SUtil.ReleaseAssert(a->pipeType == b->pipeType, "Trying to connect points with different pipe types");
        // Links stay symmetric, with each side recording the other; disconnect and
        // recalculateDirectedConnectionList rely on this.
        a->connectedTo = bHandle;
        b->connectedTo = aHandle;

        world.data.dirty = true;
    }
    /// <summary>
    /// Resolves both pointers to handles and uses the handle overload with its checks.
    /// </summary>
    public unsafe static void connect(World world, ConnectionPoint* a, ConnectionPoint* b) => connect(world, a->getHandleToSelf(), b->getHandleToSelf());

    public unsafe static void disconnect(World world, ConnectionPointHandle a)
    {
        disconnect(world, world.tryGet(a));
    }

    public unsafe static void disconnect(World world, ConnectionPoint* a)
    {
        // The partner's link is cleared first when a partner exists, then this point's own link,
        // so neither side keeps a one-way link.
        if (world.tryGet(a->connectedTo) != null)
        {
            var b = world.tryGet(a->connectedTo);
            b->connectedTo = ConnectionPointHandle.Null;
        }

        a->connectedTo = ConnectionPointHandle.Null;
        world.data.dirty = true;
    }

    public unsafe static void updateIfNeeded(World world)
    {
        // The flag is cleared only at the end, so the whole recompute runs again after any edit.
        if (!world.data.dirty) return;

        var notSatisfiedConnectionPoints = world.scratchIntSet1;
        var notConsumingConnectionPoints = world.scratchIntSet2;
        notSatisfiedConnectionPoints.Clear();
        notConsumingConnectionPoints.Clear();

        // this is done to prevent cross-dependency bugs
        int initialVisitCount = 0;
        int nodeCount = 0;
        for (int i = 0; i < world.nodes.slabs.size; i++)
        {
            var node = world.nodes.slabs.get(i);
            if (node->slabHeader.allocated)
            {
                nodeCount++;
                node->satisfied = false;

                for (int j = 0; j < node->connectionPointCount; j++)
                {
                    initialVisitCount++;
                    var cpHandle = node->getConnectionPoint(j);
                    var point = world.get(cpHandle);

                    // Every point starts with no item, short.MaxValue as an unreached distance and
                    // both flags false, so the last run's results cannot seed this one.
                    point->currentItemType = FluidPrototypeId.None;
                    point->distanceFromProducer = short.MaxValue;
                    point->satisfied = false;
                    point->consuming = false;

                    // Both sets are keyed by slab index minus one, the same index the passes pass
                    // to connectionPoints.slabs.get.
                    notSatisfiedConnectionPoints.Add(point->slabHeader.index - 1);
                    notConsumingConnectionPoints.Add(point->slabHeader.index - 1);
                }
            }
        }
        int visitCount = 0;
        propagateSatisfiedState(world, notSatisfiedConnectionPoints, ref visitCount, world.scratchIntList);
        int visitCount2 = 0;
        // The consuming pass runs second because its Output and Input rules require points already
        // marked satisfied.
        propagateConsumingState(world, notConsumingConnectionPoints, ref visitCount2, world.scratchIntList);

        for (int i = 0; i < world.nodes.slabs.size; i++)
        {
            var node = world.nodes.slabs.get(i);
            if (node->slabHeader.allocated)
            {
                // An intermediate node is satisfied as soon as any one of its points is satisfied.
                if (node->isIntermediateNode(world))
                {
                    for (int j = 0; j < node->connectionPointCount; j++)
                    {
                        var cpHandle = node->getConnectionPoint(j);
                        var cp = world.get(cpHandle);
                        if (cp->satisfied)
                        {
                            node->satisfied = true;
                            break;
                        }
                    }
                }
                else
                {
                    // Other nodes are satisfied when every Input point is; a node with no Input
                    // points, such as one with only outputs, is always satisfied.
                    bool allInputsSatisfied = true;
                    for (int j = 0; j < node->connectionPointCount; j++)
                    {
                        var cpHandle = node->getConnectionPoint(j);
                        var cp = world.get(cpHandle);
                        if (cp->connectionType == ConnectionPointType.Input && !cp->satisfied)
                        {
                            allInputsSatisfied = false;
                            break;
                        }
                    }
                    if (allInputsSatisfied)
                        node->satisfied = true;
                }
            }
        }

        // The directed list is rebuilt on each recompute, so it follows the links as they stand
        // after the latest edit.
        recalculateDirectedConnectionList(world);
        world.data.dirty = false;
    }

    /// <summary>
    /// Fixed-point loop: each pass visits every unsettled point, and any newly satisfied point sets
    /// continueRunning so another pass follows. A pass that changes nothing ends the loop. Settled
    /// indices are gathered in toRemove and removed after the foreach, because a HashSet cannot
    /// change while it is enumerated.
    /// </summary>
    static unsafe void propagateSatisfiedState(World world, HashSet<int> notSatisfiedConnectionPoints, ref int visitCount, List<int> scratchIntList)
    {
        bool continueRunning = true;
        while (continueRunning)
        {
            continueRunning = false;

            var toRemove = scratchIntList;
            toRemove.Clear();

            foreach (int curIndex in notSatisfiedConnectionPoints)
            {
                var cp = world.connectionPoints.slabs.get(curIndex);
                visitCount++;

                if (!cp->satisfied)
                {
                    switch (cp->connectionType)
                    {
                        case ConnectionPointType.Output:
                            {
                                // An output gets its static item and distance 0 when
                                // PropLogic.outputPointSatisfied returns true; every distance
                                // downstream counts hops from here.
                                if (PropLogic.outputPointSatisfied(world, cp))
                                {
                                    cp->currentItemType = cp->staticItemType;
                                    cp->satisfied = true;
                                    cp->distanceFromProducer = 0;
                                    continueRunning = true;
                                }
                                break;
                            }
                        case ConnectionPointType.IntermediateConnection:
                            {
                                var streamPoint = cp;
                                // Walks along a chain of pipes. If the sibling point is satisfied,
                                // this point copies its item and distance plus one, and the walk
                                // moves to the point linked to this one. Otherwise, if the linked
                                // point is satisfied, it copies from that point and moves to the
                                // sibling. The walk stops at an already satisfied point, a missing
                                // link, a non-intermediate point, or when neither neighbour is
                                // satisfied.
                                while (streamPoint != null && streamPoint->connectionType == ConnectionPointType.IntermediateConnection)
                                {
                                    if (streamPoint->satisfied == true) break;

                                    var otherSide = NodeLogic.intermediateGetOtherSide(world, streamPoint);
                                    var otherSideConnection = world.tryGet(streamPoint->connectedTo);
                                    if (otherSide->satisfied)
                                    {
                                        streamPoint->satisfied = true;
                                        // Points settled along the walk are queued for removal
                                        // even though they are not the point being enumerated.
                                        toRemove.Add(streamPoint->slabHeader.index - 1);
                                        continueRunning = true;

                                        streamPoint->currentItemType = otherSide->currentItemType;
                                        streamPoint->distanceFromProducer = (short)(otherSide->distanceFromProducer + 1);

                                        streamPoint = otherSideConnection;
                                    }
                                    else if (otherSideConnection != null && otherSideConnection->satisfied)
                                    {
                                        streamPoint->satisfied = true;
                                        toRemove.Add(streamPoint->slabHeader.index - 1);
                                        continueRunning = true;

                                        streamPoint->currentItemType = otherSideConnection->currentItemType;
                                        streamPoint->distanceFromProducer = (short)(otherSideConnection->distanceFromProducer + 1);

                                        streamPoint = otherSide;
                                    }
                                    else
                                    {
                                        streamPoint = null;
                                    }
                                }
                                break;
                            }
                        case ConnectionPointType.Input:
                            {
                                var connectedTo = world.tryGet(cp->connectedTo);
                                if (connectedTo != null)
                                {
                                    // An input is satisfied only when its partner is satisfied and
                                    // carries exactly the input's static item type; a different
                                    // item leaves it unsatisfied on every pass.
                                    if (connectedTo->currentItemType == cp->staticItemType && connectedTo->satisfied)
                                    {
                                        cp->currentItemType = cp->staticItemType;
                                        cp->satisfied = true;
                                        // Example: an output at 0, the pipe point linked to it at
                                        // 1, that point's sibling at 2, and the input linked to
                                        // the sibling at 3.
                                        cp->distanceFromProducer = (short)(connectedTo->distanceFromProducer + 1);
                                        continueRunning = true;

                                    }
                                }
                                break;
                            }
                    }
                }
                // This also catches points settled earlier by another point's walk.
                if (cp->satisfied)
                {
                    toRemove.Add(curIndex);
                }
            }

            foreach (var rem in toRemove)
            {
                notSatisfiedConnectionPoints.Remove(rem);
            }
        }
    }

    /// <summary>
    /// Uses the same fixed-point loop as propagateSatisfiedState, but consuming spreads back from
    /// inputs toward the outputs that feed them.
    /// </summary>
    static unsafe void propagateConsumingState(World world, HashSet<int> notConsumingConnectionPoints, ref int visitCount, List<int> scratchIntList)
    {
        bool continueRunning = true;
        while (continueRunning)
        {
            continueRunning = false;

            var toRemove = scratchIntList;
            toRemove.Clear();

            foreach (int curIndex in notConsumingConnectionPoints)
            {
                var cp = world.connectionPoints.slabs.get(curIndex);
                visitCount++;

                // The helper captures cp and continueRunning, so marking a point also asks for
                // another pass.
                void markConsuming()
                {
                    cp->consuming = true;
                    continueRunning = true;
                }

                if (!cp->consuming)
                {
                    switch (cp->connectionType)
                    {
                        case ConnectionPointType.Output:
                            {
                                // An output consumes only when it is satisfied and its linked
                                // point already consumes.
                                if (cp->satisfied)
                                {
                                    var toConnection = world.tryGet(cp->connectedTo);
                                    if (toConnection != null && toConnection->consuming)
                                    {
                                        markConsuming();
                                    }
                                }
                                break;
                            }
                        case ConnectionPointType.Input:
                            {
                                // An input consumes when it is satisfied and no Input point on its
                                // owner node is unsatisfied, which is the same test that sets the
                                // node itself satisfied.
                                if (cp->satisfied)
                                {
                                    var ownerNode = world.tryGet(cp->owner);
                                    bool anyOtherInputNotSatisfied = false;
                                    for (int i = 0; i < ownerNode->connectionPointCount; i++)
                                    {
                                        var otherConnection = ownerNode->getConnectionPoint(i);
                                        var otherConnPoint = world.get(otherConnection);
                                        if (otherConnPoint->connectionType == ConnectionPointType.Input && !otherConnPoint->satisfied)
                                        {
                                            anyOtherInputNotSatisfied = true;
                                            break;
                                        }
                                    }
                                    if (!anyOtherInputNotSatisfied)
                                        markConsuming();
                                }
                                break;
                            }
                        case ConnectionPointType.IntermediateConnection:
                            {
                                // This walk matches the satisfied pass but copies only the
                                // consuming flag, and it does not check satisfied.
                                var streamPoint = cp;
                                while (streamPoint != null && streamPoint->connectionType == ConnectionPointType.IntermediateConnection)
                                {
                                    if (streamPoint->consuming == true) break;

                                    var otherSide = NodeLogic.intermediateGetOtherSide(world, streamPoint);
                                    var otherSideConnection = world.tryGet(streamPoint->connectedTo);
                                    if (otherSide->consuming)
                                    {
                                        streamPoint->consuming = true;
                                        toRemove.Add(streamPoint->slabHeader.index - 1);
                                        continueRunning = true;
                                        streamPoint = otherSideConnection;
                                    }
                                    else if (otherSideConnection != null && otherSideConnection->consuming)
                                    {
                                        streamPoint->consuming = true;
                                        toRemove.Add(streamPoint->slabHeader.index - 1);
                                        continueRunning = true;
                                        streamPoint = otherSide;
                                    }
                                    else
                                    {
                                        streamPoint = null;
                                    }
                                }
                                break;
                            }
                    }

                }
                if (cp->consuming)
                {
                    toRemove.Add(curIndex);
                }
            }
            foreach (var rem in toRemove)
            {
                notConsumingConnectionPoints.Remove(rem);
            }
        }
    }

    public unsafe static void recalculateDirectedConnectionList(World world)
    {
        // Rebuilt from scratch from the links. Since connect links both ends, each connection
        // yields two pairs, one starting from each end.
        world.directedConnections.Clear();

        for (int i = 0; i < world.nodes.slabs.size; i++)
        {
            Node* node = world.nodes.slabs.get(i);
            if (node->slabHeader.allocated)
            {
                for (int j = 0; j < node->connectionPointCount; j++)
                {
                    ConnectionPointHandle h = node->getConnectionPoint(j);
                    ConnectionPoint* cp = world.get(h);
                    if (world.tryGet(cp->connectedTo) != null)
                        world.directedConnections.Add(new ConnectionPair(world, h, cp->connectedTo));
                }
            }
        }
    }



    /// <summary>
    /// Treats the owner as a two-point node: index 0 maps to 1, and any other index maps to 0. Only
    /// a debug assertion checks that the point is intermediate.
    /// </summary>
    public unsafe static ConnectionPoint* intermediateGetOtherSide(World world, ConnectionPoint* connectionPoint)
    {
        SUtil.DebugAssert(connectionPoint->connectionType == ConnectionPointType.IntermediateConnection);
        ConnectionPointHandle otherSideConnectionPointH = world.get(connectionPoint->owner)->getConnectionPoint(connectionPoint->indexInOwner == 0 ? 1 : 0);
        return world.get(otherSideConnectionPointH);
    }
}
