using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Represents a context that is passed to <see cref="IFileSystemManager.Mount"/>,
    /// and holds state information that the <see cref="IFileSystemMounter"/> loader
    /// instance may use to determine how to mount a <see cref="FileSystem"/> instance.
    /// </summary>
    /// <remarks>
    /// The <see cref="IFileSystemMounter"/> instance that will mount the <see cref="FileSystem"/>
    /// instance are discovered via MEF exports. This has the assumption that multiple
    /// <see cref="IFileSystemMounter"/> instances have been exported.
    /// </remarks>
    public sealed class MountContext
    {
        /// <summary>
        /// Gets or sets a value indicating whether the resultant <see cref="IFileSystemMounter"/>
        /// should be mounted to monitor file system changes.
        /// </summary>
        /// <value>
        /// <c>true</c> if the <see cref="IFileSystemMounter"/> should monitor changes; otherwise, <c>false</c>.
        /// </value>
        public bool Monitor { [DebuggerStepThrough]get; set; }

        /// <summary>
        /// Gets or sets the <see cref="IFileSystemLoader"/> instance used to load the mount.
        /// </summary>
        /// <value>
        /// The <see cref="IFileSystemLoader"/> instance used to load the mount.
        /// </value>
        public IFileSystemLoader Loader { [DebuggerStepThrough]get; set; }
    }
}
