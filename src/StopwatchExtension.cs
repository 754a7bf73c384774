/*
 * Measures elapsed time with Stopwatch. Time runs the action synchronously and returns its
 * milliseconds; if the action throws, nothing is returned. The debug helpers are compiled into
 * callers only when DEBUG is defined, and each restarts the given stopwatch from zero so the next
 * interval starts fresh.
 */
using System;
using System.Diagnostics;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// A helper class to time execution of a code block.
    /// </summary>
    /// <example>
    /// StopwatchExtension.Time("message", ()=>
    /// {
    /// 	// DoSomething()
    /// });
    /// </example>
    public static class StopwatchExtension
    {
        public static long Time(string message, Action action)
        {
            Stopwatch watch = Stopwatch.StartNew();

            action();

            watch.Stop();

            return watch.ElapsedMilliseconds;
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this Stopwatch stopwatch, string message)
        {
            stopwatch.Stop();
            var elasped = stopwatch.ElapsedMilliseconds;
            stopwatch.Reset();
            stopwatch.Start();
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrintTicks(this Stopwatch stopwatch, string message)
        {
            stopwatch.Stop();
            stopwatch.Reset();
            stopwatch.Start();
        }
    }
}
