/*
 * Keeps one process-wide registry of protocols keyed by handle, in a concurrent dictionary so that
 * calls may come from several threads. The internal static Register and Unregister change the
 * singleton's dictionary. They log the outcome and, on success, raise the matching event. Outside
 * code reads the registry through IProtocolManager, by listing the protocols or by looking one up
 * by handle.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Logging;

namespace Lanrotor.Protocol
{
    public sealed class ProtocolManager : IProtocolManager
    {
        private static readonly ProtocolManager s_instance = new ProtocolManager();

        private readonly ConcurrentDictionary<Guid, IProtocol> _protocols = new ConcurrentDictionary<Guid, IProtocol>();

        private ProtocolManager()
        {
        }

        public static IProtocolManager Instance
        {
            get { return s_instance; }
        }

        internal static void Register(IProtocol protocol, ILogWriter logger)
        {
            // TryAdd fails when the handle is already present. The existing entry is kept and an
            // error is logged, but no event is raised.
            if (s_instance._protocols.TryAdd(protocol.Handle, protocol))
            {
                logger.Write(Severity.Debug, string.Format("The ProtocolManager registered new driver {0}\r\n", GetProtocolDescription(protocol)));
                // The event fires only after the protocol is in the dictionary, so handlers can
                // already find it by handle.
                s_instance.Registered.Raise(s_instance, new ProtocolManagerEventArgs(protocol));
            }
            else
            {
                logger.Write(Severity.Error, string.Format("The ProtocolManager failed to register driver {0}\r\n", GetProtocolDescription(protocol)));
            }
        }

        internal static void Unregister(IProtocol protocol, ILogWriter logger)
        {
            IProtocol temp;
            // Removal goes by handle alone, so it removes whatever protocol is stored under that
            // handle. A miss is logged as a warning and raises no event.
            if (s_instance._protocols.TryRemove(protocol.Handle, out temp))
            {
                logger.Write(Severity.Debug, string.Format("The ProtocolManager unregistered driver {0}\r\n", GetProtocolDescription(protocol)));
                s_instance.Unregistered.Raise(s_instance, new ProtocolManagerEventArgs(protocol));
            }
            else
            {
                logger.Write(Severity.Warning, string.Format("The ProtocolManager failed to unregister driver {0}\r\n", GetProtocolDescription(protocol)));
            }
        }

        private static string GetProtocolDescription(IProtocol protocol)
        {
            // The Type field takes the protocol's own ToString text.
            return string.Format("(Handle = {0}, Type = {1}, Version = {2})", protocol.Handle, protocol, protocol.Version);
        }

        IEnumerable<IProtocol> IProtocolManager.Protocols
        {
            // ConcurrentDictionary.Values returns a snapshot, so later registrations do not change
            // a list already taken.
            get { return _protocols.Values; }
        }

        IProtocol IProtocolManager.GetProtocol(Guid handle)
        {
            IProtocol driver;
            if (_protocols.TryGetValue(handle, out driver))
            {
                return driver;
            }

            // An unknown handle throws. TryGetProtocol is the lookup that does not throw.
            throw new InvalidOperationException(string.Format("A Driver with the specified handle ({0}) does not exist.", handle));
        }

        bool IProtocolManager.TryGetProtocol(Guid handle, out IProtocol driver)
        {
            return _protocols.TryGetValue(handle, out driver);
        }

        event EventHandler<ProtocolManagerEventArgs> IProtocolManager.Registered
        {
            add { Registered += value; }
            remove { Registered -= value; }
        }

        event EventHandler<ProtocolManagerEventArgs> IProtocolManager.Unregistered
        {
            add { Unregistered += value; }
            remove { Unregistered -= value; }
        }

        /// <summary>
        /// These events are private and exposed only through the explicit interface events, so only
        /// Register and Unregister can raise them.
        /// </summary>
        private event EventHandler<ProtocolManagerEventArgs> Registered;
        private event EventHandler<ProtocolManagerEventArgs> Unregistered;
    }
}
