/// <summary>
/// Editor settings chunk holding the last saved or opened file path.
/// </summary>
[MagicNumber(594976830456821986)]
[ChunkVersion(1)]
public class EditorProperties : DataChunk
{
    public string previouslyOpenedFile = "";
}
