/*
 * Splits 32-bit values and pointers into 16-bit halves.
 */
namespace App.Interop
{
  using System;
  using System.Drawing;

  internal class WordHelper
  {
    public struct BoundsLayout
    {
      public Point Location;

      public Size Size;

      public Point ClientLocation;

      public Size MinimumSize;

      public Size MaximumSize;
    }

    public static int GetHighWord(int value)
    {
      // Example: 0x00050003 gives 5. The mask keeps the result in 0..65535 even for negative
      // input, where >> shifts in sign bits.
      return (value >> 16) & 0xFFFF;
    }

    public static int GetHighWordFromPointer(IntPtr value)
    {
      // The pointer is cast to int, so only its low 32 bits are used.
      return GetHighWord((int) ToLong(value));
    }

    public static int GetLowWord(int value)
    {
      return value & 0xFFFF;
    }

    public static int GetLowWordFromPointer(IntPtr value)
    {
      return GetLowWord((int) (long) value);
    }

    internal static long ToLong(IntPtr value)
    {
      return (long)value;
    }
  }
}
