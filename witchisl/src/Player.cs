/*
 * The player character, moved one 16-pixel cell per key press. A step into a Wall snaps back flush
 * and stuns. A step into a Victim also snaps back and, while balloons remain, rescues it: the name
 * goes into Global.collectList and Global.rescueinprogress freezes input until that victim's card
 * finishes. The camera pans room by room to follow, and Update ends in one of three ways. Dropping
 * through an open Door loads the maze, a finished death fade reloads the title screen, and taking
 * off by balloon leads to the win screen, via a special card when nothing was rescued.
 */
using ElfEngine;

[Editor("PlayerNum")]
public class Player : Thing
{
    public string editorGroup = "PlayerSpawn";

    public float cameraXGoal;

    public float cameraYGoal;

    public float cameraSpeed;

    /// <summary>
    /// Ground shadow under the witch; it is hidden while dropping, flying or fading out.
    /// </summary>
    private Sprite pshadow = new Sprite("shadow", 0, 0);

    /// <summary>
    /// Shadow shown under the balloon during take-off; its fade-out ends the take-off.
    /// </summary>
    private Sprite shadow = new Sprite("shadowforvictim", 0, 0);

    public Sprite balloon = new Sprite("balloon", 16, 24);

    public bool ImDead;

    public bool imReady;

    public bool rescued;

    public bool secretCard;

    public bool firstshake;

    public bool heliJump;

    /// <summary>
    /// Updates since the last 90-degree turn while spinning; starting at 90 makes the first turn
    /// immediate.
    /// </summary>
    public int flipCounter = 90;

    public float flipSpeed = -3f;

    /// <summary>
    /// Rescues left. Each rescue spends one, and reaching 0 forces take-off.
    /// </summary>
    public int balloonCount = 4;

    /// <summary>
    /// Updates before input is accepted; see imReady.
    /// </summary>
    public int readyCount = 60;

    public float leaveSpeed = -2f;

    /// <summary>
    /// Updates spent rising with the inflating balloon before the float-away.
    /// </summary>
    public int raised = 80;

    public int StunCount = 12;

    /// <summary>
    /// Pixels the camera is knocked by on hitting a wall; set to zero on menus.
    /// </summary>
    public int wallPush = 5;

    private Keys takeOff;

    private Keys pushUp;

    private Keys pushDown;

    private Keys pushLeft;

    private Keys pushRight;

    public override void Initialize()
    {

        // Escape triggers the voluntary take-off.
        this.takeOff = Keys.Escape;
        this.pushUp = Keys.Up;
        this.pushDown = Keys.Down;
        this.pushLeft = Keys.Left;
        this.pushRight = Keys.Right;
        this.sprite = "witch0:c(8,16)";
        this.collisionSize = new Vec2(16f, 16f);
        this.sprite.width = 16;
        this.sprite.height = 16;
        base.Initialize();
        this.sprite.AddAnimation("stun", 0.05f, false, new int[]
        {
				2,
				0
        });
        this.sprite.AddAnimation("help", 0.05f, false, new int[]
        {
				3,
				0
        });
        this.sprite.AddAnimation("fly", 0.05f, false, new int[]
        {
				4
        });
        this.sprite.frame = 1;
        this.balloon.scale = 0.6f;
        this.balloon.alpha = 0f;
        this.balloon.y = -12f;
        this.balloon.center = new Vec2(8f, 24f);
        this.shadow.y = -5f;
        this.shadow.alpha = 0f;
        this.sprites.Add(this.balloon);
        this.sprites.Add(this.shadow);
        this.sprites.Add(this.pshadow);
        this.sprite.y = (this.pshadow.y = -3f);
        this.depth = 2;
        if (Global.inMenu)
        {
            this.wallPush = 0;
        }
    }

    public override void Added()
    {
    }

