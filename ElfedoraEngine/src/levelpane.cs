/// <summary>
/// A pane with no members of its own, so its behaviour is whatever Pane supplies.
/// </summary>
class LevelPane : Pane
{

}
