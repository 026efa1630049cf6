/*
 * Overloads of Run that all funnel into the Run<T> taking a Type[]. A single accepted exception
 * type becomes a one-element array, an Action is wrapped as a function returning null, and retries
 * and delayMs pass through unchanged.
 */
using System;

namespace PGui.Util;

public partial class FuncTry
{
    public static T Run<T>( Func<T> action, int retries, int delayMs, Type acceptedException)
        => Run(action, retries, delayMs, [acceptedException]);

    public static void Run(
        Action action, int retries, int delayMs, Type acceptedException)
        => Run(action, retries, delayMs, [acceptedException]);

    public static void Run(
        Action action, int retries, int delayMs, params Type[] acceptedExceptions)
    {
        Run<object>(() =>
        {
            action();
            return null!;
        }, retries, delayMs, acceptedExceptions);
    }
}
