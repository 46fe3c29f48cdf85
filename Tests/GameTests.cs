/*
 * Plays the game through the engine fixture: each test builds a level from editor-style data, lets
 * it settle, presses keys one frame at a time and reads the results back from the engine thread.
 * PlayIn resets Global's static state before each level, since that state outlives levels and
 * tests.
 */
using System.Linq;
using Xunit;

[Collection("engine")]
public class GameTests
{
    /// <summary>
    /// Field names and values alternate, the pairs Engine.Data reads two at a time.
    /// </summary>
    private static object[] F(params object[] pFields) { return pFields; }

    /// <summary>
    /// A level in the maze's state: out of the menu, the player ready and the camera settled.
    /// </summary>
    private static Player PlayIn(LevelData pData)
    {
        // Global is static, so a menu, rescue or collection left by an earlier test would carry
        // over without this reset.
        Engine.Do(() => { Global.inMenu = false; Global.rescueinprogress = false; Global.collectList.Clear(); });
        Engine.Load(pData);
        Engine.Frames(100);
        return Engine.Find<Player>("Player");
    }

    [Fact]
    public void TheProgramStartsOnTheTitleScreen()
    {
        Assert.IsType<GameSetup>(Engine.firstLevel);
        // A fresh GameSetup, run for two frames, hands over to the title level, checked by the
        // names of its things.
        Engine.Do(() => Level.current = new GameSetup());
        Engine.Frames(2);
        Level title = Engine.Get(() => Level.current);
        Assert.IsNotType<GameSetup>(title);
        var things = Engine.Get(() => title.all.Select(t => t.GetType().Name).ToList());
        Assert.Contains("Menu", things);
        Assert.Contains("Player", things);
        Assert.Contains("Door", things);
    }

    [Fact]
    public void AMoveIntoAWallIsPushedBackAndAFreeMoveIsOneTile()
    {
        Player p = PlayIn(Engine.Data(("Player", 32, 32, null), ("Wall", 16, 32, F("Walltype", "none"))));
        // The wall is one tile left of the player, so Left leaves x at 32; after 30 frames a free
        // Down moves one 16-pixel tile, to 48.
        Engine.Press(Keys.Left);
        Assert.Equal(32f, Engine.Get(() => p.x));
        Engine.Frames(30);
        Engine.Press(Keys.Down);
        Assert.Equal(48f, Engine.Get(() => p.y));
    }

    [Fact]
    public void BumpingAVictimRescuesItAndKeepsHerOutOfItsTile()
    {
        Player p = PlayIn(Engine.Data(("Player", 32, 32, null), ("Victim", 48, 32, F("victimName", "crab", "MoveType", ""))));
        object victim = Engine.Find<object>("Victim");
        // Bumping the victim at 48 rescues it while the player stays at 32, adds its name to
        // Global.collectList and leaves balloonCount at 3.
        Engine.Press(Keys.Right);
        Assert.Equal(32f, Engine.Get(() => p.x));
        Assert.True((bool)Engine.Get(() => victim.GetType().GetProperty("rescued").GetValue(victim)));
        Assert.Equal(new[] { "crab" }, Engine.Get(() => Global.collectList.ToArray()));
        Assert.Equal(3, Engine.Field(p, "balloonCount"));
    }

    [Fact]
    public void TheCrabTurnsAtAWallInsteadOfWalkingIntoIt()
    {
        // The crab starts at 32 with the wall at 48; after PlayIn's 100 frames its dir is -1, it
        // sits on the 16-pixel grid and no further right than 32.
        PlayIn(Engine.Data(("Player", 160, 128, null), ("Victim", 32, 32, F("victimName", "crab", "MoveType", "crab", "WalkCounter", 5)),
            ("Wall", 48, 32, F("Walltype", "none"))));
        Thing crab = Engine.Find<Thing>("Victim");
        Assert.Equal(-1, Engine.Field(crab, "dir"));
        Assert.Equal(0f, System.Math.Abs(Engine.Get(() => crab.x) % 16));
        Assert.True(Engine.Get(() => crab.x) <= 32f);
    }

    [Fact]
    public void TakingOffAfterARescueLeadsToTheWinScreenAndSpaceBackToTheTitle()
    {
        Player p = PlayIn(Engine.Data(("Player", 32, 32, null), ("Victim", 48, 32, F("victimName", "snake", "MoveType", ""))));
        Engine.Press(Keys.Right);
        // Each wait runs up to 100 rounds of 10 frames and stops as soon as the rescue ends or a
        // WinMenu appears.
        for (int i = 0; i < 100 && Engine.Get(() => Global.rescueinprogress); i++)
            Engine.Frames(10);
        Engine.Press(Keys.Escape);
        for (int i = 0; i < 100 && Engine.Get(() => !Level.current.all.Any(t => t is WinMenu)); i++)
            Engine.Frames(10);
        Assert.Contains(Engine.Get(() => Level.current.all), t => t is WinMenu);
        Assert.Equal(new[] { "snake" }, Engine.Get(() => Global.collectList.ToArray()));

        Engine.Frames(120);
        Engine.Press(Keys.Space);
        Engine.Frames(2);
        Assert.Contains(Engine.Get(() => Level.current.all), t => t is Menu);
    }
}
