/*
 * A solid 16-by-16 cell that Player steps and Victim moves are tested against through
 * Level.CheckRect.
 */
using ElfEngine;

[Editor("Walltype")]
internal class Wall : Thing
{
    public string editorGroup = "Walls";
    public string Walltype = "none";

    public override void Initialize()
    {
        this.collisionSize = new Vec2(16f, 16f);

        base.Initialize();
    }

    public override void Render()
    {
        base.Render();
    }

    public override void EditorRender()
    {
        // Editor marker: a half-transparent blue square over the cell.
        Draw.Rect(this.position, this.position + new Vec2(16f, 16f), Color.Blue * 0.5f, 1, true, 1f);
    }
}
