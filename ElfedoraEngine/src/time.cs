/*
 * Records DateTime.Now when Initialize runs; until then gameStartTime is DateTime's default.
 */
using System;

public static class Time
{
	private static DateTime _gameStartTime;

	public static DateTime gameStartTime
	{
		get
		{
			return Time._gameStartTime;
		}
	}

	public static void Initialize()
	{
		Time._gameStartTime = DateTime.Now;
	}
}
