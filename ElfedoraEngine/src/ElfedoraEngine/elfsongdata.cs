/*
 * A song data chunk that also carries the path it is saved under.
 */
namespace ElfedoraEngine
{
	[ChunkVersion((ushort)1)]
	[MagicNumber(458583459598732851uL)]
	public class ElfSongData : DataChunk
	{
		private string _path;

		public void SetPath(string path)
		{
			_path = path;
		}

		public string GetPath()
		{
			return _path;
		}
	}
}
