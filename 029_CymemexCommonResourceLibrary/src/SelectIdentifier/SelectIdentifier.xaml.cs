/*
 * Lists the results a selection step can return; two of the names reuse existing values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using Microsoft.Win32;

namespace SelectIdentifier
{
    public enum result
    {
        omit,
        cancel,
        acept,
        updateIED,
        quit,
        change,
        /// <summary>
        /// Same value as acept, so the two names compare equal.
        /// </summary>
        select = acept,
        global = updateIED,
    }
}
