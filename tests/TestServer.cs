/*
 * Runs a local HTTP server for tests, with the port picked during field initialization before the
 * constructor registers it. A background thread accepts requests and hands each one to the thread
 * pool, so a response held on the shared Gate does not block other clients. Dispose releases any
 * held responses and closes the listener, which ends the accept loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BriroLin.BITS.Tests
{
    /// <summary>
    /// Serves Content on 127.0.0.1: /file.bin at once, /slow*.bin half at once and the rest when
    /// Gate is set; any other path gives 404.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        public static readonly byte[] Content = new byte[50000];
        public readonly ManualResetEvent Gate = new ManualResetEvent(false);
        public readonly string Url = "http://127.0.0.1:" + FreePort() + "/";
        private readonly HttpListener listener = new HttpListener();

        static TestServer()
        {
            // The fixed seed gives the same bytes on every run, shared by all instances.
            new Random(7).NextBytes(Content);
        }

        public TestServer()
        {
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Port 0 lets the OS choose a free port, which is read back and then released.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
                catch (Exception)
                {
                    // GetContext throws once Dispose closes the listener, which ends this thread.
                    return;
                }
            }
        }

        private void Serve(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            try
            {
                if (path != "/file.bin" && !path.StartsWith("/slow"))
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    // For /file.bin this is all 50000 bytes; for slow paths it is 25000, leaving
                    // 25000 for later.
                    int half = path == "/file.bin" ? Content.Length : Content.Length / 2;
                    // The full length is declared up front, so a client of a slow path sees an
                    // unfinished body until the rest is sent.
                    context.Response.ContentLength64 = Content.Length;
                    context.Response.OutputStream.Write(Content, 0, half);
                    // Flushing pushes the first half to the client before the wait.
                    context.Response.OutputStream.Flush();
                    if (half < Content.Length)
                    {
                        // After 30 seconds without Gate, the rest is sent anyway.
                        Gate.WaitOne(30000);
                    }
                    context.Response.OutputStream.Write(Content, half, Content.Length - half);
                }
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away: a suspended or cancelled download.
            }
        }

        public void Dispose()
        {
            // Setting Gate first lets held responses finish before the listener closes.
            Gate.Set();
            listener.Close();
        }
    }
}
