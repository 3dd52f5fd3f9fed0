/*
 * Serializable kinds of log writer, with Unknown as zero, the default value.
 */
using System.Runtime.Serialization;


namespace Lanrotor.Common.Logging
{
	[DataContract]
	public enum LogWriterType
	{
		[EnumMember]
		Unknown = 0,

		[EnumMember]
		Originator = 1,

		[EnumMember]
		Relay = 2,

		[EnumMember]
		Collector = 3,
	}
}
