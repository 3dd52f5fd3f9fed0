/*
 * Wraps System.WeakReference<T> so that Target reads null once the object is collected, without
 * needing TryGetTarget, and the setter retargets the same reference.
 */
using System;

namespace Lanrotor.Common
{
	public sealed class WeakReference<T>
		where T : class
	{
		private readonly System.WeakReference<T> _weakReference;

		public WeakReference() : this(default(T)) { }

		public WeakReference(T target) => _weakReference = new System.WeakReference<T>(target);

		public T Target
		{
			get
			{
				T target = default(T);
				if (_weakReference.TryGetTarget(out target))
					return target;
				return default(T);
			}
			set { _weakReference.SetTarget(value); }
		}

		/// <summary>
		/// Hands out the wrapped instance itself, so retargeting through either one affects both.
		/// </summary>
		public static implicit operator System.WeakReference<T>(WeakReference<T> typelessWeakReference) => typelessWeakReference._weakReference;
	}
}
