/*
 * WeakEvent for plain EventArgs, taking all behavior from WeakEvent<EventArgs>.
 */
using System;

namespace Lanrotor.Common
{
	public class WeakEvent : WeakEvent<EventArgs>
	{
		public WeakEvent() : base() { }
	}
}
