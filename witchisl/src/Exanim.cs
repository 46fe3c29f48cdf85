/*
 * A UI overlay that plays the rescue card for one name. Two title strips slide in from opposite
 * edges while a card back rises. After a pause the strips slide out, the card flips to the face
 * loaded as "card" plus the name, holds, and fades. The flags step1 to step3 run these phases in
 * order, each gated by its own countdown. When the fade ends, it clears Global.rescueinprogress so
 * Player input and Victim movement can resume, and then removes itself.
 */
using System.Collections.Generic;
using ElfEngine;

internal class ExAnim : Thing
{

    public Sprite cardfront = new Sprite("card", 64, 112);

    public Sprite rescuee = new Sprite("exTitles", 170, 22);

    public Sprite extracted = new Sprite("exTitles", 170, 22);

    public float lerpspeed;

    public float resGoal = 64f;

    public float exGoal = 48f;

    public float cardWidGoal;

    public int step1C = 75;

    public int step2C = 16;

    public int step3C = 112;

    public bool step1;

    public bool step2;

    public bool step3;

    public string vicName = "";

    public ExAnim(string whoIAm)
    {
        this.vicName = whoIAm;
    }

    public override void Initialize()
    {
        this.sprite = new Sprite("card", 0, 0);
        this.sprite.center = new Vec2(32f, 56f);
        this.cardfront = new Sprite("card" + this.vicName, 64, 112);
        // Centres the 64-wide card: with a 256-wide camera both sprites sit at x 96.
        this.sprite.x = (this.cardfront.x = this.level.camera.width / 2f - 32f);
        this.cardfront.y = 32f;
        this.cardfront.center = new Vec2(32f, 56f);
        this.cardfront.scaleX = 0f;
        this.extracted.frame = 1;
        this.rescuee.y = 48f;
        this.extracted.y = 112f;
        this.rescuee.x = 260f;
        this.extracted.x = -174f;
        this.layer = Layer.UI;
        this.sprites.Add(this.rescuee);
        this.sprites.Add(this.extracted);
        this.sprites.Add(this.cardfront);
        this.sprite.y = 256f;
        this.sprite.alpha = 0f;
        this.depth = 100000;
        base.Initialize();
    }

    public override void Update()
    {
        // lerpspeed starts at 0 and ramps toward 20, so the card's rise (at half that rate) and
        // the strip slides start slowly and speed up.
        this.sprite.y = Lerp.Value(this.sprite.y, 32f, this.lerpspeed / 2f);
        this.lerpspeed = Lerp.Value(this.lerpspeed, 20f, 2f);
        this.rescuee.x = Lerp.Value(this.rescuee.x, this.resGoal, this.lerpspeed);
        this.extracted.x = Lerp.Value(this.extracted.x, this.exGoal, this.lerpspeed);
        this.cardfront.scaleY = Lerp.Value(this.cardfront.scaleY, 1f, 0.1f);
        this.cardfront.scaleX = Lerp.Value(this.cardfront.scaleX, this.cardWidGoal, 0.1f);
        // Back and face widths always sum to 1, which gives the flip: a face at 0.3 leaves the
        // back at 0.7.
        this.sprite.scaleX = 1f - this.cardfront.scaleX;
        // The first pause only counts down while both strips sit exactly on their goals.
        if (this.rescuee.x == this.resGoal && this.extracted.x == this.exGoal && !this.step1)
        {
            this.step1C--;
            if (this.step1C < 0)
            {
                this.step1 = true;
                // Restarting the ramp and swapping the goals sends each strip off the edge
                // opposite to the one it entered from.
                this.lerpspeed = -10f;
                this.resGoal = -180f;
                this.exGoal = 260f;
            }
        }

        if (this.step1 && !this.step2)
        {
            this.step2C--;
            if (this.step2C < 0)
            {
                this.step2 = true;
                this.cardWidGoal = 1f;
            }
        }

        if (this.cardfront.scaleX == this.cardWidGoal && this.step2 && !this.step3)
        {
            this.step3C--;
            if (this.step3C < 0)
            {
                this.step3 = true;
                this.cardWidGoal = 1f;
            }
        }

        if (this.step3)
        {
            this.cardfront.alpha = Lerp.Value(this.cardfront.alpha, 0f, 0.05f);
            if (this.cardfront.alpha == 0f)
            {
                Global.rescueinprogress = false;
                this.level.Remove(this);
            }
        }

        base.Update();
    }

    public override void Render()
    {
        base.Render();
    }

    public override void EditorRender()
    {
    }
}
