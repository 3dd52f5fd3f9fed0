using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.FileSystem.Internal;

namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Provides access to information regarding a logical drive.
    /// This class cannot be inherited.
    /// </summary>
    public sealed class LogicalDrive
    {
        #region Constructors

        /// <summary>
        /// Captures a snapshot of the DriveInfo at construction. Later changes to the drive, such
        /// as removing a disk, are not reflected here.
        /// </summary>
        internal LogicalDrive([NotNull] DriveInfo info)
        {
            Path = Internal.Path.Parse(info.Name);
            Address = Path.ToAddress();
            // Readiness is read once. It decides whether the volume label can be queried below.
            IsMountable = info.IsReady;
            // VolumeLabel is only read for a ready drive, because DriveInfo throws when the drive
            // is not ready.
            if(IsMountable)
            {
                Label = info.VolumeLabel;
            }
            else
            {
                // When the drive is not ready, the drive name (for example "D:\") stands in as the
                // label, so Label always holds the name or the volume label.
                Label = info.Name;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the volume label of the drive.
        /// </summary>
        public string Label { [DebuggerStepThrough]get; }

        /// <summary>
        /// Gets an instance of <see cref="Address"/> that represents this <see cref="LogicalDrive"/> instance.
        /// </summary>
        public Address Address { [DebuggerStepThrough]get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="LogicalDrive"/> instance is mountable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this <see cref="LogicalDrive"/> instance is mountable; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// This is directly related to the underlying <see cref="DriveInfo.IsReady"/> property. The state of
        /// the corresponding <see cref="DriveInfo"/> instance's properties are retrieved with the call to
        /// <see cref="DriveTools.GetLogicalDrives"/>. If the state of the <see cref="DriveInfo"/>
        /// changes (disk removed, for example), one should call <see cref="DriveTools.GetLogicalDrives"/>
        /// again to reobtain the newest drive information.
        /// </remarks>
        public bool IsMountable { [DebuggerStepThrough]get; }

        internal Internal.Path Path { [DebuggerStepThrough]get; }

        #endregion
    }
}
