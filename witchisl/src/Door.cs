/*
 * A door tile that opens by itself. After a countdown its door sprite slides left until it rests
 * exactly at x -32; then the base sprite is hidden and open turns true. Player reads open when
 * stepping down onto it: a closed door blocks the step, and an open one starts heliJump.
 */
using ElfEngine;

internal class Door : Thing
{
    public string editorGroup = "Walls";

    public Sprite door = new Sprite("helidoor", 32, 20);

    public bool open;

    /// <summary>
    /// Reaches -1 on the 165th Update, which is when the slide begins.
    /// </summary>
    public int opencounter = 164;

    public override void Initialize()
    {
        this.collisionSize = new Vec2(32f, 16f);
        this.sprite = new Sprite("doorSafety", 38, 24);
        base.Initialize();
        this.sprite.y = -25f;
        this.sprite.x = -3f;
        this.sprites.Add(this.door);
        this.door.y = -20f;
        this.depth = 100;
    }

    public override void Update()
    {
        this.opencounter--;
        if (this.opencounter < 0)
        {
            this.door.x = Lerp.Value(this.door.x, -32f, 1f);
        }

        if (this.door.x == -32f)
        {
            this.sprite.alpha = 0f;
            this.open = true;
        }
    }

    public override void Render()
    {
        base.Render();
    }

    public override void EditorRender()
    {
        Draw.Rect(this.position, this.position + new Vec2(32f, 16f), Color.Blue * 0.5f, 1, true, 1f);
    }
}
