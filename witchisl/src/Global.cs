/*
 * Static state shared by game objects and kept across level loads.
 */
using System.Collections.Generic;

public class Global
{

    public static bool inMenu = true;

    public static bool rescueinprogress = false;

    public static List<string> collectList = new List<string>();
}
