/*
 * Describes a serial port's parity, stop bits, data bits and baud rate as a data-contract object.
 * Its properties are set only by its constructors or by deserialization, and equality and hashing
 * cover all four values.
 */
using System;
using System.IO.Ports;
using System.Runtime.Serialization;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Io
{
   [DataContract]
   public sealed class SerialConfiguration: IEquatable<SerialConfiguration>
   {
      /// <summary>
      /// Eight data bits, no parity and one stop bit at 9600 baud, from the parameterless
      /// constructor.
      /// </summary>
      public static readonly SerialConfiguration Default = new SerialConfiguration();

      public SerialConfiguration()
         : this(Parity.None, StopBits.One, 8, 9600)
      {
      }

      public SerialConfiguration(SerialConfiguration other)
      {
         Contract.ArgumentNotNull(other, nameof(other));
         Parity = other.Parity;
         StopBits = other.StopBits;
         DataBits = other.DataBits;
         BaudRate = other.BaudRate;
      }

      public SerialConfiguration(Parity parity, StopBits stopBits, Int32 dataBits, Int32 baudRate)
      {
         Parity = parity;
         StopBits = stopBits;
         DataBits = dataBits;
         BaudRate = baudRate;
      }

      [DataMember]
      public Parity Parity { get; private set; }

      [DataMember]
      public StopBits StopBits { get; private set; }

      [DataMember]
      public Int32 DataBits { get; private set; }

      [DataMember]
      public Int32 BaudRate { get; private set; }

      public override String ToString()
      {
         return String.Format(
            "{0} (Parity = {1}, StopBits = {2}, DataBits = {3}, BaudRate = {4})",
            GetType().Name,
            Parity,
            StopBits,
            DataBits,
            BaudRate);
      }

      public override Boolean Equals(Object obj)
      {
         // Null, or any object that is not a SerialConfiguration, compares unequal.
         return Equals(obj as SerialConfiguration);
      }

      public override Int32 GetHashCode()
      {
         // XOR of the four hashes: equal configurations always match, though different ones can
         // collide.
         return Parity.GetHashCode()
                ^ StopBits.GetHashCode()
                ^ DataBits.GetHashCode()
                ^ BaudRate.GetHashCode();
      }

      public Boolean Equals(SerialConfiguration other)
      {
         return other != null
                && (Parity == other.Parity
                    && StopBits == other.StopBits
                    && DataBits == other.DataBits
                    && BaudRate == other.BaudRate);
      }
   }
}
