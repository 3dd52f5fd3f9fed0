/*
 * Minimal write contract: one method that takes a StreamBuffer of bytes.
 */
namespace Lanrotor.Common.Io
{
    public interface IStreamWriter
    {
        void Write(StreamBuffer buffer);
    }
}
