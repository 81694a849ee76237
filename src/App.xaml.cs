/*
 * Runs the desktop-side process: it opens an app service connection, gives four of the services
 * one shared callback bound to that connection, starts them, and then dispatches incoming requests
 * by reflection. A request carrying toast arguments goes to the toast handler. Any other request
 * names a method, which is looked up across the services, given arguments converted from the
 * message by parameter name, invoked and awaited. RunAsync waits on a completion source that only
 * the connection's ServiceClosed event completes, so Main returns once the UI app closes the
 * connection.
 */
using Newtonsoft.Json.Linq;
using Quavilor.SecondScreen.AppService;
using Quavilor.SecondScreen.Diagnostics;
using Quavilor.SecondScreen.Projection;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace Quavilor.SecondScreen
{
    /// <summary>
    /// The program's start: opens the connection to the UI app, hands the callback to the
    /// services, sets them going and serves the UI app's messages until it closes the connection.
    /// </summary>
    public class App
    {
        /// <summary>
        /// A message holding this key is treated as a toast activation, not as a method call.
        /// </summary>
        const string ToastArgumentsKey = "ToastArguments";
        const string DisconnectTabletWiFiArgument = "disconnectTabletWiFi";

        /// <summary>
        /// Completed by the ServiceClosed handler and awaited at the end of RunAsync, which keeps
        /// Main blocked until the UI app disconnects; TrySetResult tolerates the event firing more
        /// than once.
        /// </summary>
        readonly TaskCompletionSource<bool> serviceClosed = new TaskCompletionSource<bool>();
        AppServiceConnection connection;

        /// <summary>
        /// The services whose public methods the UI app calls by name, searched in this order.
        /// </summary>
        static object[] Services => new object[]
        {
            ProjectionDevice.Current,
            ScreenSaver.Current,
            NearbyDevicesService.Current,
            WallpaperService.Current,
            SecondScreenService.Current
        };

        public static void Main()
        {
            new App().RunAsync().GetAwaiter().GetResult();

            // The WCF host and socket threads would keep the process alive after the UI app left.
            Environment.Exit(0);
        }

        async Task RunAsync()
        {
            Log.Write("(+)");

            connection = new AppServiceConnection
            {
                AppServiceName = AppServiceConstants.AppServiceName,
                PackageFamilyName = AppServiceConstants.PackageFamilyName
            };
            // Both handlers are attached before OpenAsync below, so they are in place when the
            // first request or close event can arrive.
            connection.RequestReceived += Connection_RequestReceived;
            connection.ServiceClosed += (sender, args) => serviceClosed.TrySetResult(true);

            // SecondScreenService is listed in Services but is not given this callback here.
            var callback = new SecondScreenDesktopCallback(connection);
            ProjectionDevice.Current.DesktopCallback = callback;
            ScreenSaver.Current.DesktopCallback = callback;
            NearbyDevicesService.Current.DesktopCallback = callback;
            WallpaperService.Current.DesktopCallback = callback;

            // The services start before the connection opens; because ListenTcp is awaited,
            // OpenAsync runs only after it completes.
            ProjectionDevice.Current.Init();
            await ScreenSaver.Current.ListenTcp();
            WallpaperService.Current.RegisterWallpaperSettingsChangedEvent();

            var status = await connection.OpenAsync();
            Log.Write("status = " + status);

            await serviceClosed.Task;
            Log.Write("(-)");
        }

        /// <summary>
        /// Runs the toast button's background activation.
        /// </summary>
        void OnBackgroundActivated(string arguments)
        {
            Log.Write("(+) arguments = " + arguments);

            if (arguments == DisconnectTabletWiFiArgument)
            {
                ScreenSaver.Current.DisconnnectTabletWiFi();
            }
        }

        async void Connection_RequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            ValueSet message = args.Request.Message;

            // A toast activation gets no reply: the method returns before SendResponseAsync.
            if (message.TryGetValue(ToastArgumentsKey, out object toastArguments))
            {
                OnBackgroundActivated(toastArguments as string);
                return;
            }

            // A missing Method key leaves methodName null, which no method name matches, so the
            // lookup throws MissingMethodException and the reply carries an Error.
            message.TryGetValue("Method", out object methodValue);
            string methodName = methodValue as string;
            Log.Write("(+) Method = " + methodName);

            // Every reply that is sent carries the method name, alongside either Result or Error.
            var response = new ValueSet { ["Method"] = methodName };
            try
            {
                // The first service in Services order with a public method of that name wins, so a
                // name shared by several services reaches only the earliest one.
                object service = Services.FirstOrDefault(x => x.GetType().GetMethods().Any(m => m.Name == methodName));
                if (service == null)
                {
                    throw new MissingMethodException("No service has the method " + methodName);
                }

                // If the service has overloads, First takes whichever one reflection lists first,
                // and arguments are built for that overload only.
                MethodInfo method = service.GetType().GetMethods().First(m => m.Name == methodName);
                object[] arguments = method.GetParameters().Select(p => GetArgument(message, p)).ToArray();
                object result = method.Invoke(service, arguments);

                // The returned Task is awaited. For Task<T>, Result is read by reflection because
                // T is known only at run time; for example, Task<int> yields a boxed int, while a
                // plain Task gives null.
                if (result is Task task)
                {
                    await task;
                    result = method.ReturnType.IsGenericType ? task.GetType().GetProperty("Result").GetValue(task) : null;
                }

                // Only requests that return a value are answered.
                if (method.ReturnType == typeof(void) || method.ReturnType == typeof(Task))
                {
                    // Void and Task methods never reach SendResponseAsync, but an exception from
                    // them still gets an Error reply through the catch.
                    return;
                }

                response["Result"] = result;
            }
            catch (Exception e)
            {
                // Invoke wraps exceptions thrown inside the called method in
                // TargetInvocationException, while exceptions rethrown by await arrive unwrapped;
                // both cases end up reporting the inner cause's message.
                Exception error = e is TargetInvocationException ? e.InnerException : e;
                Log.Write("Exception : " + error.Message);
                response["Error"] = error.Message;
            }

            await args.Request.SendResponseAsync(response);
        }

        static object GetArgument(ValueSet message, ParameterInfo parameter)
        {
            if (message.TryGetValue(parameter.Name, out object value))
            {
                // Each value is round-tripped through a JSON token to reach the parameter's type,
                // so a double 3.0 sent for an int parameter becomes 3; a stored null stays null.
                return value == null ? null : JToken.FromObject(value).ToObject(parameter.ParameterType);
            }

            // An absent key falls back to the declared default; without one, the whole call fails
            // with an Error reply.
            if (parameter.HasDefaultValue)
            {
                return parameter.DefaultValue;
            }

            throw new ArgumentException("Missing parameter " + parameter.Name);
        }
    }
}
