/*
 * One tile placed in the editor, written to and read from Data in a fixed order, with helpers that
 * locate its cell in the tileset sprite.
 */
using DuckGame;
public class PlacedTile
{
    public Vec2 position;
    public Sprite texture;
    public Point grid;
    public int tile;
    public Data Serialize(LevelEditor pEditor)
    {
        Data d = new Data(false);
        Serialize(d, pEditor);
        d.SeekToStart();
        return d;
    }
    public void Serialize(Data pData, LevelEditor pEditor)
    {
        pData.Write(position);
        pData.Write(grid);
        pData.Write(tile);
        // The sprite is stored as its index in the editor's tileset list. Deserialize must read
        // these four values in the same order.
        pData.Write(pEditor._tilesetSprites.IndexOf(texture));
    }
    public static PlacedTile Deserialize(Data pData, TileContainer pContainer)
    {
        PlacedTile t = new PlacedTile
        {
            position = pData.Read<Vec2>(),
            grid = pData.Read<Point>(),
            tile = pData.Read<int>()
        };
        var id = pData.Read<int>();
        // An index outside the list falls back to the last sprite. This includes -1, written when
        // the sprite was not found on save.
        if (id >= pContainer.tilesetSprites.Count || id < 0)
            id = pContainer.tilesetSprites.Count - 1;
        t.texture = pContainer.tilesetSprites[id];
        return t;
    }
    public int tileX
    {
        get
        {
            // Cells are numbered by rows. A 64-wide texture with 16-wide cells has 4 columns, so
            // tile 6 is column 2, row 1. A texture narrower than one cell gives 0.
            int columns = texture.width / grid.x;
            if (columns == 0)
            {
                return 0;
            }
            return tile % columns;
        }
    }
    public int tileY
    {
        get
        {
            int columns = texture.width / grid.x;
            if (columns == 0)
            {
                return 0;
            }
            return tile / columns;
        }
    }
    public Rectangle rect
    {
        get
        {
            return new Rectangle(position.x, position.y, grid.x, grid.y);
        }
    }
}
