/*
 * Drives the title screen. It resets the shared rescue state for a new run, builds a helicopter
 * from a body and two spinning blade sprites over a mountain backdrop, and sways the camera.
 * Update eases the camera toward goals of plus or minus 20. It flips each goal once the camera
 * passes 5 on x or 8 on y, so the camera turns back well short of the goals. The backdrop is moved
 * with the camera so it stays fixed on screen.
 */
using ElfEngine;

public class Menu : Thing
{
    public string editorGroup = "System";
    public Sprite Helicopter = new Sprite("helicopter", 126, 49);
    public Sprite HeliTopBlade = new Sprite("helitopblade", 100, 24);
    public Sprite HeliTailBlade = new Sprite("helitailblade", 29, 29);
    public Sprite Mountain = new Sprite("mountain", 256, 176);
    public float camSpeed;

    public float camGoalX = 20f;

    public float camGoalY = 20f;

    public override void Initialize()
    {
        this.collisionSize = new Vec2(16f, 16f);
        this.sprite = new Sprite("witch0", 16, 16);
        base.Initialize();
        this.sprite.frame = 3;
        Global.inMenu = true;
        // Each run starts with no rescued names; Player's win check treats an empty list as nobody
        // rescued.
        Global.collectList.Clear();
        Global.rescueinprogress = false;
        this.HeliTopBlade.AddAnimation("spin", 0.4f, true, new int[]
        {
				0,
				1
        });
        this.HeliTopBlade.SetAnimation("spin");
        this.HeliTailBlade.AddAnimation("spin", 0.4f, true, new int[]
        {
				0,
				1
        });
        this.HeliTailBlade.SetAnimation("spin");
        this.HeliTopBlade.alpha = 0.7f;
        this.HeliTailBlade.alpha = 0.7f;
        if (!BelteNex.startInEditor)
        {
            this.sprite.alpha = 0f;
            this.level.camera.position = new Vec2(0f, 0f);
        }

        this.sprites.Add(this.Mountain);
        this.sprites.Add(this.Helicopter);
        this.sprites.Add(this.HeliTopBlade);
        this.sprites.Add(this.HeliTailBlade);
        this.Helicopter.y = 72f;
        this.Helicopter.x = 49f;
        // Blades are placed relative to the body; for example, the tail blade lands at (41, 68).
        this.HeliTailBlade.x = this.Helicopter.x - 8f;
        this.HeliTailBlade.y = this.Helicopter.y - 4f;
        this.HeliTopBlade.x = this.Helicopter.x + 28f;
        this.HeliTopBlade.y = this.Helicopter.y - 8f;
    }

    public override void Update()
    {
        this.level.camera.x = Lerp.Value(this.level.camera.x, this.camGoalX, this.camSpeed);
        this.level.camera.y = Lerp.Value(this.level.camera.y, this.camGoalY, this.camSpeed);
        this.camSpeed = Lerp.Value(this.camSpeed, 0.1f, 0.05f);
        this.Mountain.position = this.level.camera.position;
        // Outside the band of ±6 on x or ±9 on y, camSpeed jumps straight to 1 rather than easing.
        if (this.level.camera.x > 6f || this.level.camera.x < -6f || this.level.camera.y > 9f || this.level.camera.y < -9f)
        {
            this.camSpeed = 1f;
        }

        // Reversing x also zeroes camSpeed, so each horizontal swing restarts slowly; the y swing
        // keeps its speed.
        if (this.level.camera.x >= 5f && this.camGoalX == 20f)
        {
            this.camGoalX = -20f;
            this.camSpeed = 0f;
        }

        if (this.level.camera.x <= -5f && this.camGoalX == -20f)
        {
            this.camGoalX = 20f;
            this.camSpeed = 0f;
        }

        if (this.level.camera.y >= 8f && this.camGoalY == 20f)
        {
            this.camGoalY = -20f;
        }

        if (this.level.camera.y <= -8f && this.camGoalY == -20f)
        {
            this.camGoalY = 20f;
        }

        Keyboard.Pressed(Keys.Space);
        base.Update();
    }
}
