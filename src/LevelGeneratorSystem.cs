/*
 * Carves a maze over a width-by-height grid, prints it to the console, then opens extra walls at
 * random so the maze gains loops. A recursive depth-first carve from cell (0,0) marks cells
 * visited and opens the wall into each unvisited neighbour it moves to. draw runs before the extra
 * openings, so the printout shows only the carved tree. Each cell stores only its right and bottom
 * walls; setOpen and getOpen map left and up onto the neighbour's flags.
 */
using System;

public class LevelGeneratorSystem
{
    UnManagedArray2D<Cell> map = null;

    public unsafe void generate(int width, int height)
    {
        map = new UnManagedArray2D<Cell>(width, height);
        map.zeroMemory();

        // A fixed seed gives the same maze on every run for the same width and height.
        System.Random random = new System.Random(12345);
        void run(int x, int y) // depth-first carving
        {
            Direction[] directions = new[] { Direction.Up, Direction.Down, Direction.Left, Direction.Right };
            // The cell is marked before its neighbours are tried, so no later branch carves back
            // into it.
            map.get(x, y)->visited = true;
            SUtil.shuffle(directions, random);

            foreach (var dir in directions)
            {
                var newX = x;
                var newY = y;
                switch (dir)
                {
                    case Direction.Left: newX--; break;
                    case Direction.Right: newX++; break;
                    case Direction.Up: newY--; break;
                    case Direction.Down: newY++; break;
                }

                if (map.isPointValid(newX, newY))
                {
                    var c = map.get(newX, newY);
                    if (!c->visited)
                    {
                        // This is reached only after the neighbour passed isPointValid, so the
                        // Left and Up checks in setOpen never throw here.
                        setOpen(x, y, dir, true);
                        run(newX, newY);
                    }
                }
            }
        }
        run(0, 0);
        draw();
        // 30% random connections
        int wallCount = 0;
        // The last row and column are skipped, so both walls counted for a cell lead to a cell
        // inside the grid; a 5x4 map counts 12 cells and at most 24 walls.
        for (int y = 0; y < map.height - 1; y++)
            for (int x = 0; x < map.width - 1; x++)
            {
                var node = map.get(x, y);
                if (!node->openBottom) wallCount++;
                if (!node->openRight) wallCount++;
            }

        // The cast truncates, so 24 closed walls give 7 openings. fill stays below the number of
        // closed walls, so a closed wall is always left to pick and the loop ends.
        var fill = (int)(wallCount * 0.3f);
        int count = 0;

        for (; count < fill;)
        {
            var randomX = random.Next(map.width - 1);
            var randomY = random.Next(map.height - 1);
            var side = random.Next(2) == 0;

            var randomCell = map.get(randomX, randomY);
            // Picking a wall that is already open skips count++, so the pick is retried.
            if (side)
            {
                if (randomCell->openRight) continue;
                randomCell->openRight = true;
            }
            else
            {
                if (randomCell->openBottom) continue;
                randomCell->openBottom = true;
            }
            count++;
        }
    }

    unsafe void setOpen(int x, int y, Direction direction, bool value)
    {
        switch (direction)
        {
            case Direction.Left:
                {
                    if (!map.isPointValid(x - 1, y)) throw new Exception();
                    map.get(x - 1, y)->openRight = value;
                    break;
                }
            case Direction.Up:
                {
                    if (!map.isPointValid(x, y - 1)) throw new Exception();
                    map.get(x, y - 1)->openBottom = value;
                    break;
                }
            case Direction.Right:
                map.get(x, y)->openRight = value;
                break;
            case Direction.Down:
                map.get(x, y)->openBottom = value;
                break;
        }
    }

    public unsafe void draw()
    {
        // Each grid row prints as two lines: the cell and its right wall, then its bottom wall and
        // a '#' corner.
        for (int y = 0; y < map.height; y++)
        {
            for (int x = 0; x < map.width; x++)
            {
                Console.Write(' ');
                Console.Write(map.get(x, y)->openRight ? ' ' : '#');
            }
            Console.WriteLine();
            for (int x = 0; x < map.width; x++)
            {
                Console.Write(map.get(x, y)->openBottom ? ' ' : '#');
                Console.Write('#');
            }
            Console.WriteLine();
        }
        Console.WriteLine();
    }


    /// <summary>
    /// A left or up edge off the map reads as closed instead of throwing.
    /// </summary>
    public unsafe bool getOpen(int x, int y, Direction direction)
    {
        switch (direction)
        {
            case Direction.Left:
                {
                    if (!map.isPointValid(x - 1, y)) return false;
                    return map.get(x - 1, y)->openRight;
                }
            case Direction.Up:
                {
                    if (!map.isPointValid(x, y - 1)) return false;
                    return map.get(x, y - 1)->openBottom;
                }
            case Direction.Right:
                return map.get(x, y)->openRight;
            case Direction.Down:
                return map.get(x, y)->openBottom;
            default: throw new Exception();
        }
    }
    public int width => map.width;
    public int height => map.height;
}
