using System.Net;
using System.Net.Sockets;

namespace ObroLor.Core.Communication
{
    /// <summary>
    /// One accepted connection. Start keeps the socket and receives until the peer closes; the bytes
    /// that OnRecv does not consume stay in front of the next read.
    /// </summary>
    public abstract class Session
    {
        Socket _socket = null!;
        SocketAsyncEventArgs _recvArgs = new SocketAsyncEventArgs();

        /// <summary>
        /// Large enough for one whole packet of the largest size that a 2-byte header allows.
        /// </summary>
        byte[] _recvBuffer = new byte[ushort.MaxValue];
        int _readPos = 0;
        int _writePos = 0;

        public void Start(Socket socket)
        {
            _socket = socket;
            _recvArgs.Completed += new EventHandler<SocketAsyncEventArgs>(OnRecvCompleted);
            RegisterRecv();
        }

        public abstract void OnConnected(EndPoint endPoint);

        /// <summary>
        /// Returns how many bytes of the buffer were consumed.
        /// </summary>
        public abstract int OnRecv(ArraySegment<byte> buffer);

        private void RegisterRecv()
        {
            // Move what OnRecv left to the front of the buffer
            int dataSize = _writePos - _readPos;
            Array.Copy(_recvBuffer, _readPos, _recvBuffer, 0, dataSize);
            _readPos = 0;
            _writePos = dataSize;

            _recvArgs.SetBuffer(_recvBuffer, _writePos, _recvBuffer.Length - _writePos);
            bool pending = _socket.ReceiveAsync(_recvArgs);
            if (pending == false)
                OnRecvCompleted(null, _recvArgs);
        }

        private void OnRecvCompleted(object? sender, SocketAsyncEventArgs args)
        {
            if (args.BytesTransferred > 0 && args.SocketError == SocketError.Success)
            {
                try
                {
                    _writePos += args.BytesTransferred;
                    _readPos += OnRecv(new ArraySegment<byte>(_recvBuffer, _readPos, _writePos - _readPos));
                    RegisterRecv();
                }
                catch (System.Exception ex)
                {
                    LogXnet.WriteLine(ex);
                    _socket.Close();
                }
            }
            else
            {
                _socket.Close();
            }
        }
    }
}
