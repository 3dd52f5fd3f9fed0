/*
 * Holds a four-byte IPv4 address in an array with value semantics: equality, hashing and the ==
 * and != operators compare the four bytes. The Parse methods split text on dots and build each
 * byte digit by digit. IsValid runs the same loop on Int32 chunks to check the dot count and the
 * range before parsing. ToString writes the dotted form back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Collections;
using Lanrotor.Common.Encoding;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Io
{
   public struct InternetAddress: IEquatable<InternetAddress>, IReadOnlyCollection<byte>
   {
      public const Int32 ElementCount = 4;

      public static readonly InternetAddress None = new InternetAddress(new Byte[ElementCount]);

      private readonly Byte[] _bytes;

      /// <summary>
      /// Keeps the caller's array itself, not a copy, so later writes to that array change this
      /// address; ToArray hands out the same array.
      /// </summary>
      public InternetAddress(Byte[] bytes)
      {
         Contract.ArgumentNotNull(bytes, nameof(bytes));
         Contract.Argument(bytes.Length == ElementCount, nameof(bytes), "bytes must have a length of 4.");
         _bytes = bytes;
      }

      public InternetAddress(Byte b0, Byte b1, Byte b2, Byte b3)
      {
         _bytes = new[] {b0, b1, b2, b3};
      }

      public Int32 Count => ElementCount;

      Int32 IReadOnlyCollection<Byte>.Count => Count;

      public Byte this[Int32 index] => _bytes[index];

      Boolean IEquatable<InternetAddress>.Equals(InternetAddress other)
      {
         return Equals(other);
      }

      public Boolean Equals(InternetAddress other)
      {
         return _bytes[0] == other._bytes[0] && _bytes[1] == other._bytes[1] && _bytes[2] == other._bytes[2] && _bytes[3] == other._bytes[3];
      }

      /// <summary>
      /// Each dot moves to the next byte; any other character adds its ParseHex value to ten times
      /// the running byte, cast to Byte. A fourth dot indexes past the array and throws.
      /// </summary>
      public static InternetAddress Parse(String value)
      {
         Contract.ArgumentNotNull(value, nameof(value));
         Int32 i = 0;
         Byte[] bytes = new Byte[ElementCount];
         foreach(Char c in value)
         {
            if(c == '.')
            {
               i += 1;
               continue;
            }
            bytes[i] = (Byte)((bytes[i]*10) + CharacterTraits.ParseHex(c));
         }
         return new InternetAddress(bytes);
      }

      public static InternetAddress Parse(String value, Int32 offset, Int32 length, Char cancellationToken, out Int32 index)
      {
         Byte[] bytes = new Byte[ElementCount];
         Int32 i = 0;
         length += offset;
         while(offset < length)
         {
            Char c = value[offset];
            if(c == '.')
            {
               i += 1;
               offset += 1;
               continue;
            }
            if(c == cancellationToken)
               break;
            bytes[i] = (Byte)((bytes[i]*10) + CharacterTraits.ParseHex(c));
            offset += 1;
         }
         index = offset;
         return new InternetAddress(bytes);
      }

      public static Boolean IsValid(String value)
      {
         Contract.ArgumentNotNull(value, nameof(value));
         Int32 i = 0;
         Int32[] x = new Int32[ElementCount];
         foreach(Char c in value)
         {
            if(c == '.')
            {
               i += 1;
               if(i >= ElementCount)
                  return false;
               continue;
            }
            x[i] = (x[i]*10) + CharacterTraits.ParseHex(c);
         }
         if(i != ElementCount - 1)
            return false;
         if(x.Any(chunk => chunk > 255 || chunk < 0))
            return false;
         return true;
      }

      public Byte[] ToArray()
      {
         return _bytes;
      }

      public override Boolean Equals(Object obj)
      {
         return obj != null && obj.GetType() == GetType() && Equals((InternetAddress)obj);
      }

      public override Int32 GetHashCode()
      {
         return (_bytes[0] << 24) | (_bytes[1] << 16) | (_bytes[2] << 8) | _bytes[3];
      }

      public override String ToString()
      {
         return String.Format("{0}.{1}.{2}.{3}", _bytes[0], _bytes[1], _bytes[2], _bytes[3]);
      }

      IEnumerator<Byte> IEnumerable<Byte>.GetEnumerator()
      {
         return new ArrayEnumerator<Byte>(_bytes);
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return _bytes.GetEnumerator();
      }

      public static Boolean operator ==(InternetAddress x, InternetAddress y)
      {
         return x.Equals(y);
      }

      public static Boolean operator !=(InternetAddress x, InternetAddress y)
      {
         return !x.Equals(y);
      }
   }
}
