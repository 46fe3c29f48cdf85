/*
 * A person to rescue, placed in the editor with a name, an optional movement pattern and a step
 * interval. The name selects the sprite and the card that ExAnim shows. While it is not rescued
 * and no rescue is running, a crab walks back and forth and a snake steps around obstacles, one
 * 16-pixel cell each time its countdown runs out. Once Player marks it rescued, it floats away
 * under a balloon, then adds an ExAnim for its name and removes itself.
 */
using System.Collections.Generic;
using ElfEngine;

[Editor(new string[]
{
		"victimName",
		"MoveType",
		"WalkCounter"
})]
internal class Victim : Thing, IEnemy
{
    public string editorGroup = "Enemies";

    public string victimName = "";

    public string MoveType = "";

    private Sprite shadow = new Sprite("shadowforvictim", 0, 0);

    public Sprite balloon = new Sprite("balloon", 16, 24);

    // Set by Player on contact; it switches Update from walking to the float-away.
    public bool rescued { get; set; }

    public float leaveSpeed = -2f;

    public int raised = 80;

    public int WalkCounter = 20;

    // The editor's WalkCounter, kept as the reload value between steps.
    public int walkMax;

    // Crab uses 1 and -1 for right and left; snake uses 1 to 4 for up, right, down, left.
    public int dir = 1;

    public override void Initialize()
    {
        this.collisionSize = new Vec2(16f, 16f);
        // The sprite name is "victim" plus victimName, so each name needs its own sprite asset.
        this.sprite = new Sprite("victim" + this.victimName, 16, 16);
        this.sprite.center = new Vec2(8f, 16f);
        this.balloon.center = new Vec2(8f, 24f);
        base.Initialize();
        this.sprite.y = -4f;
        this.balloon.scale = 0.6f;
        this.balloon.alpha = 0f;
        this.balloon.y = -12f;
        this.sprites.Add(this.balloon);
        this.sprites.Add(this.shadow);
        this.shadow.y = -5f;
        this.shadow.alpha = 0f;
        this.depth = 1;
        this.walkMax = this.WalkCounter;
    }

