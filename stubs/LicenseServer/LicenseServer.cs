// Stand-in for the licence server that the scripts send their forms to, which can't be had here. It prints the
// path and the form of each request and refuses it, whatever the path: nothing makes it answer "ok" or success.
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

public class LicenseServer
{
    const string refusal = "{\"success\": false, \"status\": {\"code\": \"refused\", \"message\": \"This stand-in refuses every request.\"}}";

    readonly HttpListener listener = new HttpListener();

    // Each request's path with its query, as sent, and its form.
    public readonly ConcurrentQueue<(string path, NameValueCollection form)> received = new ConcurrentQueue<(string, NameValueCollection)>();

    public LicenseServer(string prefix)
    {
        listener.Prefixes.Add(prefix);
    }

    public static void Main(string[] args)
    {
        string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
        new LicenseServer(prefix).Start();
        Console.WriteLine("Refusing every request on " + prefix);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop() => listener.Close();

    // Ends when Stop closes the listener.
    void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
            {
                return;
            }
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            NameValueCollection form = HttpUtility.ParseQueryString(body);
            Console.WriteLine(context.Request.RawUrl + " " + string.Join(", ", form.AllKeys.Select(key => key + "=" + form[key])));
            received.Enqueue((context.Request.RawUrl, form));
            byte[] reply = Encoding.UTF8.GetBytes(refusal);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(reply);
            context.Response.Close();
        }
    }
}
