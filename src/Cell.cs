/// <summary>
/// Grid cell flags (visited, open right or bottom side) and four directions.
/// </summary>
public struct Cell
{
    public bool visited;
    public bool openRight;
    public bool openBottom;
}

public enum Direction
{
    Up,
    Down,
    Left,
    Right,
}
