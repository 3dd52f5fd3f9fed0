using System.IO;
using System.Threading.Tasks;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Provides static operations on files.
    /// </summary>
    public static class FileOperation
    {
        /// <summary>
        /// Copies the source file to the target overriding it if existing.
        /// </summary>
        public async static Task CopyAsync(IFile source, IFile target)
        {
            Contract.ArgumentNotNull(source, "source");
            Contract.ArgumentNotNull(target, "target");

            // Checked first so a missing source gives FileNotFound instead of an error from
            // OpenRead.
            if (!source.IsExisting)
                throw new FileSystemException(ExceptionType.FileNotFound, string.Format("The file {0} does not exist.", source.Address.Name));

            using (var output = target.OpenWrite(OpenWriteFlags.Create))
            using (var input = source.OpenRead())
                await input.CopyToAsync(output);
        }

        /// <summary>
        /// Copies the source file to the target overriding it if existing.
        /// </summary>
        public static void Copy(IFile source, IFile target)
        {
            Contract.ArgumentNotNull(source, "source");
            Contract.ArgumentNotNull(target, "target");

            if (!source.IsExisting)
                throw new FileSystemException(ExceptionType.FileNotFound, string.Format("The file {0} does not exist.", source.Address.Name));

            // The target is opened before the source, so a target that cannot be opened fails
            // before the source is read. Create truncates an existing target.
            using (var output = target.OpenWrite(OpenWriteFlags.Create))
            using (var input = source.OpenRead())
                input.CopyTo(output);
        }

        /// <summary>
        /// Moves the source file to the target overriding it if existing.
        /// </summary>
        public static void Move(IFile source, IFile target)
        {
            // Copy then delete, not an atomic move; if Delete fails both files remain.
            Copy(source, target);
            source.Delete();
        }
    }
}
