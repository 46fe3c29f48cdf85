/*
 * Shows dialogue lines from a stack whose top entry is the current one; Show pushes a new line and
 * restarts the shared typing progress. Rendering animates the box open by growing its height, then
 * its width, and marks it opened once fully wide. Only while the box is opened does the update
 * step reveal the text. That step adds one letter every few updates, pauses longer after
 * sentence-ending punctuation followed by a space, and skips runs of spaces. When the stack is
 * empty the box shrinks back and the text is hidden.
 */
using System.Collections.Generic;

public class DialogueCharacter
{
    public Sprite avatar;
    public string name;
    public Font font; //For pixeled fonts
}

public class Talk : IEngineSystem
{
    private List<string> _lines = new List<string> { "" };
    public string text;
    public DialogueCharacter character;

    /// <summary>
    /// Returns the top of the dialogue stack, or null when the stack is empty.
    /// </summary>
    public static Talk current
    {
        get
        {
            if (_dialogues.Count > 0)
            {
                return _dialogues.Peek();
            }

            return null;
        }
    }

    public static void Show(string pText, DialogueCharacter pCharacter = null)
    {
        Talk mDialogue = new Talk();
        mDialogue.text = pText;
        mDialogue.character = pCharacter;
        // The new dialogue is typed out from its first letter.
        _progress = 0;

        _dialogues.Push(mDialogue);
    }

    /// <summary>
    /// The number of characters revealed, shared by all dialogues; Show sets it back to 0.
    /// </summary>
    private static int _progress = 0;
    private static Stack<Talk> _dialogues = new Stack<Talk>();

    /// <summary>
    /// Countdown in update calls until the next letter. It starts at 2, then resets to 4 after each
    /// letter.
    /// </summary>
    private static int _letterWait = 2;


    private static bool _opened = false;


    /// <summary>
    /// x is the box width fraction and y the height fraction; (0.1, 0.2) is the closed size.
    /// </summary>
    private static Vec2 _lerp = new Vec2(0.1f, 0.2f);

    public static void System_Update()
    {
        if (_opened && current != null)
        {
            _letterWait--;
            if (_letterWait <= 0)
            {
                _letterWait = 4;
                _progress++;

                // The guard keeps both indexes inside the text. After ". " the wait becomes 4 + 10
                // = 14 updates, and the following spaces are skipped at once, so the next visible
                // letter appears after that pause.
                if (_progress < current.text.Length && _progress > 0)
                {
                    char mBefore = current.text[_progress - 1];
                    char mAfter = current.text[_progress];

                    if ((mBefore == '.' || mBefore == '?' || mBefore == '!') &&
                        mAfter == ' ')
                    {
                        _letterWait += 10;
                    }

                    while (_progress < current.text.Length && current.text[_progress] == ' ')
                    {
                        _progress++;
                    }
                }
            }
        }
    }

    public static void System_Render()
    {
        if (current != null)
        {
            // The height eases toward full first, and the width only starts once the height passes
            // 0.96. The box counts as opened once the width reaches 0.99, which starts the typing.
            _lerp.y = Lerp.Value(_lerp.y, 1, 0.2f);
            if (_lerp.y > 0.96f)
            {
                _lerp.x = Lerp.Value(_lerp.x, 1, 0.1f);
            }
        }
        else
        {
            // With nothing left to show the text stops at once while the box shrinks.
            _opened = false;
            _lerp.x = Lerp.Value(_lerp.x, 0.1f, 0.1f);
            _lerp.y = Lerp.Value(_lerp.y, 0.2f, 0.2f);
        }

        if (_lerp.y > 0.2f)
        {
            if (_lerp.x >= 0.99f)
            {
                _opened = true;
            }

            // Example with a 320x180 UI: the box is 304 wide and (int)45 + 10 = 55 tall. When
            // fully open it spans from Graphics.height - 63 to Graphics.height - 8, centred
            // horizontally.
            Vec2 mTextBoxSizeMax = new Vec2(Layer.UI.width - 16f, (int)(Layer.UI.height / 4f) + 10);
            Vec2 mPositionMin = new Vec2(Layer.UI.width / 2f - (mTextBoxSizeMax.x * _lerp.x) / 2, Graphics.height - (mTextBoxSizeMax.y / 2 + 8) - (mTextBoxSizeMax.y / 2 * _lerp.y));
            Vec2 mPositionMax = new Vec2(Layer.UI.width / 2f + (mTextBoxSizeMax.x * _lerp.x) / 2, Graphics.height - (mTextBoxSizeMax.y / 2 + 8) + (mTextBoxSizeMax.y / 2 * _lerp.y));

            Draw.UIDialogueBox(mPositionMin, mPositionMax, Color.White);

            if (_opened == true)
            {
                if (current.character != null)
                {
                    if (current.character.name != null)
                    {
                        float mCaptionWidth = Style.currentStyle.dialogueBox.caption.GetWidth(current.character.name);

                        Vec2 mPositionMin2 = mPositionMin + new Vec2(6, -11);
                        // The name caption sits just above and to the right of the box's top-left
                        // corner, sized to the name's width plus 16.
                        Vec2 mPositionMax2 = mPositionMin + new Vec2(mCaptionWidth + 16, 6);

                        Draw.UIDialogueBox(mPositionMin2, mPositionMax2, Color.LightBlue);

                        Draw.Text(current.character.name, mPositionMin2 + new Vec2(6, 6), Style.currentStyle.dialogueBox.caption);
                    }

                    if (current.character.avatar != null)
                    {
                        if (Style.currentStyle.dialogueBox.avatarOnTop)
                        {
                            // The second assignment replaces the first, so the avatar is drawn at
                            // a quarter of its size.
                            current.character.avatar.scale = 48f / current.character.avatar.width;
                            current.character.avatar.scale = 0.25f;
                            current.character.avatar.flipH = true;

                            Draw.Sprite(current.character.avatar, new Vec2(mPositionMax.x - current.character.avatar.width * current.character.avatar.scale.x, mPositionMin.y - current.character.avatar.height * current.character.avatar.scale.y), -1);
                        }
                        else
                        {
                            current.character.avatar.scale = 48f / current.character.avatar.width;
                            current.character.avatar.scale = 0.25f;
                            Draw.Sprite(current.character.avatar, mPositionMin + new Vec2(8, 8));
                            // An avatar at the side moves the text right by 54 and narrows the
                            // wrap width by 32.
                            mPositionMin.x += 48 + 6;
                            mTextBoxSizeMax.x -= 32;
                        }
                    }
                }

                Vec2 mTextDrawPosition = mPositionMin + new Vec2(8, 8);
                // Capping drawn characters at _progress gives the typing effect; text wraps at the
                // box width minus 64.
                Style.Text mTextStyle = new Style.Text { scale = 1, numCharactersToDraw = _progress, wrapWidth = (int)(mTextBoxSizeMax.x - 64), lineSpacing = 2 };
                Draw.Text(current.text, mTextDrawPosition, mTextStyle);
            }
        }
        else
        {
            // A collapsed box is no longer opened, so typing stops until the box opens again.
            _opened = false;
        }
    }


}

class DialogueTree
{

}
