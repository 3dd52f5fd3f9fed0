/*
 * Serializable log severity levels, from Debug at 0 up to Critical at 5, so a higher value means a
 * more severe message.
 */
using System.Runtime.Serialization;


namespace Lanrotor.Common.Logging
{
	[DataContract]
	public enum Severity
	{
		[EnumMember]
		Debug = 0,

		[EnumMember]
		Informational = 1,

		[EnumMember]
		Notice = 2,

		[EnumMember]
		Warning = 3,

		[EnumMember]
		Error = 4,

		[EnumMember]
		Critical = 5,
	}
}
