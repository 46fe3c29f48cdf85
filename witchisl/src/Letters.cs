/*
 * One letter of the win-screen title. In play it waits, then fades in while shrinking from double
 * size and sliding from x 22 to 0, with one bounce on arrival.
 */
using ElfEngine;

[Editor("FrameDelay")]
public class Letters : Thing
{
    public string editorGroup = "WinScreen";
    public int FrameDelay;
    public bool alFall;

    public override void Initialize()
    {
        this.collisionSize = new Vec2(16f, 16f);
        this.sprite = new Sprite("wintitle", 16, 16);
        this.sprite.center = new Vec2(8f, 8f);
        base.Initialize();
        // The frame is taken before the scaling below, so FrameDelay 3 shows frame 3 and waits 21
        // updates.
        this.sprite.frame = this.FrameDelay;
        Global.inMenu = true;
        if (!BelteNex.startInEditor)
        {
            this.FrameDelay *= 7;
            this.sprite.alpha = 0f;
            this.sprite.scale = 2f;
            this.sprite.x = 22f;
            this.sprite.y -= 8f;
        }
    }

    public override void Update()
    {
        this.FrameDelay--;
        if (this.FrameDelay < 0)
        {
            this.sprite.alpha = Lerp.Value(this.sprite.alpha, 1f, 0.09f);
            this.sprite.scale = Lerp.Value(this.sprite.scale, 1f, 0.1f);
            this.sprite.x = Lerp.Value(this.sprite.x, 0f, 2f);
            // Once fully opaque, the scale jumps to 1.6 one time and then eases back to 1.
            if (!this.alFall && this.sprite.alpha >= 1f)
            {
                this.alFall = true;
                this.sprite.scale = 1.6f;
            }
        }

        base.Update();
    }
}
