using System;
using RestSharp;

namespace Calvalin.BelroVex.Common.Requests
{
    /// <summary>
    /// Form POST to one server action; the answer, read as T, goes to Callback.
    /// </summary>
    public class RequestWithCallback<T> : RestRequest, IRequestWithCallback where T : class
    {
        public RequestWithCallback(string url, Action<T> callback) : base(url, Method.POST)
        {
            Callback = callback;
        }

        public Action<T> Callback { get; private set; }

        public Type ArgumentType
        {
            get { return typeof(T); }
        }
    }
}