    public override void Update()
    {
        // Eases back from the squash set by a step or a rescue.
        this.sprite.scaleX = Lerp.Value(this.sprite.scaleX, 1f, 0.05f);
        this.sprite.scaleY = Lerp.Value(this.sprite.scaleY, 1f, 0.05f);
        if (this.rescued)
        {
            this.balloon.scale = Lerp.Value(this.balloon.scale, 1f, 0.05f);
            this.balloon.alpha = 1f;
            this.depth = 2;
            this.sprite.frame = 1;
            this.layer = Layer.Foreground;
            this.raised--;
            // Same float-away as Player's take-off, except the balloon rises to -32 and the shadow
            // fades faster.
            if (this.raised < 0)
            {
                if (this.balloon.scale == 1f)
                {
                    this.sprite.y -= this.leaveSpeed;
                    this.balloon.y -= this.leaveSpeed;
                    this.leaveSpeed = Lerp.Value(this.leaveSpeed, 12f, 0.5f);
                    this.shadow.alpha = Lerp.Value(this.shadow.alpha, 0f, 0.04f);
                }
            }
            else
            {
                this.balloon.y = Lerp.Value(this.balloon.y, -32f, 1f);
                this.sprite.y = Lerp.Value(this.sprite.y, -16f, 0.5f);
                this.shadow.alpha = Lerp.Value(this.shadow.alpha, 1f, 0.2f);
            }
        }
        else
        {
            // Movement pauses while any rescue card is playing.
            if (this.MoveType != "" && !Global.rescueinprogress)
            {
                this.WalkCounter--;
                if (this.WalkCounter < 0)
                {
                    // Any other non-empty MoveType still counts down and squashes but does not
                    // move.
                    if (this.MoveType == "crab")
                    {
                        if (this.dir > 0)
                        {
                            this.sprite.flipH = true;
                        }
                        else
                        {
                            this.sprite.flipH = false;
                        }

                        // Probes the next cell in the walking direction. A Wall or another Victim
                        // there reverses direction for this tick without moving.
                        Wall wall = Level.CheckRect<Wall>(this.topLeft + new Vec2(16 * this.dir, 0f), this.bottomRight + new Vec2(16 * this.dir, 0f), null);
                        Victim victim = Level.CheckRect<Victim>(this.topLeft + new Vec2(16 * this.dir, 0f), this.bottomRight + new Vec2(16 * this.dir, 0f), null);
                        if (wall != null || victim != null)
                        {
                            this.dir *= -1;
                        }
                        else
                        {
                            // Moves a whole cell, keeping the victim on the 16-pixel grid.
                            this.x += 16 * this.dir;
                        }
                    }

                    if (this.MoveType == "snake")
                    {
                        // When blocked, the snake turns clockwise (up, right, down, left, up) and
                        // waits a tick; otherwise it steps on. In an open box it goes up until
                        // blocked, then right until blocked, and so on.
                        if (this.dir == 1)
                        {
                            Wall wall = Level.CheckRect<Wall>(this.topLeft + new Vec2(0f, -16f), this.bottomRight + new Vec2(0f, -16f), null);
                            Victim victim = Level.CheckRect<Victim>(this.topLeft + new Vec2(0f, -16f), this.bottomRight + new Vec2(0f, -16f), null);
                            if (wall != null || victim != null)
                            {
                                this.dir = 2;
                                this.sprite.flipH = true;
                            }
                            else
                            {
                                this.y -= 16f;
                            }
                        }
                        else if (this.dir == 2)
                        {
                            Wall wall = Level.CheckRect<Wall>(this.topLeft + new Vec2(16f, 0f), this.bottomRight + new Vec2(16f, 0f), null);
                            Victim victim = Level.CheckRect<Victim>(this.topLeft + new Vec2(16f, 0f), this.bottomRight + new Vec2(16f, 0f), null);
                            if (wall != null || victim != null)
                            {
                                this.dir = 3;
                            }
                            else
                            {
                                this.x += 16f;
                            }
                        }
                        else if (this.dir == 3)
                        {
                            Wall wall = Level.CheckRect<Wall>(this.topLeft + new Vec2(0f, 16f), this.bottomRight + new Vec2(0f, 16f), null);
                            Victim victim = Level.CheckRect<Victim>(this.topLeft + new Vec2(0f, 16f), this.bottomRight + new Vec2(0f, 16f), null);
                            if (wall != null || victim != null)
                            {
                                this.dir = 4;
                                this.sprite.flipH = false;
                            }
                            else
                            {
                                this.y += 16f;
                            }
                        }
                        else if (this.dir == 4)
                        {
                            Wall wall = Level.CheckRect<Wall>(this.topLeft + new Vec2(-16f, 0f), this.bottomRight + new Vec2(-16f, 0f), null);
                            Victim victim = Level.CheckRect<Victim>(this.topLeft + new Vec2(-16f, 0f), this.bottomRight + new Vec2(-16f, 0f), null);
                            if (wall != null || victim != null)
                            {
                                this.dir = 1;
                            }
                            else
                            {
                                this.x -= 16f;
                            }
                        }
                    }

                    // Adding rather than resetting keeps the rhythm: with WalkCounter 20 the first
                    // step comes after 21 updates, then every 20 (from -1 plus 20 back down to
                    // -1).
                    this.WalkCounter += this.walkMax;
                    // Hop squash on every tick, whether or not the victim moved.
                    this.sprite.scaleX = 1.2f;
                    this.sprite.scaleY = 0.7f;
                }
            }
        }

        // The shadow fade-in above lifts alpha past 0 before this check on the first rescued
        // update, so only a finished float-away reaches here.
        if (this.shadow.alpha <= 0f && this.rescued)
        {
            // Global.rescueinprogress stays set until this ExAnim finishes.
            this.level.Add(new ExAnim(this.victimName));
            this.level.Remove(this);
        }

        base.Update();
    }

    public override void EditorRender()
    {
    }
}
