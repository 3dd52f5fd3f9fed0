namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Stores and loads data contracts.
    /// </summary>
    public interface IDataContractSerializer
    {
        void Serialize<T>(T contract);

        T Deserialize<T>();
    }
}
