/// <summary>
/// Exposes a rescued flag that implementing types let callers read and set.
/// </summary>
interface IEnemy
{
    bool rescued { get; set; }
}
