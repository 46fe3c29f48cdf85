/*
 * Holds a song as a flat list of notes.
 */
using System.Collections.Generic;

namespace ElfedoraEngine
{
    public class ElfSong
    {
        public List<Note> notes = new List<Note>();
    }
}
