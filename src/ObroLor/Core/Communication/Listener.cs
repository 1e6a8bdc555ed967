/*
 * Accepts TCP connections on one endpoint and hands each one to a new Session made by the factory
 * given to Init. Init must run first: it binds, listens and arms several accepts at once. Each
 * accept has its own SocketAsyncEventArgs, which is armed again after every result, success or
 * failure.
 */
using System.Net;
using System.Net.Sockets;

namespace ObroLor.Core.Communication
{
    public class Listener
    {
        Socket _listenSocket;
        Func<Session> _sessionFactory;

        public void Init(IPEndPoint endPoint, Func<Session> sessionFactory, int register = 10, int backlog = 100)
        {
            _listenSocket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            _sessionFactory += sessionFactory;

            _listenSocket.Bind(endPoint);
            _listenSocket.Listen(backlog);

            for (int i = 0; i < register; i++)
            {
                SocketAsyncEventArgs args = new SocketAsyncEventArgs();
                args.Completed += new EventHandler<SocketAsyncEventArgs>(OnAcceptCompleted);
                RegisterAccept(args);
            }
        }

        private void RegisterAccept(SocketAsyncEventArgs args)
        {
            // Cleared because a reused args that still holds a socket would make AcceptAsync use
            // that socket.
            args.AcceptSocket = null;

            bool pending = _listenSocket.AcceptAsync(args);
            // A false result means the accept finished synchronously and Completed will not fire,
            // so the handler is called directly.
            if (pending == false)
                OnAcceptCompleted(null, args);
        }

        private void OnAcceptCompleted(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                if (args.SocketError == SocketError.Success)
                {
                    Session session = _sessionFactory.Invoke();
                    session.Start(args.AcceptSocket);
                    session.OnConnected(args.AcceptSocket.RemoteEndPoint);
                }
                else
                {
                    LogXnet.WriteLine(args.SocketError.ToString(), LogXLabel.Error);
                }
            }
            catch (System.Exception ex)
            {
                LogXnet.WriteLine(ex);
            }

            RegisterAccept(args);
        }
    }
}