    public override void Update()
    {
        // After 61 updates the witch pops into frame 0 stretched tall, and imReady opens the input
        // gate below.
        this.readyCount--;
        if (this.readyCount < 0 && !this.imReady)
        {
            this.sprite.scaleY = 1.5f;
            this.sprite.scaleX = 0.5f;
            this.sprite.y = -2f;
            this.sprite.frame = 0;
            this.imReady = true;
        }

        // Every update eases the pose back to rest, undoing the squash that each step or bump
        // sets.
        if (!this.rescued)
        {
            this.sprite.y = Lerp.Value(this.sprite.y, -4f, 0.5f);
            this.sprite.scaleY = Lerp.Value(this.sprite.scaleY, 1f, 0.04f);
            this.sprite.scaleX = Lerp.Value(this.sprite.scaleX, 1f, 0.1f);
        }

        // Room camera: goals move in whole screen sizes. With a 256-wide camera and goal 0,
        // reaching x 256 moves the goal to 256. Speed then drops to 0 and climbs back toward 15,
        // so each pan starts slowly.
        if (!Global.inMenu)
        {
            this.level.camera.x = Lerp.Value(this.level.camera.x, this.cameraXGoal, this.cameraSpeed);
            this.level.camera.y = Lerp.Value(this.level.camera.y, this.cameraYGoal, this.cameraSpeed);
            this.cameraSpeed = Lerp.Value(this.cameraSpeed, 15f, 1f);
            if (this.x >= this.cameraXGoal + this.level.camera.width)
            {
                this.cameraXGoal += this.level.camera.width;
                this.cameraSpeed = 0f;
            }

            if (this.x < this.cameraXGoal)
            {
                this.cameraXGoal -= this.level.camera.width;
                this.cameraSpeed = 0f;
            }

            if (this.y >= this.cameraYGoal + this.level.camera.height)
            {
                this.cameraYGoal += this.level.camera.height;
                this.cameraSpeed = 0f;
            }

            if (this.y < this.cameraYGoal)
            {
                this.cameraYGoal -= this.level.camera.height;
                this.cameraSpeed = 0f;
            }

            // The first time the camera settles, it is pushed 5 down once and eases back, giving a
            // one-off jolt.
            if (this.level.camera.x == this.cameraXGoal && this.level.camera.y == this.cameraYGoal && !this.firstshake)
            {
                this.firstshake = true;
                this.level.camera.y += 5f;
                this.cameraSpeed = 0f;
            }
        }

        // && binds tighter than ||, so on a menu input is always read. Elsewhere the camera must
        // be settled, the witch alive and ready, no rescue running and no heliJump. Only one
        // direction is handled per update, in the order left, right, up, down.
        if (this.level.camera.x == this.cameraXGoal && this.level.camera.y == this.cameraYGoal && !this.ImDead && this.imReady && !Global.rescueinprogress && !this.heliJump || Global.inMenu)
        {
            if (Keyboard.Pressed(this.pushLeft))
            {
                // Step first, then resolve overlaps: stepping from x 48 into a wall spanning 32 to
                // 48 resets left to 48, cancelling the move.
                this.x -= 16f;
                this.sprite.flipH = true;
                this.sprite.y = -8f;
                this.sprite.scaleY = 0.9f;
                this.sprite.scaleX = 1.2f;
                Wall wall = Level.CheckRect<Wall>(this.topLeft, this.bottomRight, null);
                if (wall != null)
                {
                    this.left = wall.right;
                    // Knocks the camera off its goal; with cameraSpeed at 0 it then eases back,
                    // giving a bump.
                    this.level.camera.x += this.wallPush;
                    this.cameraSpeed = 0f;
                    this.sprite.animationFrame = 0;
                    this.sprite.SetAnimation("stun");
                }

                Victim victim = Level.CheckRect<Victim>(this.topLeft, this.bottomRight, null);
                // A victim blocks like a wall, and is rescued only if it is not already rescued
                // and a balloon remains.
                if (victim != null)
                {
                    this.left = victim.right;
                    if (!victim.rescued && this.balloonCount > 0)
                    {
                        this.sprite.animationFrame = 0;
                        this.sprite.SetAnimation("help");
                        // Freezes player input and Victim movement until that victim's card clears
                        // the flag.
                        Global.rescueinprogress = true;
                        victim.rescued = true;
                        victim.sprite.scaleX = 0.7f;
                        victim.sprite.scaleY = 1.4f;
                        Global.collectList.Add(victim.victimName);
                        this.balloonCount--;
                    }
                }
            }
            else
            {
                if (Keyboard.Pressed(this.pushRight))
                {
                    // Mirror of the left step: flipH is false, and the witch snaps to the
                    // obstacle's left edge.
                    this.x += 16f;
                    this.sprite.flipH = false;
                    this.sprite.y = -8f;
                    this.sprite.scaleY = 0.9f;
                    this.sprite.scaleX = 1.2f;
                    Wall wall = Level.CheckRect<Wall>(this.topLeft, this.bottomRight, null);
                    if (wall != null)
                    {
                        this.right = wall.left;
                        this.level.camera.x -= this.wallPush;
                        this.cameraSpeed = 0f;
                        this.sprite.animationFrame = 0;
                        this.sprite.SetAnimation("stun");
                    }

                    Victim victim = Level.CheckRect<Victim>(this.topLeft, this.bottomRight, null);
                    if (victim != null)
                    {
                        this.right = victim.left;
                        if (!victim.rescued && this.balloonCount > 0)
                        {
                            this.sprite.animationFrame = 0;
                            this.sprite.SetAnimation("help");
                            Global.rescueinprogress = true;
                            victim.rescued = true;
                            victim.sprite.scaleX = 0.7f;
                            victim.sprite.scaleY = 1.4f;
                            Global.collectList.Add(victim.victimName);
                            this.balloonCount--;
                        }
                    }
                }
                else
                {
                    if (Keyboard.Pressed(this.pushUp) && !this.heliJump)
                    {
                        // Up and down steps resolve against top and bottom edges instead; up has
                        // no door check.
                        this.y -= 16f;
                        this.sprite.y = -8f;
                        this.sprite.scaleY = 0.9f;
                        this.sprite.scaleX = 1.2f;
                        Wall wall = Level.CheckRect<Wall>(this.topLeft, this.bottomRight, null);
                        if (wall != null)
                        {
                            this.top = wall.bottom;
                            this.level.camera.y += this.wallPush;
                            this.cameraSpeed = 0f;
                            this.sprite.animationFrame = 0;
                            this.sprite.SetAnimation("stun");
                        }

                        Victim victim = Level.CheckRect<Victim>(this.topLeft, this.bottomRight, null);
                        if (victim != null)
                        {
                            this.top = victim.bottom;
                            if (!victim.rescued && this.balloonCount > 0)
                            {
                                this.sprite.animationFrame = 0;
                                this.sprite.SetAnimation("help");
                                Global.rescueinprogress = true;
                                victim.rescued = true;
                                victim.sprite.scaleX = 0.7f;
                                victim.sprite.scaleY = 1.4f;
                                Global.collectList.Add(victim.victimName);
                                this.balloonCount--;
                            }
                        }
                    }
                    else
                    {
                        if (Keyboard.Pressed(this.pushDown))
                        {
                            this.y += 16f;
                            this.sprite.y = -8f;
                            this.sprite.scaleY = 0.9f;
                            this.sprite.scaleX = 1.2f;
                            Wall wall = Level.CheckRect<Wall>(this.topLeft, this.bottomRight, null);
                            if (wall != null)
                            {
                                this.bottom = wall.top;
                                this.level.camera.y -= this.wallPush;
                                this.cameraSpeed = 0f;
                                this.sprite.animationFrame = 0;
                                this.sprite.SetAnimation("stun");
                            }

                            // Doors are checked only when stepping down: a closed one blocks and
                            // stuns, and an open one starts the drop to the maze.
                            Door door = Level.CheckRect<Door>(this.topLeft, this.bottomRight, null);
                            if (door != null)
                            {
                                if (!door.open)
                                {
                                    this.bottom = door.top;
                                    this.sprite.animationFrame = 0;
                                    this.sprite.SetAnimation("stun");
                                }
                                else
                                {
                                    this.heliJump = true;
                                }
                            }

                            Victim victim = Level.CheckRect<Victim>(this.topLeft, this.bottomRight, null);
                            if (victim != null)
                            {
                                this.bottom = victim.top;
                                if (!victim.rescued && this.balloonCount > 0)
                                {
                                    this.sprite.animationFrame = 0;
                                    this.sprite.SetAnimation("help");
                                    Global.rescueinprogress = true;
                                    victim.rescued = true;
                                    victim.sprite.scaleX = 0.7f;
                                    victim.sprite.scaleY = 1.4f;
                                    Global.collectList.Add(victim.victimName);
                                    this.balloonCount--;
                                }
                            }
                        }
                    }
                }
            }
        }

        // Also catches a Victim that walked into the witch's cell, rescuing it with no key
        // pressed.
        Victim walker = Level.CheckRect<Victim>(this.topLeft, this.bottomRight, null);
        if (walker != null && !walker.rescued && this.balloonCount > 0)
        {
            this.sprite.animationFrame = 0;
            this.sprite.SetAnimation("help");
            Global.rescueinprogress = true;
            walker.rescued = true;
            walker.sprite.scaleX = 0.7f;
            walker.sprite.scaleY = 1.4f;
            Global.collectList.Add(walker.victimName);
            this.balloonCount--;
        }

        // Falls 1 pixel per update and turns 90 degrees every 4 updates. Past y 256 it leaves the
        // menu state and loads the maze.
        if (this.heliJump)
        {
            this.y += 1f;
            this.flipCounter++;
            this.sprite.center = new Vec2(8f, 8f);
            this.pshadow.alpha = 0f;
            this.sprite.ClearAnimations();
            this.sprite.frame = 2;
            if (this.flipCounter > 3)
            {
                this.flipCounter = 0;
                this.sprite.angle += 90f;
            }

            if (this.y > 256f)
            {
                Global.inMenu = false;
                Level.Load(File.Load<LevelData>(Assets.path + "ludummaze.elfworld"), Level.defaultLevelType);
            }
        }

        // Death sequence, held back while a rescue card plays. The sprite spins while above -4,
        // then lands in frame 1 with a squash and fades out together with its ground shadow.
        if (this.ImDead && !Global.rescueinprogress)
        {
            this.sprite.y = Lerp.Value(this.sprite.y, -3f, this.flipSpeed);
            this.flipSpeed = Lerp.Value(this.flipSpeed, 1f, 0.3f);
            this.sprite.center = new Vec2(8f, 8f);
            this.flipCounter++;
            // Same counter test as the drop: one turn every 4 updates, but only while airborne.
            if (this.flipCounter > 3 && this.sprite.y < -4f)
            {
                this.flipCounter = 0;
                this.sprite.angle += 90f;
            }

            if (this.sprite.frame == 0 && this.sprite.y >= -4f)
            {
                this.sprite.angle = 0f;
                this.sprite.ClearAnimations();
                this.sprite.frame = 1;
                this.sprite.scaleY = 0.8f;
                this.sprite.scaleX = 1.3f;
            }

            if (this.sprite.frame == 1)
            {
                this.sprite.alpha = (this.pshadow.alpha = Lerp.Value(this.sprite.alpha, 0f, 0.03f));
            }
        }

        // Any path that drives the sprite's alpha to 0 returns to the title screen.
        if (this.sprite.alpha <= 0f)
        {
            Level.Load(File.Load<LevelData>(Assets.path + "titlescreen.elfworld"), Level.defaultLevelType);
        }

        // Take-off outside menus when no card is playing: forced once balloons run out, or on
        // request.
        if (!Global.rescueinprogress && !Global.inMenu)
        {
            if (this.balloonCount <= 0 && !this.rescued)
            {
                // The !rescued test stops the forced branch from repeating.
                Global.rescueinprogress = true;
                this.rescued = true;
            }
            else if (Keyboard.Pressed(this.takeOff))
            {
                // Clears any leftover squash before the flying pose.
                this.sprite.scaleX = 1f;
                this.sprite.scaleY = 1f;
                // Setting the flag blocks input for the whole flight; the final step below clears
                // it or holds it.
                Global.rescueinprogress = true;
                this.rescued = true;
            }
        }

        // For the first raised updates the balloon inflates and rises to -36 while the shadow
        // fades in. After that, once the balloon is at full scale, sprite and balloon move by
        // leaveSpeed each update. leaveSpeed starts at -2, so y first grows, then shrinks as
        // leaveSpeed heads to 12.
        if (this.rescued)
        {
            this.sprite.SetAnimation("fly");
            this.balloon.scale = Lerp.Value(this.balloon.scale, 1f, 0.05f);
            this.balloon.alpha = 1f;
            this.depth = 2;
            this.pshadow.alpha = 0f;
            this.layer = Layer.Foreground;
            this.raised--;
            if (this.raised < 0)
            {
                if (this.balloon.scale == 1f)
                {
                    this.sprite.y -= this.leaveSpeed;
                    this.balloon.y -= this.leaveSpeed;
                    this.leaveSpeed = Lerp.Value(this.leaveSpeed, 12f, 0.5f);
                    this.shadow.alpha = Lerp.Value(this.shadow.alpha, 0f, 0.015f);
                }
            }
            else
            {
                this.balloon.y = Lerp.Value(this.balloon.y, -36f, 1f);
                this.sprite.y = Lerp.Value(this.sprite.y, -16f, 0.5f);
                // Lifting shadow.alpha above 0 here, before the check below in the same update,
                // keeps its starting 0 from ending the take-off at once.
                this.shadow.alpha = Lerp.Value(this.shadow.alpha, 1f, 0.2f);
            }
        }

        // Take-off finished. With an empty collectList the list gets "you" and a card for it, so
        // that branch runs only once. secretCard keeps rescueinprogress set until that card's
        // ExAnim clears it, and only then does the win screen load. Otherwise the flag is cleared
        // and the win screen loads straight away.
        if (this.shadow.alpha <= 0f && this.rescued)
        {
            if (Global.collectList.Count == 0)
            {
                Global.collectList.Add("you");
                this.level.Add(new ExAnim("you"));
                this.secretCard = true;
            }

            if (!this.secretCard)
            {
                Global.rescueinprogress = false;
            }

            if (!Global.rescueinprogress)
            {
                Level.Load(File.Load<LevelData>(Assets.path + "winscreen.elfworld"), Level.defaultLevelType);
            }
        }

        base.Update();
    }

    public override void EditorRender()
    {
    }

}
