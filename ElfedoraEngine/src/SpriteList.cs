/*
 * Groups sprites so they render under one shared transform: the list's own transform, plus an
 * optional offset, is passed to each sprite in insertion order.
 */
using System.Collections.Generic;

public class SpriteList : HasTransform
{
    public List<Sprite> sprites
    {
        get
        {
            return _sprites;
        }
    }
    public Sprite this[int key]
    {
        get
        {
            return sprites[key];
        }
    }

    List<Sprite> _sprites = new List<Sprite>();

    public SpriteList(params Sprite[] pSprites)
    {
        // Copies the params array, replacing the initializer's empty list; calling with no
        // arguments gives an empty list.
        _sprites = new List<Sprite>(pSprites);
    }

    public int Add(Sprite pSprite)
    {
        _sprites.Add(pSprite);
        // Returns the new sprite's position; removing an earlier sprite shifts it down by one.
        return _sprites.Count - 1;
    }

    public void Remove(Sprite pSprite)
    {
        _sprites.Remove(pSprite);
    }

    public void Remove(int pIndex)
    {
        _sprites.RemoveAt(pIndex);
    }

    public override void System_RenderTransformed(Transform pTransformOffset = null)
    {
        Transform transform = this.transform;
        if (!ReferenceEquals(pTransformOffset, null))
            transform += pTransformOffset;
        foreach (Sprite sprite in _sprites)
        {
            sprite.System_RenderTransformed(transform);
        }
    }
}
