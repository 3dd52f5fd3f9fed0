/*
 * Bundles what a protocol is constructed from into one object: its handle, dispatcher, settings,
 * logger, directory and operation-state provider. The constructor checks its arguments before
 * storing anything. The setters are private, so every value is fixed once the object exists.
 */
using System;
using Lanrotor.Common.FileSystem;
using Lanrotor.Common.Io;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Validation;

namespace Lanrotor.Protocol
{
    public sealed class CreateContext
    {
        public CreateContext(Guid handle, Agent dispatcher, ISettings settings, ILogWriter logger, IDirectory directory, IOperationStateProvider stateController = null)
        {
            Contract.ArgumentNotNull(dispatcher, "dispatcher");
            Contract.ArgumentNotNull(logger, "logger");
            Contract.ArgumentNotNull(settings, "settings");
            // Guid.Empty is refused as a handle. The handle is the key under which ProtocolManager
            // registers a protocol.
            Contract.Argument(handle.CompareTo(Guid.Empty) != 0, "handle", "The handle must not be empty");

            Logger = logger;
            Handle = handle;
            Settings = settings;
            Dispatcher = dispatcher;
            // Directory is not checked, so it may be null here.
            Directory = directory;
            // A null provider is replaced by OperationStateProvider.Default, so StateController is
            // never null.
            StateController = stateController ?? OperationStateProvider.Default;
        }

        public Guid Handle { get; private set; }
        public Agent Dispatcher { get; private set; }
        public IOperationStateProvider StateController { get; private set; }
        public ISettings Settings { get; private set; }
        public ILogWriter Logger { get; private set; }
        public IDirectory Directory { get; private set; }
    }
}
