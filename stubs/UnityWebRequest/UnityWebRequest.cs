// Stand-in for Unity's web requests (UnityEngine.Networking.UnityWebRequest): no sockets, handed to the game server stand-in.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        readonly Dictionary<string, string> theForm;

        UnityWebRequest(string url, string method, Dictionary<string, string> form) { this.url = url; this.method = method; theForm = form; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET", null); }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields) { return new UnityWebRequest(uri, "POST", formFields); }

        public string url { get; }
        public string method { get; }
        public int timeout { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get { return error != null; } }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        // Answered at once; a coroutine that yields it goes on in the next frame.
        public AsyncOperation SendWebRequest()
        {
            Engine.Print("[request] " + method + " " + url);
            responseCode = GameServer.Server.Answer(method, url, theForm, out var text);
            // Only a response code of 0 sets error, and timeout is never read; Unity also sets
            // error for HTTP error codes such as 404, which leave it null here.
            if (responseCode == 0) error = "Cannot resolve destination host";
            downloadHandler.text = text;
            Engine.Print("[request] " + (error ?? responseCode + " " + text));
            return new AsyncOperation();
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get { return true; } }
    }
}
