namespace Network
{
    /// <summary>
    /// A connection to the game server that a protocol sends through.
    /// </summary>
    public interface IConnection
    {
        State ActiveState { get; }

        void Open(string addr, int port, int mode, object certificateHash, object certificateOwner);

        void SendBinary(byte[] data);

        /// <summary>False once the connection gave up.</summary>
        bool Update();

        /// <summary>The reply, once it is there.</summary>
        byte[] Receive();

        void Cancel();

        void Reset();
    }

    /// <summary>
    /// One HTTP request.
    /// </summary>
    public interface HttpRequest
    {
        void Start(string url, byte[] data);

        void Start(string url);

        /// <summary>Null while there is no error.</summary>
        string Error();

        bool IsDone();

        byte[] Bytes();
    }
}
