/*
 * Pairs a run callback with an undo callback and keeps the one or two arguments given at
 * construction. An undo history can then replay or revert any step through IEditorAction's Run and
 * Undo without knowing its parameter types.
 */
using System;


/// <summary>
/// Takes a function as run and undo
/// </summary>
public class EditorAction<T> : IEditorAction
{
    public Action<T> run;
    public Action<T> undo;
    public T parameter;

    public void Run()
    {
        // Each call passes the stored parameter, so a redo repeats the step with the same argument
        // the step was first built with.
        run(parameter);
    }

    public void Undo()
    {
        undo(parameter);
    }

    public EditorAction(Action<T> pRun, Action<T> pUndo, T pParameter)
    {
        run = pRun;
        undo = pUndo;
        parameter = pParameter;
    }
}


/// <summary>
/// Takes a function as run and undo
/// </summary>
public class EditorAction<T, T2> : IEditorAction
{
    public Action<T, T2> run;
    public Action<T, T2> undo;
    public T parameter1;
    public T2 parameter2;

    public void Run()
    {
        run(parameter1, parameter2);
    }

    public void Undo()
    {
        undo(parameter1, parameter2);
    }

    public EditorAction(Action<T, T2> pRun, Action<T, T2> pUndo, T pParameter1, T2 pParameter2)
    {
        run = pRun;
        undo = pUndo;
        parameter1 = pParameter1;
        parameter2 = pParameter2;
    }
}
