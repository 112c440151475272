/*
 * Holds two shared static string-to-int maps; both stay null until assigned.
 */
using System.Collections.Generic;

internal class SymbolTables
{
    internal static Dictionary<string, int> SymbolIndex;
    internal static Dictionary<string, int> LabelIndex;
}
