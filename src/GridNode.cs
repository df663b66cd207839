/// <summary>
/// A board cell on the snake's path.
/// </summary>
public class GridNode
{
    public int x;
    public int y;

    public GridNode(int x, int y) {
        this.x = x;
        this.y = y;
    }
}
