/*
 * Empty base context; subclasses add data, and Default serves when none is needed.
 */
using Lanrotor.Common.Collections;


namespace Lanrotor.Common.Validation
{
	public class ValidationContext
	{
		public static readonly ValidationContext Default = new ValidationContext();

		protected ValidationContext() { }
	}
}
