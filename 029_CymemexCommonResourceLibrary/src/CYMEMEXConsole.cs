/*
 * Static Write and WriteLine methods that take a single string and need no instance.
 */
using System;

using System.Windows;
using System.Windows.Controls;

namespace Cymemex.Common.ResourceLibrary
{
  public static class CYMEMEXConsole
  {
    public static void Write(String s)
    {
    }

    public static void WriteLine(String s)
    {
    }

  }
}
