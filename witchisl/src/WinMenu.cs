/// <summary>
/// Shows up to four collected cards in a row that slide upward one after another after a delay, and
/// returns to the title screen when Space is pressed. Initialize builds the card sprites from
/// Global.collectList and lays them out. Update counts down cardDelay, then moves each card toward
/// YGOAL only after the card before it has arrived.
/// </summary>
public class WinMenu : Thing
{
    public string editorGroup = "System";
    public float YGOAL;
    public Sprite card = new Sprite("card", 64, 112);
    public Sprite card1 = new Sprite("card", 64, 112);
    public Sprite card2 = new Sprite("card", 64, 112);
    public Sprite card3 = new Sprite("card", 64, 112);
    public int cardDelay = 100;
    public float xPadding = 0;
    public override void Initialize()
    {
        collisionSize = new Vec2(16, 16);
        sprite = new Sprite("stairs", 16, 16);
        base.Initialize();
        sprite.frame = 3;
        Global.inMenu = true;
        YGOAL = 32 - y;
        if (Global.collectList.Count > 0)
        {
            card = new Sprite("card" + Global.collectList[0], 64, 112);
            // Each extra card lowers xPadding by 32, half a card width, so the row stays centred
            // on x 128: one card spans 96 to 160, and four span 0 to 256.
            xPadding = 96;
            sprites.Add(card);
        }
        if (Global.collectList.Count > 1)
        {
            card1 = new Sprite("card" + Global.collectList[1], 64, 112);
            xPadding = 64;
            sprites.Add(card1);
        }
        if (Global.collectList.Count > 2)
        {
            card2 = new Sprite("card" + Global.collectList[2], 64, 112);
            xPadding = 32;
            sprites.Add(card2);
        }
        if (Global.collectList.Count > 3)
        {
            card3 = new Sprite("card" + Global.collectList[3], 64, 112);
            xPadding = 0;
            sprites.Add(card3);
        }
        card.y = card1.y = card2.y = card3.y = 180 - y;
        card.x = 0 - x + xPadding;
        card1.x = 64 - x + xPadding;
        card2.x = 128 - x + xPadding;
        card3.x = 192 - x + xPadding;
    }
    public override void Update()
    {
        cardDelay--;
        // Nothing moves until cardDelay drops below zero, which takes 101 updates from its
        // starting value of 100.
        if (cardDelay < 0)
        {
            card.y = Lerp.Value(card.y, YGOAL, 10);
            // A card starts moving only once the one before it has reached or passed YGOAL, which
            // gives the staggered rise.
            if (card.y <= YGOAL)
            {
                card1.y = Lerp.Value(card1.y, YGOAL, 10);
                if (card1.y <= YGOAL)
                {
                    card2.y = Lerp.Value(card2.y, YGOAL, 10);
                    if (card2.y <= YGOAL)
                    {
                        card3.y = Lerp.Value(card3.y, YGOAL, 10);
                    }
                }
            }
        }
        if (Keyboard.Pressed(Keys.Space))
        {
            Level.Load(File.Load<LevelData>(Assets.path + "titlescreen.elfworld"), Level.defaultLevelType);
        }
        base.Update();
    }
}
