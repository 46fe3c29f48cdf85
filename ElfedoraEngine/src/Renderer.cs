/*
 * Queues sprite quads between Begin and End and draws them as batches through the platform
 * renderer in _base. Each draw call takes a pooled SpriteRendererBatchItem, stamps it with a
 * rising draw order and fills in its quad. End sorts the queue by the sort mode and walks it in
 * passes of at most kMaxBatchSize items. It flushes the vertex array and rebinds texture and
 * shader whenever the state changes, and returns each item to the free queue. Draw calls outside a
 * Begin/End pair are ignored, and a second Begin ends the pending batch first.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Manages the storage, depth sorting, and rendering of graphics 
/// </summary>
public class Renderer
{
    #region Private variables

    /// <summary>
    /// Starting size for the item list, the free queue and the platform vertex arrays.
    /// </summary>
    private const int CAPACITY_INIT = 256;

    /// <summary>
    /// short.MaxValue / 6 = 5461 items per pass, so six entries per item stay within
    /// short.MaxValue.
    /// </summary>
    private int kMaxBatchSize { get { return short.MaxValue / 6; } }

    private Platform_Renderer _base;

    /// <summary>
    /// True between Begin and End; each draw method returns early while it is false.
    /// </summary>
    private bool _beginCalled;
    private Tex2D _currentBatchTexture;
    private Shader _currentBatchEffect;
    private Blend _currentBlend;

    /// <summary>
    /// Sequence number stamped on each queued item and reset in End; BackToFront sorting uses it to
    /// keep submission order among equal depths.
    /// </summary>
    private int _drawOrder;

    private int vertexIndex { get { return _base.vertexIndex; } set { _base.vertexIndex = value; } }
    /// <summary>
    /// Nothing in this class changes it, so End sorts by depth, back to front.
    /// </summary>
    private SpriteSortMode _sortMode = SpriteSortMode.BackToFront;

    /// <summary>
    /// Scratch values that DrawTex2D reuses on every call instead of allocating new ones.
    /// </summary>
    private Rectangle _tempRect = new Rectangle(0, 0, 0, 0);
    private Vec2 _texCoordTL = new Vec2(0, 0);
    private Vec2 _texCoordBR = new Vec2(0, 0);

    #endregion
    #region Constructors

    public Renderer()
    {
        _base = Platform_Renderer.System_Create();

        // Each renderer loads the sprite effect as its own default shader.
        _base.defaultSpriteShader = (Platform_Shader)Assets.Load<Shader>("SpriteEffect");

        _base.batchItemList = new System.Collections.Generic.List<SpriteRendererBatchItem>(CAPACITY_INIT);
        _base.freeBatchItemQueue = new System.Collections.Generic.Queue<SpriteRendererBatchItem>(CAPACITY_INIT);

        _base.Porting_Initialize();

        _base.Porting_EnsureArrayCapacity(CAPACITY_INIT);
    }

    #endregion
    #region Public properties

    public Shader shader { get { return (Shader)_base.shader; } set { _base.shader = (Platform_Shader)value; } }
    public Matrix viewMatrix { get { return _base.viewMatrix; } set { _base.viewMatrix = value; } }

    #endregion
    #region Public methods

    public void Begin(Matrix pViewMatrix)
    {
        // Calling Begin twice flushes the batch already queued, under the matrix it was queued
        // with.
        if (_beginCalled)
            End();
        viewMatrix = pViewMatrix;

        // In Immediate mode setup happens at Begin; the other modes do it in End, once all items
        // are queued.
        if (_sortMode == SpriteSortMode.Immediate)
            System_Setup();

        _beginCalled = true;
    }

    public void Begin()
    {
        Begin(viewMatrix);
    }

    /// <summary>
    /// Apply effect to a sprite, while using batch rendering
    /// </summary>
    /// <param name="pItem">The item to apply the shader to</param>
    public void System_ApplyBatchItemData(SpriteRendererBatchItem pItem)
    {
    }

    /// <summary>
    /// Apply any effect changes prior to rendering
    /// </summary>
    public void System_PrepareToRender(SpriteRendererBatchItem pItem)
    {

    }

    private void System_Setup()
    {
        vertexIndex = 0;

        // Capacity is reserved for at most kMaxBatchSize items, since End never sends more than
        // that in one pass.
        int numSprites = _base.batchItemList.Count;
        if (numSprites > kMaxBatchSize)
        {
            numSprites = kMaxBatchSize;
        }

        _base.Porting_EnsureArrayCapacity(numSprites);
        _base.Porting_PrepareToRender();
    }


    public void DrawRepeatingTexture(
        Vec2 pPosition, Vec2 pSize,
        Tex2D pTexture,
        Color pColor,
        float pRotation,
        Vec2 pOrigin,
        int pDepth,
        Shader pShader,
        float pRepeatX,
        float pRepeatY)
    {
        if (!this._beginCalled)
        {
            return;
        }

        SpriteRendererBatchItem batchItem = System_CreateBatchItem();
        batchItem.depth = pDepth;
        batchItem.texture = (Platform_Tex2D)pTexture;
        batchItem.shader = (Platform_Shader)pShader;
        // pRotation goes to Sin and Cos unconverted, so it is taken as radians, whereas DrawTex2D
        // converts from degrees. Texture coordinates run from (0,0) to (pRepeatX, pRepeatY) across
        // the quad, so a repeat of 3 spans coordinates 0 to 3 over pSize.x.
        batchItem.Set(
            pPosition.x, pPosition.y,
            -pOrigin.x, -pOrigin.y,
            pSize.x, pSize.y,
            Math.Sin(pRotation), Math.Cos(pRotation),
            pColor,
            new Vec2(0, 0), new Vec2(pRepeatX, pRepeatY));
    }

    internal void DrawTex2D(
        Tex2D pTexture, Vec4 pDestinationRectangle, Rectangle? pSourceRectangle, Color pColor,
        float pRotation, Vec2 pOrigin, int pDepth, Shader pShader, bool pFlipH, bool pFlipV)
    {
        if (!this._beginCalled)
        {
            return;
        }

        // set source rectangle
        if (pSourceRectangle.HasValue)
        {
            _tempRect = pSourceRectangle.Value;
        }
        else
        {
            _tempRect.x = 0;
            _tempRect.y = 0;
            _tempRect.width = pTexture.width;
            _tempRect.height = pTexture.height;
        }
        // The pixel source rectangle becomes 0..1 coordinates, with each edge pulled 0.00001
        // inward. A 16-pixel cell at x = 16 in a 64-wide texture gives TL.x = 0.25001 and BR.x =
        // 0.49999.
        _texCoordTL.x = _tempRect.x / pTexture.width + 0.00001f;
        _texCoordTL.y = _tempRect.y / pTexture.height + 0.00001f;
        _texCoordBR.x = (_tempRect.x + _tempRect.width) / pTexture.width - 0.00001f;
        _texCoordBR.y = (_tempRect.y + _tempRect.height) / pTexture.height - 0.00001f;

        // XOR with the texture's own flip, so flipping an already flipped texture cancels out.
        pFlipH = pFlipH ^ pTexture.flipH;
        pFlipV = pFlipV ^ pTexture.flipV;

        // A flip swaps the two corners' coordinates on that axis, mirroring the sampled image
        // without moving the quad.
        if (pFlipV)
        {
            float swap = _texCoordBR.y;
            _texCoordBR.y = _texCoordTL.y;
            _texCoordTL.y = swap;
        }
        if (pFlipH)
        {
            float swap = _texCoordBR.x;
            _texCoordBR.x = _texCoordTL.x;
            _texCoordTL.x = swap;
        }

        SpriteRendererBatchItem batchItem = System_CreateBatchItem();
        batchItem.depth = pDepth;
        batchItem.texture = (Platform_Tex2D)pTexture;
        batchItem.shader = (Platform_Shader)pShader;

        // Rotation arrives in degrees here.
        pRotation = Math.DegToRad(pRotation);
        batchItem.Set(
            pDestinationRectangle.x, pDestinationRectangle.y,
            -pOrigin.x, -pOrigin.y,
            pDestinationRectangle.z, pDestinationRectangle.w,
            Math.Sin(pRotation), Math.Cos(pRotation),
            pColor,
            _texCoordTL,
            _texCoordBR);
    }

    public void End()
    {
        if (!this._beginCalled)
        {
            return;
        }
        _beginCalled = false;

        // Non-immediate modes reset vertexIndex and reserve capacity now that the queue is
        // complete.
        if (_sortMode != SpriteSortMode.Immediate)
            System_Setup();

        // Draw batch
        switch (this._sortMode)
        {
            case SpriteSortMode.Texture:
                _base.batchItemList.Sort(new Comparison<SpriteRendererBatchItem>(System_BatchCompareTexture));
                break;
            case SpriteSortMode.FrontToBack:
                _base.batchItemList.Sort(new Comparison<SpriteRendererBatchItem>(System_BatchCompareReverseDepth));
                break;
            case SpriteSortMode.BackToFront:
                // List.Sort is not stable, so System_BatchCompareDepth breaks depth ties with
                // drawOrder.
                _base.batchItemList.Sort(new Comparison<SpriteRendererBatchItem>(System_BatchCompareDepth));
                break;
            default:
                break;
        }

        // Clearing the cached state makes the first item always count as a state change, which
        // binds its texture and shader.
        _currentBatchTexture = null;
        _currentBatchEffect = null;

        int offset = 0;

        // Iterate through the batches, doing short.MaxValue sets of vertices only.
        int batchesLeftToRender = _base.batchItemList.Count;
        // Each pass handles up to kMaxBatchSize items and restarts vertexIndex; 12000 queued items
        // take passes of 5461, 5461 and 1078.
        while (batchesLeftToRender > 0)
        {
            int offsetBase = 0;
            vertexIndex = 0;

            int numBatchesToProcess = batchesLeftToRender;
            if (numBatchesToProcess > kMaxBatchSize)
            {
                numBatchesToProcess = kMaxBatchSize;
            }

            for (int i = 0; i < numBatchesToProcess; i++)
            {
                SpriteRendererBatchItem item = _base.batchItemList[offset];

                // A different texture or shader reference, or a texture blend unlike
                // _currentBlend, starts a new run; textures and shaders are compared by reference,
                // not by contents.
                bool stateChange = ((object)item.texture != (object)_currentBatchTexture || (object)item.shader != (object)_currentBatchEffect || _currentBlend != item.texture.blend);

                // if the texture changed, we need to flush and bind the new texture
                if (stateChange)
                {
                    // Draws everything gathered under the previous state before the new state is
                    // bound.
                    _base.Porting_FlushVertexArray(offsetBase, vertexIndex);

                    // Going from a custom shader back to none restores the platform's default
                    // shader state.
                    if (_currentBatchEffect != null && item.shader == null)
                    {
                        _base.Porting_ReapplyDefaultShaderState();
                    }

                    _currentBatchEffect = (Shader)item.shader;
                    _currentBatchTexture = (Tex2D)item.texture;
                    offsetBase = vertexIndex = 0;
                    _base.Porting_ApplyTexture(0, _currentBatchTexture.platformObject);

                    if (_currentBatchEffect != null)
                        _currentBatchEffect.Apply();
                }

                if (stateChange)
                    _base.Porting_FlushVertexArray(offsetBase, vertexIndex);

                _base.Porting_ApplyBatchItemData(item, stateChange);

                // return item to queue
                item.texture = null;
                item.shader = null;
                _base.freeBatchItemQueue.Enqueue(item);

                offset++;
            }

            // Flushes the final run of this pass.
            _base.Porting_FlushVertexArray(offsetBase, vertexIndex);

            batchesLeftToRender -= numBatchesToProcess;
        } // while (batchesLeftToRender > 0)

        // Emptying the list and resetting drawOrder prepares the next Begin; the items themselves
        // stay in the free queue for reuse.
        _base.batchItemList.Clear();
        _drawOrder = 0;
    }

    #endregion
    #region functions for batch item creation/queueing

    /// <summary>
    /// Takes a pooled item when one is free, or else allocates one; either way it is appended to
    /// the queue with the next drawOrder, and the caller fills in the rest.
    /// </summary>
    private SpriteRendererBatchItem System_CreateBatchItem()
    {
        SpriteRendererBatchItem item;
        if (_base.freeBatchItemQueue.Count > 0)
        {
            item = _base.freeBatchItemQueue.Dequeue();
        }
        else
        {
            item = new SpriteRendererBatchItem();
        }
        _base.batchItemList.Add(item);

        item.drawOrder = _drawOrder++;

        return item;
    }

    #endregion
    #region Sorting stuff

    private static int System_BatchCompareTexture(SpriteRendererBatchItem a, SpriteRendererBatchItem b)
    {
        if (a.texture != b.texture)
            return 1;
        return 0;
    }

    private static int System_BatchCompareDepth(SpriteRendererBatchItem a, SpriteRendererBatchItem b)
    {
        // The depth comparison times 500 outweighs the ±1 drawOrder tie-break. With depths 2 and 1
        // and drawOrders 0 and 5, the result is 500 - 1 = 499, so the depth-2 item still sorts
        // after.
        return a.depth.CompareTo(b.depth) * 500 + a.drawOrder.CompareTo(b.drawOrder);
    }

    private static int System_BatchCompareReverseDepth(SpriteRendererBatchItem a, SpriteRendererBatchItem b)
    {
        // Reverse depth only, so equal depths get no tie-break.
        return b.depth.CompareTo(a.depth);
    }

    #endregion
}

internal class RenderState
{
    public SpriteSortMode sort;
}
