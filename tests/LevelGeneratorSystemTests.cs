/*
 * Checks the maze generator through getOpen, which tells whether a cell's wall in a given
 * direction is open. reachedCells floods out from cell (0,0) along open walls using the steps
 * table, so a count equal to width times height means every cell is connected. walls flattens each
 * cell's right and down walls into one list, which is enough to compare two mazes, since every
 * inner wall is some cell's right or down wall.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class LevelGeneratorSystemTests
{
    static readonly (Direction direction, int dx, int dy)[] steps = { (Direction.Up, 0, -1), (Direction.Down, 0, 1), (Direction.Left, -1, 0), (Direction.Right, 1, 0) };

    static List<bool> walls(LevelGeneratorSystem level)
    {
        var open = new List<bool>();
        for (int y = 0; y < level.height; y++)
            for (int x = 0; x < level.width; x++)
                open.AddRange(new[] { level.getOpen(x, y, Direction.Right), level.getOpen(x, y, Direction.Down) });
        return open;
    }

    [Fact]
    public void generateDrawsAMazeThatReachesEveryCell()
    {
        var output = new StringWriter();
        var console = Console.Out;
        // generate writes its drawing to the console, so the output is redirected, and it is
        // restored in finally even if generate throws.
        Console.SetOut(output);
        var level = new LevelGeneratorSystem();
        try { level.generate(6, 4); }
        finally { Console.SetOut(console); }

        var lines = output.ToString().Split(Environment.NewLine);
        // For 6 by 4 the drawing is expected as 8 lines of 12 characters, two per cell each way,
        // followed by an empty line.
        Assert.All(lines.Take(8), line => Assert.Equal(12, line.Length));
        Assert.Equal("", lines[8]);

        Assert.Equal(6 * 4, reachedCells(level));
        // The left and top borders must stay closed.
        for (int y = 0; y < 4; y++) Assert.False(level.getOpen(0, y, Direction.Left));
        for (int x = 0; x < 6; x++) Assert.False(level.getOpen(x, 0, Direction.Up));

        // A second generate on the same object with another size must again reach all 32 cells.
        level.generate(8, 4);
        Assert.Equal(8 * 4, reachedCells(level));
    }

    static int reachedCells(LevelGeneratorSystem level)
    {
        var reached = new HashSet<(int, int)> { (0, 0) };
        var toVisit = new Stack<(int x, int y)>(reached);
        while (toVisit.Count > 0)
        {
            var (x, y) = toVisit.Pop();
            foreach (var (direction, dx, dy) in steps)
                if (level.getOpen(x, y, direction) && reached.Add((x + dx, y + dy)))
                    toVisit.Push((x + dx, y + dy));
        }
        return reached.Count;
    }

    [Fact]
    public void theSameSizeGivesTheSameMazeWithLoopsOpened()
    {
        var a = new LevelGeneratorSystem();
        var b = new LevelGeneratorSystem();
        a.generate(40, 20);
        b.generate(40, 20);
        Assert.Equal(walls(a), walls(b));
        // A spanning tree over 800 cells opens exactly 799 walls, so any count above that means
        // loops were opened.
        Assert.True(walls(a).Count(open => open) > 40 * 20 - 1);
    }
}
