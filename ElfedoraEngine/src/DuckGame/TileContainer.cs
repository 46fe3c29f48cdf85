/*
 * Keeps tile placements grouped by layer name and draws the Background, Game and Foreground groups
 * on the matching render layers. Deserialize clears the tiles, resets both tileset lists, and
 * reads tileset names and layers from the "tiles" property. It builds each PlacedTile with a
 * reference back to this container. RenderLayer then draws each tile as one grid-sized cell cut
 * from its texture.
 */
namespace DuckGame {
    public class TileContainer : Thing {
        public int depth;

        public void Deserialize(DataChunk pData) {
            // Tiles are cleared here but the layers list is not, so new layer names add to the
            // ones already present.
            tiles.Clear();
            // Both lists restart with a single entry that stays last; each loaded tileset is
            // inserted before it. After reading names a and b, tilesetStrings is [a, b, "@LOAD"].
            tilesetStrings = new System.Collections.Generic.List<string>() { "@LOAD" };
            tilesetSprites = new System.Collections.Generic.List<Sprite>() { "dungeontileset" };
            Data tileData = pData.GetProperty<Data>("tiles");
            System.Collections.Generic.List<Sprite> spriteList = new System.Collections.Generic.List<Sprite>();
            // Stream order: tileset count and names, then for each layer its name, its tile count
            // and its tiles.
            int tilesetCount = tileData.ReadInt();
            for (int index = 0; index < tilesetCount; ++index) {
                string str = tileData.ReadString();
                Sprite sprite = (Sprite)str;
                spriteList.Add(sprite);
                tilesetStrings.Insert(tilesetStrings.Count - 1, str);
                tilesetSprites.Insert(tilesetSprites.Count - 1, sprite);
            }
            int layerCount = tileData.ReadInt();
            for (int index = 0; index < layerCount; ++index) {
                string layer = tileData.ReadString();
                if (!layers.Contains(layer))
                    layers.Add(layer);
                System.Collections.Generic.List<PlacedTile> placedTileList = null;
                // A layer name that appears twice in the stream appends to the same list instead
                // of replacing it.
                if (!tiles.TryGetValue(layer, out placedTileList)) {
                    placedTileList = new System.Collections.Generic.List<PlacedTile>();
                    tiles[layer] = placedTileList;
                }
                int tileCount = tileData.ReadInt();
                for (int tileIndex = 0; tileIndex < tileCount; ++tileIndex) {
                    // PlacedTile.Deserialize reads each tile's fields from the same stream, so
                    // these reads must stay in sequence.
                    PlacedTile placedTile = PlacedTile.Deserialize(tileData, this);
                    placedTileList.Add(placedTile);
                }
            }
        }

        public override void RenderLayer(Layer pLayer) {
            System.Collections.Generic.List<PlacedTile> placedTileList = null;
            // Only these three layer names are drawn here; tiles stored under any other name are
            // kept but not rendered by this method.
            if (pLayer == Layer.Background)
                tiles.TryGetValue("Background", out placedTileList);
            else if (pLayer == Layer.Game)
                tiles.TryGetValue("Game", out placedTileList);
            else if (pLayer == Layer.Foreground)
                tiles.TryGetValue("Foreground", out placedTileList);
            if (placedTileList != null) {
                // The source rectangle is cell (tileX, tileY) of the texture. With a 16x16 grid,
                // tileX 3 and tileY 2 select the 16x16 area at (48, 32).
                foreach (PlacedTile placedTile in placedTileList)
                    Draw.Tex2D(placedTile.texture.texture, placedTile.position, new Rectangle(placedTile.tileX * placedTile.grid.x, placedTile.tileY * placedTile.grid.y, placedTile.grid.x, placedTile.grid.y), Color.White, 0.0f, Vec2.Zero, Vec2.One, -100, false, false);
            }
            base.RenderLayer(pLayer);
        }

        /// <summary>
        /// Placed tiles keyed by layer name, filled by Deserialize and read by RenderLayer.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<PlacedTile>> tiles = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<PlacedTile>>();
        public System.Collections.Generic.List<string> tilesetStrings = new System.Collections.Generic.List<string>() { "@LOAD" };
        public System.Collections.Generic.List<Sprite> tilesetSprites = new System.Collections.Generic.List<Sprite>() { "dungeontileset" };
        public System.Collections.Generic.List<string> layers = new System.Collections.Generic.List<string>()
        {
          "Background",
          "Game",
          "Foreground"
        };
    }
}
