/*
 * One placed note: grid positions, length, start key and its sounding voice.
 */
namespace ElfedoraEngine
{
    public class Note
    {
        public Vec2 position;
        public Vec2 endPosition;
        public float length;
        public ulong lastPlaybar;
        public int startKey;
        public OPLNote oplNote;
    }
}
