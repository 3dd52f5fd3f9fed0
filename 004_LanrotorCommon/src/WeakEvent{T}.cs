/*
 * Event subscription list that can hold handlers without keeping their targets alive. Add stores
 * the target in a WeakReference and later calls the method through a cached emitted forwarder,
 * while AddStrong keeps the delegate itself. All list changes, and the snapshot taken by Raise,
 * happen under one lock, and handlers run outside it. Entries whose targets were collected are
 * skipped on Raise and pruned on the next add.
 */
using Lanrotor.Common.Validation;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace Lanrotor.Common
{
	public class WeakEvent<T>
		where T : EventArgs
	{
		private readonly object _sync = new object();
		private readonly List<Entry> _entries;

		public WeakEvent()
		{
			_entries = new List<Entry>();
		}

		public void Add(EventHandler<T> handler) => Add(handler as Delegate);

		public void Add(Delegate handler)
		{
			Contract.ArgumentNotNull(handler, nameof(handler));
			// Add accepts any delegate, so the signature is checked here: a void return, exactly
			// the parameters (object, T), and a declaring type that is not compiler-generated,
			// which rejects methods of generated classes such as lambda closures.
			Contract.IsTrue<InvalidOperationException>(handler.Method.ReturnType == typeof(void), () => new InvalidOperationException("The return type must be void."));

			ParameterInfo[] parameters = handler.Method.GetParameters();
			Contract.Argument(parameters.Length, arg => arg == 2, "parameters.Length", "parameters.Length must be 2");
			Contract.Argument(parameters[0], arg => arg.ParameterType == typeof(object), nameof(parameters) + "[0]", "Invalid type");
			Contract.Argument(parameters[1], arg => arg.ParameterType == typeof(T), nameof(parameters) + "[1]", "Invalid type");
			Contract.Argument(handler.Method.DeclaringType, arg => arg.GetCustomAttributes(typeof(CompilerGeneratedAttribute), false).Length == 0, "handler.Method.DeclaringType");

			AddEntryDistinct(new WeakEntry(handler), handler);
		}

		public void AddStrong(EventHandler<T> handler)
		{
			Contract.ArgumentNotNull(handler, nameof(handler));
			// A strong entry keeps the handler and its target alive until it is removed or
			// cleared.
			AddEntryDistinct(new StrongEntry(handler), handler);
		}

		public void Remove(EventHandler<T> handler) => Remove(handler as Delegate);

		public void Remove(Delegate handler)
		{
			Contract.ArgumentNotNull(handler, nameof(handler));
			lock (_sync)
			{
				// Removes every entry matching the handler; a weak entry whose target is gone
				// never matches.
				_entries.RemoveAll(entry => entry.Matches(handler));
			}
		}

		public void Raise(object sender, T e)
		{
			Entry[] entries = null;
			lock (_sync)
			{
				// Copies the list under the lock and invokes outside it, so a handler may Add or
				// Remove without deadlock, and such changes only affect later raises.
				entries = _entries.ToArray();
			}

			foreach (Entry entry in entries)
				entry.Raise(sender, e);
		}

		public void Clear()
		{
			lock (_sync)
			{
				_entries.Clear();
			}
		}

		private void AddEntryDistinct(Entry entry, Delegate handler)
		{
			lock (_sync)
			{
				// Dropping dead entries and any existing match first keeps each handler registered
				// once; re-adding a handler moves it to the end of the call order.
				_entries.RemoveAll(walkEntry => !walkEntry.IsAlive || walkEntry.Matches(handler));
				_entries.Add(entry);
			}
		}

		#region -- Entries --

		private abstract class Entry
		{
			public abstract bool IsAlive { get; }

			public abstract void Raise(object sender, T e);

			public abstract bool Matches(Delegate handler);

			protected Entry() { }
		}

		private sealed class WeakEntry : Entry
		{
			public WeakEntry(Delegate handler)
			{
				Contract.ArgumentNotNull(handler, nameof(handler));
				// An instance method needs a live target; a static method has none, leaving Target
				// null.
				Contract.Argument(handler.Method.IsStatic || handler.Target != null, nameof(handler), "handler is an instance method without target");
				if (!handler.Method.IsStatic && handler.Target != null)
					Target = new WeakReference(handler.Target);
				Method = handler.Method;
			}

			public WeakReference Target { get; }

			public MethodInfo Method { get; }

			/// <summary>
			/// A static handler has no target and so stays alive for as long as the entry exists.
			/// </summary>
			public override bool IsAlive => Target == null || Target.IsAlive;

			public override void Raise(object sender, T e)
			{
				Contract.ArgumentNotNull(Method, "this.Method");
				Contract.ArgumentNotNull(sender, nameof(sender));
				Contract.ArgumentNotNull(e, nameof(e));

				bool targetAlive = false;
				object target = null;
				if (Target == null)
				{
					if (!Method.IsStatic)
						throw new ArgumentException("Target is null but Method is not static");
					targetAlive = true;
				}
				else if (Target.IsAlive)
				{
					target = Target.Target;
					targetAlive = true;
				}

				// A collected target skips the call without error; the entry stays until the next
				// add prunes it.
				if (targetAlive)
					ForwarderProvider.GetForwarder(Method).Invoke(target, sender, e);
			}

			public override bool Matches(Delegate handler)
			{
				Contract.ArgumentNotNull(handler, nameof(handler));
				// Matches the same MethodInfo and the same target object by reference; static
				// handlers match when both targets are null.
				return IsAlive && Method.Equals(handler.Method) && ((handler.Target == null && Target == null) || handler.Target == Target.Target);
			}
		}

		private sealed class StrongEntry : Entry
		{
			public StrongEntry(EventHandler<T> handler)
			{
				Contract.ArgumentNotNull(handler, nameof(handler));
				Handler = handler;
			}

			public EventHandler<T> Handler { get; }

			/// <summary>
			/// The constructor rejects null, so a strong entry is always alive.
			/// </summary>
			public override bool IsAlive => Handler != null;

			public override void Raise(object sender, T e)
			{
				Contract.ArgumentNotNull(Handler, "this.Handler");
				Contract.ArgumentNotNull(sender, nameof(sender));
				Contract.ArgumentNotNull(e, nameof(e));

				// Invoke handler.
				Handler(sender, e);
			}

			public override bool Matches(Delegate handler)
			{
				Contract.ArgumentNotNull(handler, nameof(handler));

				// Delegate equality requires the same method and the same target.
				return handler.Equals(Handler);
			}
		}
		#endregion -- Entries --

		private static class ForwarderProvider
		{
			/// <summary>
			/// One cache for each T, keyed by handler method and shared by every
			/// WeakEvent&lt;T&gt;.
			/// </summary>
			private static readonly Dictionary<MethodInfo, ForwarderDelegate> s_forwarders = new Dictionary<MethodInfo, ForwarderDelegate>();
			private static readonly Type[] ForwarderParameterTypes = new Type[] { typeof(object), typeof(object), typeof(T) };
			private static readonly object s_sync = new object();

			internal delegate void ForwarderDelegate(object target, object sender, T e);

			public static ForwarderDelegate GetForwarder(MethodInfo method)
			{
				ForwarderDelegate forwarder = null;
				lock (s_sync)
				{
					// The lock covers only the dictionary, so two threads that miss at once may
					// both emit a forwarder; the later store replaces the earlier one with an
					// equivalent delegate.
					if (s_forwarders.TryGetValue(method, out forwarder))
						return forwarder;
				}

				// The forwarder takes (target, sender, e) and is owned by the handler's declaring
				// type, which lets it call that type's non-public methods; for a static handler
				// the target argument is simply not loaded.
				DynamicMethod fm = new DynamicMethod("ForwardWeakEventHandler", typeof(void), ForwarderParameterTypes, method.DeclaringType);
				ILGenerator fg = fm.GetILGenerator();

				// Load Method Target
				if (!method.IsStatic)
					fg.Emit(OpCodes.Ldarg_0);

				// Var 1 - Sender
				fg.Emit(OpCodes.Ldarg_1);

				// Var 2 - EventArgs
				fg.Emit(OpCodes.Ldarg_2);

				// Call handler
				fg.EmitCall(OpCodes.Call, method, null);
				fg.Emit(OpCodes.Ret);

				forwarder = (ForwarderDelegate)fm.CreateDelegate(typeof(ForwarderDelegate));
				lock (s_sync)
				{
					s_forwarders[method] = forwarder;
				}

				return forwarder;
			}
		}
	}
}
