/*
 * Gives access to a serializer of data contracts; a resource file returns itself as its own.
 */
namespace Lanrotor.Common.FileSystem
{
    public interface IDataContractSerializerProvider
    {
        IDataContractSerializer DataContractSerializer { get; }
    }
}
