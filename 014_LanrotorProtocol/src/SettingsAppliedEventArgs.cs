using System;
using System.Collections.Generic;

namespace Lanrotor.Protocol
{
    /// <summary>
    /// Names the settings changed since the previous Apply.
    /// </summary>
    public sealed class SettingsAppliedEventArgs : EventArgs
    {
        internal SettingsAppliedEventArgs(IEnumerable<string> names)
        {
            Names = names;
        }

        public IEnumerable<string> Names { get; private set; }
    }
}
