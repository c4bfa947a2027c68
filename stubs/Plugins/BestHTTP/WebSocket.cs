// Stand-in for BestHTTP's BestHTTP.WebSocket.WebSocket, handing on to .NET's ClientWebSocket;
// its events run on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP.WebSocket
{
    public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);
    public delegate void OnWebSocketBinaryDelegate(WebSocket webSocket, byte[] data);
    public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, UInt16 code, string message);
    public delegate void OnWebSocketErrorDelegate(WebSocket webSocket, Exception ex);

    public class WebSocket
    {
        readonly Uri m_uri;
        readonly string m_origin;
        readonly string m_protocol;
        ClientWebSocket m_socket;
        readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        readonly object m_sendLock = new object();
        Task m_sendChain = Task.CompletedTask;
        volatile bool m_open;
        volatile bool m_closeRequested;
        bool m_finished;

        public WebSocket(Uri uri, string origin, string protocol)
        {
            m_uri = uri;
            m_origin = origin;
            m_protocol = protocol;
            InternalRequest = new HTTPRequest(uri, HTTPMethods.Get, null);
        }

        /// <summary>The upgrade request: its cookies go with the handshake; its Response holds a refused handshake's answer.</summary>
        public HTTPRequest InternalRequest { get; private set; }

        public bool IsOpen { get { return m_open; } }

        public event OnWebSocketOpenDelegate OnOpen;
        public event OnWebSocketBinaryDelegate OnBinary;
        public event OnWebSocketClosedDelegate OnClosed;
        public event OnWebSocketErrorDelegate OnError;

        public void Open()
        {
            if (m_socket != null)
            {
                return;
            }
            MainThread.EnsurePump();
            m_socket = new ClientWebSocket();
            m_socket.Options.CollectHttpResponseDetails = true;
            string cookies = InternalRequest.CookieHeader();
            if (cookies != null)
            {
                m_socket.Options.SetRequestHeader("Cookie", cookies);
            }
            foreach (KeyValuePair<string, string> h in InternalRequest.Headers)
            {
                m_socket.Options.SetRequestHeader(h.Key, h.Value);
            }
            if (!string.IsNullOrEmpty(m_origin))
            {
                m_socket.Options.SetRequestHeader("Origin", m_origin);
            }
            if (!string.IsNullOrEmpty(m_protocol))
            {
                m_socket.Options.AddSubProtocol(m_protocol);
            }
            Task.Run(Run);
        }

        /// <summary>Sends count bytes of buf from offset as one binary message (the bytes are copied at once).</summary>
        public void Send(byte[] buf, ulong offset, ulong count)
        {
            // This stub has only this binary Send, with an offset and a count; BestHTTP also has
            // Send(string) for text messages.
            if (!m_open)
            {
                throw new InvalidOperationException("WebSocket is not open");
            }
            byte[] copy = new byte[count];
            Buffer.BlockCopy(buf, (int)offset, copy, 0, (int)count);
            ClientWebSocket socket = m_socket;
            lock (m_sendLock)
            {
                m_sendChain = m_sendChain.ContinueWith(async _ =>
                {
                    try
                    {
                        await socket.SendAsync(new ArraySegment<byte>(copy), WebSocketMessageType.Binary, true, m_cancel.Token).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        Fail(e);
                    }
                }).Unwrap();
            }
        }

        /// <summary>
        /// Close takes no code or message in this stub and always sends NormalClosure (1000) with
        /// an empty reason; BestHTTP also offers Close(code, message).
        /// </summary>
        public void Close()
        {
            if (m_closeRequested || m_socket == null)
            {
                return;
            }
            m_closeRequested = true;
            ClientWebSocket socket = m_socket;
            if (m_open)
            {
                lock (m_sendLock)
                {
                    m_sendChain = m_sendChain.ContinueWith(async _ =>
                    {
                        try
                        {
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).ConfigureAwait(false);
                        }
                        catch (Exception)
                        {
                            m_cancel.Cancel();
                        }
                    }).Unwrap();
                }
            }
            else
            {
                m_cancel.Cancel();
            }
        }

        async Task Run()
        {
            try
            {
                await m_socket.ConnectAsync(m_uri, m_cancel.Token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                int status = (int)m_socket.HttpStatusCode;
                if (status != 0)
                {
                    HTTPResponse refused = new HTTPResponse(status, e.Message, null);
                    MainThread.Post(() => InternalRequest.Response = refused);
                }
                if (m_closeRequested)
                {
                    Finish(1000, null);
                }
                else
                {
                    Fail(e);
                }
                return;
            }

            m_open = true;
            MainThread.Post(() =>
            {
                if (!m_finished && OnOpen != null)
                {
                    OnOpen(this);
                }
            });

            byte[] chunk = new byte[16 * 1024];
            MemoryStream message = new MemoryStream();
            try
            {
                while (true)
                {
                    WebSocketReceiveResult result = await m_socket.ReceiveAsync(new ArraySegment<byte>(chunk), m_cancel.Token).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        if (m_socket.State == WebSocketState.CloseReceived)
                        {
                            await m_socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).ConfigureAwait(false);
                        }
                        Finish((ushort)(result.CloseStatus.HasValue ? (int)result.CloseStatus.Value : 1005), result.CloseStatusDescription);
                        return;
                    }
                    message.Write(chunk, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        byte[] data = message.ToArray();
                        message.SetLength(0);
                        // Text messages are read and then dropped in this stub; BestHTTP passes
                        // them to its OnMessage event, which this stub lacks.
                        if (result.MessageType == WebSocketMessageType.Binary)
                        {
                            MainThread.Post(() =>
                            {
                                if (!m_finished && OnBinary != null)
                                {
                                    OnBinary(this, data);
                                }
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (m_closeRequested)
                {
                    Finish(1000, null);
                }
                else
                {
                    Fail(e);
                }
            }
        }

        void Finish(ushort code, string reason)
        {
            m_open = false;
            MainThread.Post(() =>
            {
                if (m_finished)
                {
                    return;
                }
                m_finished = true;
                if (OnClosed != null)
                {
                    OnClosed(this, code, reason);
                }
            });
        }

        void Fail(Exception e)
        {
            m_open = false;
            m_cancel.Cancel();
            MainThread.Post(() =>
            {
                if (m_finished)
                {
                    return;
                }
                m_finished = true;
                if (OnError != null)
                {
                    OnError(this, e);
                }
            });
        }
    }
}
