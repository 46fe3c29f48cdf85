/*
 * The root chunk of a level file. Its objects and info properties fetch the child chunks stored
 * under the keys "objects" and "info" through GetChunk. The path is a plain field, set and read
 * through SetPath and GetPath.
 */
using System.Collections.Generic;

[MagicNumber(458583459598732851)]
[ChunkVersion(1)]
public class LevelData : DataChunk
{
    public class LevelObjects : DataChunk
    {
        public List<DataChunk> objects = new List<DataChunk>();

        public void Add(DataChunk obj)
        {
            objects.Add(obj);
        }
    }
    public class LevelInfo : DataChunk
    {
        /// <summary>
        /// The defaults are a 16 by 16 grid and an 8 by 8 level size.
        /// </summary>
        public Point gridSize = new Point(16, 16);
        public Point levelSize = new Point(8, 8);
        public List<string> tileGridSizes = new List<string>();
    }
    string _path;
    public void SetPath(string path)
    {
        _path = path;
    }
    public string GetPath()
    {
        return _path;
    }
    public LevelObjects objects
    {
        get
        {
            return GetChunk<LevelObjects>("objects");
        }
    }
    public LevelInfo info
    {
        get
        {
            return GetChunk<LevelInfo>("info");
        }
    }
}
