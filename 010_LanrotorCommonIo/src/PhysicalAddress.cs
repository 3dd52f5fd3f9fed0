/*
 * Holds a six-byte hardware address with value equality, hex text conversion and conversion to and
 * from the framework's PhysicalAddress. Parse reads hex digits in pairs and skips separators, and
 * ToString writes them back as upper-case hex pairs joined by colons. The multicast methods move
 * the low 23 bits of an IPv4 multicast address into and out of the 01:00:5E form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lanrotor.Common.Collections;
using Lanrotor.Common.Encoding;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Io
{
   public struct PhysicalAddress: IEquatable<PhysicalAddress>, IReadOnlyCollection<Byte>
   {
      private readonly Byte[] _bytes;

      public PhysicalAddress(Byte[] bytes)
      {
         Contract.ArgumentNotNull(bytes, nameof(bytes));
         Contract.Argument(bytes.Length == 6, "Length");
         _bytes = bytes;
      }

      public PhysicalAddress(System.Net.NetworkInformation.PhysicalAddress other)
      {
         Contract.ArgumentNotNull(other, nameof(other));
         _bytes = other.GetAddressBytes();
      }

      Boolean IEquatable<PhysicalAddress>.Equals(PhysicalAddress other)
      {
         return Equals(other);
      }

      public Byte this[Int32 index] => _bytes[index];

      /// <summary>
      /// Exposes the held array itself, so writes through it change the address.
      /// </summary>
      public Byte[] AsArray => _bytes;

      Int32 IReadOnlyCollection<Byte>.Count => Count;

      public Int32 Count => 6;

      public Boolean Equals(PhysicalAddress other)
      {
         return _bytes[0] == other._bytes[0] && _bytes[1] == other._bytes[1] && _bytes[2] == other._bytes[2] && _bytes[3] == other._bytes[3] && _bytes[4] == other._bytes[4] && _bytes[5] == other._bytes[5];
      }

      public System.Net.NetworkInformation.PhysicalAddress Transform()
      {
         return new System.Net.NetworkInformation.PhysicalAddress(_bytes);
      }

      public InternetAddress ToMulticastInternetAddress(Byte b0 = 0, Byte b1 = 0, Byte b2 = 0, Byte b3 = 0)
      {
         return new InternetAddress(new Byte[] {(Byte)(224 | b0), (Byte)((127 & _bytes[3]) | b1), (Byte)(_bytes[4] | b2), (Byte)(_bytes[5] | b3)});
      }

      /// <summary>
      /// Accepts only 17 or 14 characters, as in 01:00:5E:01:02:03 or 0100.5E01.0203. Dots, colons
      /// and spaces are skipped; each even-numbered hex digit sets a high nibble and the next one
      /// completes the byte, so '5','E' gives 0x5E.
      /// </summary>
      public static PhysicalAddress Parse(String value, Int32 offset, Int32 count)
      {
         Contract.ArgumentNotNull(value, nameof(value));
         Contract.Argument(count == 17 || count == 14, nameof(value), "The address string has an invalid length.");
         Int32 i = 0;
         Int32 j = 0;
         Byte[] d = new Byte[6];
         Int32 x = 0;
         count += offset;
         while(offset < count)
         {
            Char c = value[offset];
            offset += 1;
            switch(c)
            {
               case '.':
               case ':':
                  continue;
            }
            if(c == ' ')
               continue;
            if((i & 1) == 0)
            {
               x = CharacterTraits.ParseHex(c) << 4;
            }
            else
            {
               x |= CharacterTraits.ParseHex(c);
               d[j++] = (Byte)x;
            }
            i += 1;
         }
         return new PhysicalAddress(d);
      }

      public static PhysicalAddress Parse(String value)
      {
         return Parse(value, 0, value.Length);
      }

      public static PhysicalAddress FromMulticastInternetAddress(InternetAddress address)
      {
         return FromMulticastInternetAddress(address.ToArray());
      }

      public static PhysicalAddress FromMulticastInternetAddress(System.Net.IPAddress address)
      {
         Contract.ArgumentNotNull(address, nameof(address));
         return FromMulticastInternetAddress(address.GetAddressBytes());
      }

      private static PhysicalAddress FromMulticastInternetAddress(Byte[] bytes)
      {
         const Byte octet = 0x7f;
         return new PhysicalAddress(new Byte[] {1, 0, 0x5e, (Byte)(bytes[1] & octet), bytes[2], bytes[3]});
      }

      public override String ToString()
      {
         return String.Empty + _bytes[0].ToString("X2") + ":" + _bytes[1].ToString("X2") + ":" + _bytes[2].ToString("X2") + ":" + _bytes[3].ToString("X2") + ":" + _bytes[4].ToString("X2") + ":" + _bytes[5].ToString("X2");
      }

      public override Boolean Equals(Object obj)
      {
         return obj != null && obj.GetType() == GetType() && Equals((PhysicalAddress)obj);
      }

      public override Int32 GetHashCode()
      {
         // Uses only the last four bytes, so addresses differing only in the first two share a
         // hash while Equals still tells them apart.
         return 0 | (_bytes[2] << 24) | (_bytes[3] << 16) | (_bytes[4] << 8) | _bytes[5];
      }

      public static Boolean operator ==(PhysicalAddress x, PhysicalAddress y)
      {
         return x.Equals(y);
      }

      public static Boolean operator !=(PhysicalAddress x, PhysicalAddress y)
      {
         return !x.Equals(y);
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return _bytes.GetEnumerator();
      }

      IEnumerator<Byte> IEnumerable<Byte>.GetEnumerator()
      {
         return new ArrayEnumerator<Byte>(_bytes);
      }
   }
}
