using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WebEcs.Tests
{
    /// <summary>
    /// A small web server on 127.0.0.1 (a free port) for the driver tests: it serves the canned
    /// pages a test gives it and records every request body (posted forms, uploads).
    /// </summary>
    public sealed class TestPageServer : IDisposable
    {
        private class CannedPage
        {
            public string sContentType;
            public string sBody;
            public string sRedirect;
        }

        public class Request
        {
            public string sMethod;
            public string sPath;
            public string sQuery;
            public string sContentType;
            public string sBody;
        }

        private readonly HttpListener httpListener = new HttpListener();
        private readonly Dictionary<string, CannedPage> dPages = new Dictionary<string, CannedPage>();
        private readonly List<Request> alRequests = new List<Request>();
        private readonly Thread thServer;

        public string sBaseUrl { get; private set; }

        public TestPageServer()
        {
            // Port 0 makes the OS pick a free port; the TCP listener is stopped again at once so
            // that HttpListener can bind the same port.
            TcpListener tcpListener = new TcpListener(IPAddress.Loopback, 0);
            tcpListener.Start();
            int iPort = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
            tcpListener.Stop();

            // HttpListener prefixes must end with "/", and Url() appends paths after that slash.
            sBaseUrl = "http://127.0.0.1:" + iPort + "/";
            httpListener.Prefixes.Add(sBaseUrl);
            httpListener.Start();

            thServer = new Thread(Serve);
            // GetContext blocks, so a background thread keeps a waiting server from holding the
            // test process open.
            thServer.IsBackground = true;
            thServer.Start();
        }

        public string Url(string sPath)
        {
            return (sBaseUrl + sPath.TrimStart('/'));
        }

        public void AddPage(string sPath, string sHtml)
        {
            AddPage(sPath, "text/html; charset=utf-8", sHtml);
        }

        public void AddPage(string sPath, string sContentType, string sBody)
        {
            // Keys always carry one leading slash, so "home" and "/home" name the same page and
            // match Url.AbsolutePath; adding a path again replaces its page.
            lock (dPages)
                dPages["/" + sPath.TrimStart('/')] = new CannedPage { sContentType = sContentType, sBody = sBody };
        }

        public void AddRedirect(string sPath, string sTargetPath)
        {
            // The target is stored as an absolute URL on this server.
            lock (dPages)
                dPages["/" + sPath.TrimStart('/')] = new CannedPage { sRedirect = Url(sTargetPath) };
        }

        public List<Request> Requests(string sPath)
        {
            lock (alRequests)
                return (alRequests.FindAll(r => r.sPath == "/" + sPath.TrimStart('/')));
        }

        private void Serve()
        {
            while (httpListener.IsListening)
            {
                HttpListenerContext hlContext;
                try
                {
                    hlContext = httpListener.GetContext();
                }
                catch (Exception)
                {
                    // GetContext throws once Dispose stops the listener, which ends this thread.
                    return;
                }

                try
                {
                    Answer(hlContext);
                }
                catch (Exception)
                {
                    // A client that went away; the next request is served as usual.
                }
            }
        }

        private void Answer(HttpListenerContext hlContext)
        {
            HttpListenerRequest hlRequest = hlContext.Request;
            Request request = new Request();
            request.sMethod = hlRequest.HttpMethod;
            // AbsolutePath leaves out the query, so "/file?id=1" is looked up and recorded under
            // "/file".
            request.sPath = hlRequest.Url.AbsolutePath;
            request.sQuery = hlRequest.Url.Query.TrimStart('?');
            request.sContentType = hlRequest.ContentType;
            // The body is read and recorded before any answer, so 404s and redirects still show up
            // in Requests.
            using (StreamReader srBody = new StreamReader(hlRequest.InputStream, Encoding.UTF8))
                request.sBody = srBody.ReadToEnd();
            lock (alRequests)
                alRequests.Add(request);

            CannedPage cannedPage;
            lock (dPages)
                dPages.TryGetValue(request.sPath, out cannedPage);

            HttpListenerResponse hlResponse = hlContext.Response;
            if (cannedPage == null)
            {
                hlResponse.StatusCode = 404;
                cannedPage = new CannedPage { sContentType = "text/html", sBody = "<html><head><title>Not found</title></head><body>Not found</body></html>" };
            }
            else if (cannedPage.sRedirect != null)
            {
                // Redirect sets a 302 status with a Location header; Close sends it with no body.
                hlResponse.Redirect(cannedPage.sRedirect);
                hlResponse.Close();
                return;
            }

            byte[] abBody = Encoding.UTF8.GetBytes(cannedPage.sBody);
            hlResponse.ContentType = cannedPage.sContentType;
            // The length is counted in UTF-8 bytes, not characters: "é" is one char but two bytes.
            hlResponse.ContentLength64 = abBody.Length;
            hlResponse.OutputStream.Write(abBody, 0, abBody.Length);
            hlResponse.Close();
        }

        public void Dispose()
        {
            httpListener.Stop();
            httpListener.Close();
        }
    }
}
