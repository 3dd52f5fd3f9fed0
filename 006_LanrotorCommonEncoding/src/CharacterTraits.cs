namespace Lanrotor.Common.Encoding
{
  /// <summary>
  /// Provides commonly-used characters for encoding purposes.
  /// </summary>
  public static class CharacterTraits
  {
    /// <summary>
    /// Converts the specified character to its equal value in hexadecimal.
    /// </summary>
    /// <returns>
    /// Returns the value in hexadecimal of the specified character.
    /// </returns>
    public static int ParseHex(char c)
    {
      // Accepts both upper and lower case. Any other character returns 0, which cannot be told
      // apart from '0', so callers must validate input first.
      switch (c)
      {
        case '0':
          return 0;
        case '1':
          return 1;
        case '2':
          return 2;
        case '3':
          return 3;
        case '4':
          return 4;
        case '5':
          return 5;
        case '6':
          return 6;
        case '7':
          return 7;
        case '8':
          return 8;
        case '9':
          return 9;
        case 'A':
          return 10;
        case 'B':
          return 11;
        case 'C':
          return 12;
        case 'D':
          return 13;
        case 'E':
          return 14;
        case 'F':
          return 15;
        case 'a':
          return 10;
        case 'b':
          return 11;
        case 'c':
          return 12;
        case 'd':
          return 13;
        case 'e':
          return 14;
        case 'f':
          return 15;
        default:
          return 0;
      }
    }

    /// <summary>
    /// Converts the specified value to its hexadecimal character.
    /// </summary>
    /// <returns>
    /// Returns the character representation of the specified hexadecimal value.
    /// </returns>
    public static char ToHex(int value, char @default = ' ')
    {
      // Emits only upper-case digits. Values outside 0..15 return @default, so ToHex(16) gives '
      // '. A byte needs two calls, for example ToHex(b >> 4) and ToHex(b & 0xF).
      switch (value)
      {
        case 0x0:
          return '0';
        case 0x1:
          return '1';
        case 0x2:
          return '2';
        case 0x3:
          return '3';
        case 0x4:
          return '4';
        case 0x5:
          return '5';
        case 0x6:
          return '6';
        case 0x7:
          return '7';
        case 0x8:
          return '8';
        case 0x9:
          return '9';
        case 0xA:
          return 'A';
        case 0xB:
          return 'B';
        case 0xC:
          return 'C';
        case 0xD:
          return 'D';
        case 0xE:
          return 'E';
        case 0xF:
          return 'F';
        default:
          return @default;
      }
    }
  }
}
