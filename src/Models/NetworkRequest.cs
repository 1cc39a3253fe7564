/*
 * Carries an HTTP exchange: event arguments for a request sent and a response received, and a row
 * recording time, method, URL, status and both messages.
 */
using System;
using System.Net.Http;



namespace Wpf.Ui.Demo.Mvvm.Models
{
    public class NetworkRequestEventArgs : EventArgs
    {
        public required HttpRequestMessage Request { get; set; }
    }
    public class NetworkResponseEventArgs : EventArgs
    {
        public required HttpRequestMessage Request { get; set; }
        public required HttpResponseMessage Response { get; set; }
    }

    public class NetworkRequest
    {
        public required string Time { get; set; }
        public string Status { get; set; } = string.Empty;
        public required string Method { get; set; }
        public required string Url { get; set; }
        public required HttpRequestMessage RequestData { get; set; }
        /// <summary>
        /// Stays null until a response is assigned; Status likewise starts as an empty string.
        /// </summary>
        public HttpResponseMessage? ResponseData { get; set; }
    }

}
