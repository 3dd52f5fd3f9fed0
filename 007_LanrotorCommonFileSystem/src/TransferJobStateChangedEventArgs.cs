using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Represents the source of a state change for an <see cref="TransferJob"/> instance.
    /// </summary>
    /// <remarks>
    /// This <see cref="EventArgs"/> instance will appear as the <see cref="EventArgs"/>
    /// instance in the <b>TransferJobStateChanged</b> event on the <see cref="FileSystem"/>
    /// instance the <see cref="TransferJob"/> represents.
    /// </remarks>
    /// <example>
    /// <code>
    /// using System;
    /// using Lanrotor.Common.FileSystem;
    ///
    /// namespace Lanrotor.Common.FileSystem.Samples
    /// {
    ///     public sealed class Program
    ///     {
    ///         static void Main()
    ///         {
    ///             // Lanrotor.Common will need to be manually loaded since we are not using MEF.
    ///             var manager = new FileSystemManager();
    ///             manager.Mount(@"c:\temp");
    ///             var fs = manager.ActiveFileSystems[0];
    ///             fs.TransferJobStateChanged += fs_TransferJobStateChanged;
    ///
    ///             var args = new FileReadArgs(new Address("text.txt"));
    ///
    ///             // Fire and >don't forget< the FileReadOperation...
    ///             var operation = fs.ReadFileAsync(args);
    ///
    ///             // Wait for one of the 3 called-back events to fire (success, abort, or error)...
    ///             Console.ReadLine();
    ///         }
    ///
    ///         static void fs_TransferJobStateChanged(object sender, EventArgs e)
    ///         {
    ///             // Thsi event is directly related to *any* TransferJob's TransferState changed, and includes
    ///             // the ability to differentiate between state happenings (e.g. Running, Completed, Aborted).
    ///             var args = (TransferJobStateChangedEventArgs)e;
    ///             switch(args.State)
    ///             {
    ///                 case TransferState.Completed:
    ///                     Console.WriteLine("Reading file complete!");
    ///                     break;
    ///                 case TransferState.Running:
    ///                     Console.WriteLine("Reading file.");
    ///                     break;
    ///                 case TransferState.Aborted:
    ///                     Console.WriteLine("Reading file aborted.");
    ///                     break;
    ///             }
    ///         }
    ///     }
    /// }
    /// </code>
    /// </example>
    public sealed class TransferJobStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Only the library constructs these arguments. The job is expected to be non-null, and
        /// State carries the state the job moved into, not the state it left. The same job can
        /// therefore appear in several events, one per transition. Handlers receive the job as its
        /// base type and may need to check whether it is an upload or a download.
        /// </summary>
        internal TransferJobStateChangedEventArgs([NotNull] TransferJob job, TransferState state)
        {
            Job = job;
            State = state;
        }

        /// <summary>
        /// Gets the <see cref="TransferJob"/> that represents the instance that changed its state.
        /// </summary>
        /// <value>
        /// The <see cref="TransferJob"/> that represents the instance that changed its state.
        /// </value>
        /// <remarks>
        /// The instance of <see cref="TransferJob"/> that appears here may either be a <see cref="DownloadJob"/>
        /// instance or a <see cref="UploadJob"/> instance, depending on the file operation
        /// that initiated this event.
        /// </remarks>
        public TransferJob Job { [DebuggerStepThrough]get; }

        /// <summary>
        /// Gets the state of the transfer.
        /// </summary>
        /// <value>
        /// The state of the transfer.
        /// </value>
        public TransferState State { [DebuggerStepThrough]get; }
    }
}
