/*
 * Pairs a key with a protocol handle and finds the protocol in ProtocolManager only when it is
 * first asked for. The result is cached in a weak reference so the entry does not keep the
 * protocol alive. If the protocol is not registered yet, or has been collected, each access of
 * Protocol or IsValid looks it up again.
 */
using System;
using Lanrotor.Common;
using Lanrotor.Common.Types;

namespace Lanrotor.Protocol
{
    public sealed class ProtocolTableEntry
    {
        private readonly Lanrotor.Common.WeakReference<IProtocol> _protocol;
        private readonly Variant _key;
        private readonly Guid _handle;

        internal ProtocolTableEntry(Variant key, Guid handle)
        {
            _key = key;
            _handle = handle;
            _protocol = new Lanrotor.Common.WeakReference<IProtocol>();
        }

        public IProtocol Protocol
        {
            get
            {
                GetOrUpdateReference();
                return _protocol.Target;
            }
        }

        public Variant Key
        {
            get { return _key; }
        }

        public Guid Handle
        {
            get { return _handle; }
        }

        public bool IsValid
        {
            get
            {
                GetOrUpdateReference();
                return _protocol.Target != null;
            }
        }

        private void GetOrUpdateReference()
        {
            IProtocol protocol;
            // A lookup happens only while the target is null. A live cached protocol is still
            // returned after it has been unregistered.
            if (_protocol.Target == null && ProtocolManager.Instance.TryGetProtocol(_handle, out protocol))
            {
                _protocol.Target = protocol;
            }
        }
    }
}
