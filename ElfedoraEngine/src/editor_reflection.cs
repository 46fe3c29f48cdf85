/*
 * Attribute carrying a list of exposed variable names, given either as separate strings or as one
 * comma-separated string.
 */
using System;

public class Editor : Attribute
{
    public string[] exposedVariables;

    public Editor(params string[] pExposedVariables)
    {
        exposedVariables = pExposedVariables;
    }

    /// <summary>
    /// A single string argument binds here rather than to the params form; spaces are removed
    /// first, so "a, b" becomes ["a", "b"].
    /// </summary>
    public Editor(string pExposedVariables)
    {
        pExposedVariables = pExposedVariables.Replace(" ", "");
        exposedVariables = pExposedVariables.Split(',');
    }
}

public class HideInIDE : Attribute
{
}
