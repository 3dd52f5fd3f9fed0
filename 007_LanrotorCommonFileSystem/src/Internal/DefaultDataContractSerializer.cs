/*
 * Stores and loads data contracts as XML through a file's own streams. Writing opens the file with
 * Create, so any existing content is replaced. Both directions build a DataContractSerializer for
 * the static type T given at the call.
 */
using System.Runtime.Serialization;

namespace Lanrotor.Common.FileSystem.Internal
{
    /// <summary>
    /// Stores data contracts as XML in a file.
    /// </summary>
    internal static class DefaultDataContractSerializer
    {
        public static void Serialize<T>(IFile file, T contract)
        {
            using (var stream = file.OpenWrite(OpenWriteFlags.Create))
            {
                new DataContractSerializer(typeof(T)).WriteObject(stream, contract);
            }
        }

        public static T Deserialize<T>(IFile file)
        {
            using (var stream = file.OpenRead())
            {
                return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}
