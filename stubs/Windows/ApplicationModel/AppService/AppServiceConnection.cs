// Stand-in for the UI app's end of Windows.ApplicationModel.AppService.AppServiceConnection:
// each line of standard input is one message from the UI app (a JSON object), each message to
// it is one JSON line on standard output, and the end of input closes the connection.
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.ApplicationModel.AppService
{
    /// <summary>
    /// Only Success exists here, so opening or sending never reports a failure as it can on
    /// Windows.
    /// </summary>
    public enum AppServiceConnectionStatus { Success }

    public enum AppServiceResponseStatus { Success }

    public sealed class AppServiceConnection
    {
        static readonly object outputLock = new object();

        public string AppServiceName { get; set; }
        public string PackageFamilyName { get; set; }

        public event TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;
        public event TypedEventHandler<AppServiceConnection, AppServiceClosedEventArgs> ServiceClosed;

        public Task<AppServiceConnectionStatus> OpenAsync()
        {
            new Thread(ReadInput) { IsBackground = true, Name = "AppServiceInput" }.Start();
            return Task.FromResult(AppServiceConnectionStatus.Success);
        }

        public Task<AppServiceResponse> SendMessageAsync(ValueSet message)
        {
            Write(message);
            // The response is empty and made at once: the UI app's reply is not awaited, whereas
            // on Windows the response carries a status and the other side's message.
            return Task.FromResult(new AppServiceResponse());
        }

        internal static void Write(ValueSet message)
        {
            string line = JsonConvert.SerializeObject(message, Formatting.None);
            lock (outputLock)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }

        void ReadInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                ValueSet message;
                try
                {
                    message = new ValueSet();
                    foreach (var property in JObject.Parse(line).Properties())
                    {
                        message[property.Name] = property.Value is JValue value ? value.Value : property.Value;
                    }
                }
                catch (JsonException e)
                {
                    Console.Error.WriteLine("[stand-in] malformed message from the UI app: " + e.Message);
                    Write(new ValueSet { ["Error"] = "Malformed message: " + e.Message });
                    continue;
                }

                RequestReceived?.Invoke(this, new AppServiceRequestReceivedEventArgs(new AppServiceRequest(message)));
            }

            ServiceClosed?.Invoke(this, new AppServiceClosedEventArgs());
        }
    }

    public sealed class AppServiceRequestReceivedEventArgs
    {
        public AppServiceRequest Request { get; }

        internal AppServiceRequestReceivedEventArgs(AppServiceRequest request)
        {
            Request = request;
        }
    }

    public sealed class AppServiceRequest
    {
        public ValueSet Message { get; }

        internal AppServiceRequest(ValueSet message)
        {
            Message = message;
        }

        public Task<AppServiceResponseStatus> SendResponseAsync(ValueSet message)
        {
            AppServiceConnection.Write(message);
            return Task.FromResult(AppServiceResponseStatus.Success);
        }
    }

    public sealed class AppServiceResponse
    {
    }

    public sealed class AppServiceClosedEventArgs
    {
    }
}
