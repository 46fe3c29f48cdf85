/*
 * Writes log messages to the trace output and keeps each logged line in memory, grouped by
 * section. A section has a name and a color. The first Log overload takes a section object and
 * uses General when none is given. The second overload finds a section by name, creating and
 * caching it on first use. When BelteNex.sharpDevelop is set, each trace line gets a prefix built
 * from the RGB values of a color.
 */
using System;
using System.Collections.Generic;

public class ConsoleSection
{
	public string name = "";
	
	public Color color = Color.White;
	
	public ConsoleSection( string pName, Color pColor )
	{
		name = pName;
		color = pColor;
	}
	
	public static ConsoleSection General = new ConsoleSection( "GENERAL", Color.Black );
	
	//Engine
	public static ConsoleSection Content = new ConsoleSection( "CONTENT", Color.Blue );
	
	public static ConsoleSection Engine = new ConsoleSection( "ENGINE", Color.Purple );
	
	//Other
	public static ConsoleSection Error = new ConsoleSection( "ERROR", Color.Red );
}

public static class Console
{
    public class Line
    {
        public string text;
        public Exception exception;
        public ConsoleSection section;
    }

    /// <summary>
    /// History for each section, with a list created on the first Log to that section; Line.text
    /// holds the raw message, without the section name or color prefix.
    /// </summary>
    private static Dictionary<ConsoleSection, List<Line>> _lines = new Dictionary<ConsoleSection, List<Line>>();
    /// <summary>
    /// Holds sections created by the string overload, keyed by name, so repeated names share one
    /// ConsoleSection and one history list.
    /// </summary>
    private static Dictionary<string, ConsoleSection> _sections = new Dictionary<string, ConsoleSection>();

    public static void Log(string pText, ConsoleSection pSection = null, Exception pException = null)
	{
        bool isGeneral = false;
        // A null section is stored under General but traced without the "NAME - " prefix.
        if (pSection == null)
        {
            isGeneral = true;
            pSection = ConsoleSection.General;
        }

        List<Line> lines = null;
        if (!_lines.TryGetValue(pSection, out lines))
        {
            _lines[pSection] = lines = new List<Line>();
        }

        string tText = "";

		if(!isGeneral)
		    tText = pSection.name + " - " + pText;
		else
			tText = pText;
        
        if (BelteNex.sharpDevelop)
        {
            // For color (10,20,30) and text "x", the traced line becomes "@_COLOR_@@10,20,30@x".
            if (pSection != null)//this should never be false
                tText = "@_COLOR_@@" + pSection.color.r.ToString() + "," + pSection.color.g.ToString() + "," + pSection.color.b.ToString() + "@" + tText;
        }

		System.Diagnostics.Trace.WriteLine(tText);
        lines.Add(new Line() { text = pText, section = pSection, exception = pException });
	}

    public static void Log(string pText, string pSection, Color pColor, Exception pException = null)
    {
        ConsoleSection cSection = null;
        if(!_sections.TryGetValue(pSection, out cSection))
        {
            // The color is fixed when the name is first seen; later calls with another color keep
            // this section object.
            _sections[pSection] = cSection = new ConsoleSection(pSection, pColor);
        }

        List<Line> lines = null;
        if (!_lines.TryGetValue(cSection, out lines))
        {
            _lines[cSection] = lines = new List<Line>();
        }

        string tText = "";

        if (cSection != null)
            tText = cSection.name + " - " + pText;
        else
            tText = pText;

        if (BelteNex.sharpDevelop)
        {
            // Uses this call's pColor, not the cached section's color, so one section's trace
            // colors can differ from call to call.
            tText = "@_COLOR_@@" + pColor.r.ToString() + "," + pColor.g.ToString() + "," + pColor.b.ToString() + "@" + tText;
        }

        System.Diagnostics.Trace.WriteLine(tText);
        lines.Add(new Line() { text = pText, section = cSection, exception = pException });
    }
}
