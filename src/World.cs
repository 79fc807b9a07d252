/*
 * Generational slab allocation for unmanaged structs. UnManagedSlabList hands out slots in 64-slot
 * blocks that are never moved, so pointers stay valid as it grows. SlabAllocator reuses freed
 * slots from a stack and tags each handle with index plus one and a generation, which free bumps
 * so older handles stop resolving. World holds one allocator for nodes and one for connection
 * points, plus shared world data and scratch collections.
 */
using System.Collections.Generic;

public struct SlabHeader
{
    public int index; // position in the slabs + 1, so a zeroed handle is the null handle
    public uint generation;
    public bool allocated;
}

public struct SlabHandle
{
    public int v;
    public uint generation;
}

public struct NodeHandle
{
    public SlabHandle real;
}

public struct ConnectionPointHandle
{
    public SlabHandle real;

    /// <summary>
    /// All zero, so v is 0 and tryGet returns null for it.
    /// </summary>
    public static readonly ConnectionPointHandle Null = default;
}

public struct PropHandle
{
    public SlabHandle real;
}

// Slots in blocks of unmanaged memory that never move, so pointers stay valid while slots are added.
public unsafe class UnManagedSlabList<T> where T : unmanaged
{
    private const int BLOCK_SIZE = 64;
    private readonly List<UnManagedArray2D<T>> blocks = new List<UnManagedArray2D<T>>();

    public int size;

    /// <summary>
    /// Example: i 130 is block 2 (130 / 64), slot 2 (130 % 64).
    /// </summary>
    public T* get(int i) => blocks[i / BLOCK_SIZE].get(i % BLOCK_SIZE, 0);

    public int add()
    {
        // A block is added only when every existing slot is in use, and it is zeroed so that new
        // slots read as unallocated with generation 0.
        if (size == blocks.Count * BLOCK_SIZE)
        {
            var block = new UnManagedArray2D<T>(BLOCK_SIZE, 1);
            block.zeroMemory();
            blocks.Add(block);
        }
        return size++;
    }
}

// T starts with its SlabHeader; H wraps a SlabHandle and nothing else.
public unsafe class SlabAllocator<T, H> where T : unmanaged where H : unmanaged
{
    public readonly UnManagedSlabList<T> slabs = new UnManagedSlabList<T>();
    private readonly Stack<int> freeSlots = new Stack<int>();

    static SlabAllocator()
    {
        // Runs once per closed generic type, so the casts between H and SlabHandle below copy
        // exactly one handle.
        SUtil.ReleaseAssert(sizeof(H) == sizeof(SlabHandle), "a handle must wrap a SlabHandle alone");
    }

    public H allocate()
    {
        int position = freeSlots.Count > 0 ? freeSlots.Pop() : slabs.add();
        T* slot = slabs.get(position);
        var header = (SlabHeader*)slot;
        // Kept across the clear below, so handles to the slot's earlier lives stay stale.
        uint generation = header->generation;
        *slot = default;
        header->index = position + 1;
        header->generation = generation;
        header->allocated = true;
        var handle = new SlabHandle { v = header->index, generation = generation };
        return *(H*)&handle;
    }

    public T* tryGet(H h)
    {
        var handle = *(SlabHandle*)&h;
        if (handle.v <= 0 || handle.v > slabs.size) return null;
        T* slot = slabs.get(handle.v - 1);
        var header = (SlabHeader*)slot;
        return header->allocated && header->generation == handle.generation ? slot : null;
    }

    public T* get(H h)
    {
        T* slot = tryGet(h);
        SUtil.ReleaseAssert(slot != null, "null or stale handle");
        return slot;
    }

    public void free(H h)
    {
        var header = (SlabHeader*)get(h);
        header->allocated = false;
        // Any handle made before this no longer matches: a handle with generation 3 meets a header
        // with generation 4. Freeing twice throws in get, because allocated is already false.
        header->generation++;
        freeSlots.Push(header->index - 1);
    }
}

public class WorldData
{
    public bool dirty;
    public ResearchData researchData = new ResearchData();
}

public unsafe class World
{
    public readonly SlabAllocator<Node, NodeHandle> nodes = new SlabAllocator<Node, NodeHandle>();
    public readonly SlabAllocator<ConnectionPoint, ConnectionPointHandle> connectionPoints = new SlabAllocator<ConnectionPoint, ConnectionPointHandle>();
    public WorldData data = new WorldData();

    public HashSet<int> scratchIntSet1 = new HashSet<int>();
    public HashSet<int> scratchIntSet2 = new HashSet<int>();
    public List<int> scratchIntList = new List<int>();
    public List<ConnectionPair> directedConnections = new List<ConnectionPair>();

    public Node* get(NodeHandle h) => nodes.get(h);
    public ConnectionPoint* get(ConnectionPointHandle h) => connectionPoints.get(h);
    public Node* tryGet(NodeHandle h) => nodes.tryGet(h);
    public ConnectionPoint* tryGet(ConnectionPointHandle h) => connectionPoints.tryGet(h);
    public void free(NodeHandle h) => nodes.free(h);
    public void free(ConnectionPointHandle h) => connectionPoints.free(h);
}
