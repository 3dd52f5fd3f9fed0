/*
 * Creates a machine-wide named mutex in the Global namespace, so processes in any session can open
 * it, with an access rule that gives authenticated users full control. It also reports whether
 * this instance created the mutex, which callers can use to detect another running instance.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Threading
{
    public sealed class GlobalMutex : IDisposable
    {
        private readonly bool _isSingleInstance;
        private readonly Mutex _mutex;
        private readonly string _name;

        public GlobalMutex(string name)
        {
            Contract.ArgumentNotNull(name, nameof(name));

            var security = new MutexSecurity();
            var identity = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
            security.AddAccessRule(new MutexAccessRule(identity,
                MutexRights.FullControl,
                AccessControlType.Allow));

            _name = name;
            // If the mutex already exists, createdNew comes back false and this thread does not
            // get the requested initial ownership.
            _mutex = MutexAcl.Create(initiallyOwned: true, name: @"Global\" + name, createdNew: out _isSingleInstance, mutexSecurity: security);
        }

        public bool IsSingleInstance
        {
            get { return _isSingleInstance; }            
        }

        public string Name
        {
            get { return _name; }
        }

        public Mutex WrappedMutex
        {
            get { return _mutex; }
        }

        public static implicit operator Mutex (GlobalMutex t)
        {
            return t._mutex;
        }

        public void Dispose()
        {
            _mutex.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
