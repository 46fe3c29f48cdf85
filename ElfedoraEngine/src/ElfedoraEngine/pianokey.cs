/*
 * One piano key: its sprite frame, plus this and last draw's pressed state.
 */
namespace ElfedoraEngine
{
	public class PianoKey
	{
		public int frame;
		public bool pressed;
		public bool previousPressed;

		public static implicit operator PianoKey(int pKey)
		{
			return new PianoKey
			{
				frame = pKey
			};
		}
	}
}
