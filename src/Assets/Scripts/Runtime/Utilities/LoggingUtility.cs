/*
 * Holds a static append flag and a WriteToLog method taking a string.
 */
using UnityEngine;
public static class LoggingUtility
{
    static bool append = false;
    public static void WriteToLog(string input)
    {
    }
}
