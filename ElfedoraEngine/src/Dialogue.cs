/// <summary>
/// Stores a caption string and a text string, both supplied to the constructor.
/// </summary>
public class Dialogue : DisplayObject
{
    protected string _caption;
    protected string _text;

    public Dialogue(string pCaption, string pText)
    {
        _caption = pCaption;
        _text = pText;
    }

    public void Show(Dialogue pDialogue)
    {

    }

}
