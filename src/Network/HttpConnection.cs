/*
 * Sends one HTTP request at a time, hands back the response bytes and retries failed transfers. A
 * send stores its payload and starts a request made by TransportFactory. The owner then calls
 * Update to drive retries and Receive to collect the result. A successful Receive clears the
 * request so the next send can start. Text sends put the data in the query string after the
 * address, while binary sends pass the bytes with the address. The payload stays stored until a
 * response arrives or Cancel runs, so Retry can resend it.
 */
using b;

namespace Network
{
    public class HttpConnection : IConnection
    {
        /// <summary>
        /// With 5, a failing request is started up to six times before Update reports failure: the
        /// first send plus five retries.
        /// </summary>
        private const int MaxRetries = 5;

        private int retryCount;

        private byte[] pendingData;

        private string pendingQuery;

        /// <summary>
        /// Keeps the give-up warning from repeating while the failure lasts. It is cleared when
        /// Update sees a request without an error.
        /// </summary>
        private bool gaveUp;

        private string address;

        private State state;

        /// <summary>
        /// Limits the receive error to one log entry until a good response arrives.
        /// </summary>
        private bool receiveErrorLogged;

        private HttpRequest request;

        /// <summary>
        /// Limits the busy warning to once per busy stretch for binary sends. SendText logs every
        /// rejected call.
        /// </summary>
        private bool busyLogged;

        public HttpConnection(State state)
        {
            request = null;
            this.state = state;
        }

        public State ActiveState
        {
            get
            {
                return state;
            }
        }

        /// <summary>
        /// Stores the base address and clears the retry count; no request is started here.
        /// </summary>
        public void Open(string addr, int port, int mode, object certificateHash, object certificateOwner)
        {
            address = addr;
            retryCount = 0;
        }

        public void Reset()
        {
        }

        /// <summary>
        /// A send made while a request is outstanding is dropped, not queued.
        /// </summary>
        public void SendBinary(byte[] data)
        {
            if (request != null)
            {
                if (!busyLogged)
                {
                    busyLogged = true;
                    AppLog.Warning(LogCat.NETWORK, "ConnectionHTTP.Send: last request has not finished", null);
                }
                return;
            }
            busyLogged = false;
            // Sets the count to 0 for a fresh send. Retry saves and restores the count around this
            // call, so retries keep counting.
            retryCount = 0;
            pendingData = data;
            AppLog.Log(LogCat.NETWORK, "sending (http binary) to " + address, null);
            request = TransportFactory.Create();
            request.Start(address, data);
        }

        public void SendText(string data)
        {
            if (request != null)
            {
                AppLog.Warning(LogCat.NETWORK, "ConnectionHTTP.Send: last request has not finished", null);
                return;
            }
            retryCount = 0;
            pendingQuery = data;
            // An address A with data "a=1" gives "A?a=1".
            string url = address + "?" + data;
            AppLog.Log(LogCat.NETWORK, "network request: " + address, null);
            request = TransportFactory.Create();
            request.Start(url);
        }

        /// <summary>
        /// Returns false only after the retries for a failing request are used up. That request is
        /// kept, so later calls keep returning false until Abort or Cancel clears it.
        /// </summary>
        public bool Update()
        {
            if (request != null)
            {
                if (request.Error() != null)
                {
                    if (retryCount < MaxRetries)
                    {
                        if (retryCount == 0 && !gaveUp)
                        {
                            AppLog.Log(LogCat.NETWORK, "ConnectionHttp: a transmission error occured, starting with retry", null);
                        }
                        retryCount++;
                        Retry();
                    }
                    else
                    {
                        if (!gaveUp)
                        {
                            AppLog.Warning(LogCat.NETWORK, "ConnectionHttp: a transmission error occured, giving up", null);
                            gaveUp = true;
                        }
                        return false;
                    }
                }
                else
                {
                    gaveUp = false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns null while the request is pending or failed. Once it is done without error,
        /// returns its bytes and clears the request and the stored payload. Retrying is left to
        /// Update.
        /// </summary>
        public byte[] Receive()
        {
            if (request != null)
            {
                if (request.Error() != null)
                {
                    if (!receiveErrorLogged)
                    {
                        receiveErrorLogged = true;
                        AppLog.Warning(LogCat.NETWORK, "ConnectionHTTP.Receive: " + request.Error(), null);
                    }
                }
                else if (request.IsDone() && request.Error() == null)
                {
                    receiveErrorLogged = false;
                    byte[] result = request.Bytes();
                    request = null;
                    pendingQuery = string.Empty;
                    pendingData = null;
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike Cancel, keeps the stored payload.
        /// </summary>
        public void Abort()
        {
            request = null;
            retryCount = 0;
        }

        public void Cancel()
        {
            AppLog.Log(LogCat.NETWORK, "ConnectionHttp.Cancel()", null);
            request = null;
            pendingQuery = string.Empty;
            pendingData = null;
        }

        public bool IsIdle()
        {
            return request == null;
        }

        /// <summary>
        /// The request is cleared first so the resend is not rejected as busy. A stored query is
        /// resent before stored bytes. The count is restored because both send methods reset it to
        /// 0.
        /// </summary>
        protected void Retry()
        {
            int retries = retryCount;
            request = null;
            if (!string.IsNullOrEmpty(pendingQuery))
            {
                SendText(pendingQuery);
            }
            else if (pendingData != null)
            {
                SendBinary(pendingData);
            }
            retryCount = retries;
        }
    }
}
