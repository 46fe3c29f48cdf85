/*
 * Pairs in-memory song data with a name; Play hands the song to Music, and Stop stops music only
 * while Music's current song has this name.
 */
using System.IO;

public class Song
{
	private MemoryStream _data;

	private string _name;

	public MemoryStream data
	{
		get
		{
			return this._data;
		}
	}

	public string name
	{
		get
		{
			return this._name;
		}
	}

	public Song(MemoryStream dat, string nam)
	{
		this._data = dat;
		this._name = nam;
	}

	public void Play(bool loop = true)
	{
		Music.Play(this, loop);
	}

	public void Stop()
	{
		if (Music.currentSong == this._name)
		{
			Music.Stop();
		}
	}
}
