/*
 * Callback contract for the owner of a socket. It exposes the Socket and receives one completion
 * call per kind of finished asynchronous operation. Each call carries the SocketTask, any
 * transferred count, endpoint or accepted socket, and the SocketError result.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Lanrotor.Common.Io.Impl
{
    internal interface ISocketHolder
    {
        Socket Socket { get; }
        void ReceiveCompleted(SocketTask task, Byte[] buffer, Int32 count, SocketError error);
        void ReceiveFromCompleted(SocketTask task, Byte[] buffer, Int32 count, IPEndPoint endpoint, SocketError error);
        void SendCompleted(SocketTask task, Int32 count, SocketError error);
        void SendToCompleted(SocketTask task, Int32 count, IPEndPoint endpoint, SocketError error);
        void ConnectCompleted(SocketTask task, IPEndPoint endpoint, SocketError error);
        void AcceptCompleted(SocketTask task, Socket acceptSocket, SocketError error);
        void DisconnectCompleted(SocketTask task, SocketError error);
    }
}
