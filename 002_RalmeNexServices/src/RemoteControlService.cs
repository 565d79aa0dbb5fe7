/*
 * Hosts an HTTP server on the loopback address so an outside client can drive and inspect the
 * running program. Most routes turn URL segments and query or form values into a message on the
 * message bus and answer 200 OK straight away. The property checks instead wait up to ten seconds
 * for a matching result message and then compare it with the expected value. Start must run first:
 * it starts the host and subscribes the static handlers that fill the shared list of browser user
 * agents and stop the host when the program is asked to close.
 */
using RalmeNex.API;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.UI;
using Nancy;
using Nancy.Hosting.Self;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RalmeNex.Services
{
    public class RemoteControlService: NancyModule
    {

        /// <summary>
        /// Shared by all module instances; set only by Start and read by ProgramCloseRequested, so
        /// it stays null if Start was never called.
        /// </summary>
        private static NancyHost host = null;

        /// <summary>
        /// User-Agent strings reported through RemoteControlBrowserResult messages. Every read and
        /// write locks the list itself, because bus handlers and request threads can touch it at
        /// the same time.
        /// </summary>
        private static List<string> launchedBrowsers = new List<string>();

        /// <summary>
        /// Each call adds another pair of bus subscriptions, so a second call would make
        /// BrowserStarted record each user agent twice.
        /// </summary>
        public static void Start(int port)
        {
            HostConfiguration hostConfigs = new HostConfiguration();
            // Lets Nancy create the HTTP URL reservation for the address if none exists, instead
            // of failing at Start.
            hostConfigs.UrlReservations.CreateAutomatically = true;
            host = new NancyHost(hostConfigs, new Uri("http://127.0.0.1:" + port));
            host.Start();

            // BrowserStarted receives every RemoteControlBrowserResult on the bus, including the
            // ones this module publishes from the /Browser/{browser} route.
            Bus<RemoteControlBrowserResult>.Instance.MessageRecieved += BrowserStarted;
            Bus<RequestProgramClose>.Instance.MessageRecieved += ProgramCloseRequested;
        }

        /// <summary>
        /// Records the user agent from each browser result so AssertBrowser can check it later;
        /// duplicates are kept.
        /// </summary>
        private static void BrowserStarted(object sender, BusEventArgs<RemoteControlBrowserResult> e)
        {
            lock (launchedBrowsers)
                launchedBrowsers.Add(e.Message.UserAgent);
        }

        /// <summary>
        /// All routes are registered here, so every new instance built by Nancy carries the same
        /// route table.
        /// </summary>
        public RemoteControlService()
        {
            // The click routes differ only in segment count. The two-segment form leaves SubView
            // unset, and the three-segment form fills it from the middle segment.
            Get["/Click/{view}/{control}"] = parameters =>
            {
                Bus<RemoteControlClickRequested>.Instance.SendMessage(this, new RemoteControlClickRequested
                {
                    View = parameters.view,
                    Control = parameters.control
                });

                return HttpStatusCode.OK;
            };

            Get["/Click/{view}/{subview}/{control}"] = parameters =>
            {
                Bus<RemoteControlClickRequested>.Instance.SendMessage(this, new RemoteControlClickRequested
                {
                    View = parameters.view,
                    Control = parameters.control,
                    SubView = parameters.subview
                });

                return HttpStatusCode.OK;
            };

            // Unlike Click, the text to type travels in the query string rather than in the path.
            Get["/Type/{view}/{control}"] = parameters =>
            {
                // For /Type/Login/UserName?input=abc this gives "abc"; without an input parameter
                // the string is null and is forwarded as is.
                string input = Request.Query["input"];

                Bus<RemoteControlTypeRequested>.Instance.SendMessage(this, new RemoteControlTypeRequested
                {
                    View = parameters.view,
                    Control = parameters.control,
                    Input = input
                });

                return HttpStatusCode.OK;
            };

            // This route has four path segments, so it only matches when an identifier comes
            // before view, control and value; the three-segment route below sends the same message
            // without Identifier.
            Get["/Select/{identifier}/{view}/{control}/{value}"] = parameters =>
            {
                Bus<RemoteControlSelectRequested>.Instance.SendMessage(this, new RemoteControlSelectRequested
                {
                    Identifier = parameters.identifier,
                    View = parameters.view,
                    Control = parameters.control,
                    Value = parameters.value
                });

                return HttpStatusCode.OK;
            };

            Get["/Select/{view}/{control}/{value}"] = parameters =>
            {
                Bus<RemoteControlSelectRequested>.Instance.SendMessage(this, new RemoteControlSelectRequested
                {
                    View = parameters.view,
                    Control = parameters.control,
                    Value = parameters.value
                });

                return HttpStatusCode.OK;
            };

            // Returns 200 only after ApplicationWrapper.Close returns.
            Get["/Close"] = _ =>
            {
                ApplicationWrapper.Close();
                return HttpStatusCode.OK;
            };

            // Reading and clearing go together, so each recorded error message answers one
            // assertion: a second call gets 404 unless a new message has arrived.
            Get["/AssertMessageBox"] = parameters =>
            {
                var lastMessage = ErrorMessageService.LastMessage;
                ErrorMessageService.LastMessage = null;

                if (string.IsNullOrEmpty(lastMessage))
                    return HttpStatusCode.NotFound;

                return HttpStatusCode.OK;
            };

            // Matches by substring, so a query such as useragent=Chrome/58 finds any recorded user
            // agent that contains that text.
            Get["/AssertBrowser"] = parameters =>
            {
                string useragent = Request.Query["useragent"];

                bool contains;
                lock (launchedBrowsers)
                    contains = launchedBrowsers.Any(o => o.Contains(useragent));
                if (contains)
                    return HttpStatusCode.OK;
                return HttpStatusCode.NotFound;
            };

            // Resets the recorded user agents so an earlier launch cannot satisfy a later
            // AssertBrowser.
            Get["/ClearBrowsers"] = _ =>
            {
                lock (launchedBrowsers)
                    launchedBrowsers.Clear();
                return HttpStatusCode.OK;
            };


            // A launched browser calls this URL. The published message reaches BrowserStarted, so
            // the browser's own User-Agent header is what ends up in launchedBrowsers.
            Get["/Browser/{browser}"] = parameters =>
            {
                Bus<RemoteControlBrowserResult>.Instance.SendMessage(this, new RemoteControlBrowserResult
                {
                    Result = (string)parameters.browser,
                    UserAgent = Request.Headers.UserAgent
                });

                return HttpStatusCode.OK;
            };

            // Answers 200 and publishes nothing, so a request without a browser segment is not
            // recorded.
            Get["/Browser"] = parameters =>
            {
                return HttpStatusCode.OK;
            };

            // Clears the last error message without checking it, so the next AssertMessageBox only
            // sees messages raised after this call.
            Get["/ClearMessageBox"] = _ =>
            {
                ErrorMessageService.LastMessage = null;
                return HttpStatusCode.OK;
            };

            // The three AssertProperty routes differ only in which of SubView and Control they
            // fill, chosen by segment count: five segments for view, subview and control; four for
            // view and control; three for view alone.
            Get["/AssertProperty/{view}/{subview}/{control}/{property}/{expected}", true] = async (parameters, ct) =>
             {
                 HttpStatusCode result = HttpStatusCode.OK;

                 string expectedString = (string)parameters.expected;
                 // Starts at zero so WaitAsync blocks until the handler releases it. The maximum
                 // of 1 expects only one matching result per request.
                 var signal = new SemaphoreSlim(0, 1);
                 // The handler compares by reference, so only the result for this exact request
                 // object counts, and results for other concurrent requests are ignored.
                 RemoteControlPropertyRequested request = null;
                 EventHandler<BusEventArgs<RemoteControlPropertyResult>> handler = new EventHandler<BusEventArgs<RemoteControlPropertyResult>>((o, e) =>
                  {
                      if (e.Message.Request != request)
                          return;

                      bool b;
                      int i;
                      try
                      {
                          // The type used for comparison comes from the expected text: "true" or
                          // "False" compares as bool (parsing ignores case), "42" as int, and
                          // anything else as a plain string. For example, with expected "42" a
                          // Result of "42" converts to 42 and the route answers 200, while a
                          // Result of "abc" throws in ToInt32 and gives 404.
                          if (bool.TryParse(expectedString, out b))
                          {
                              bool value = System.Convert.ToBoolean(e.Message.Result);
                              if (value != b)
                                  result = HttpStatusCode.NotFound;
                          }
                          else if (int.TryParse(expectedString, out i))
                          {
                              int value = System.Convert.ToInt32(e.Message.Result);
                              if (value != i)
                                  result = HttpStatusCode.NotFound;
                          }
                          else
                          {
                              // String comparison is ordinal and case-sensitive, so an expected
                              // "Ok" does not match a result "OK".
                              var convert = System.Convert.ToString(e.Message.Result);
                              if (convert != expectedString)
                                  result = HttpStatusCode.NotFound;
                          }
                      }
                      catch (Exception)
                      {
                          // A value that does not convert to the type of the expected one is not equal to it.
                          result = HttpStatusCode.NotFound;
                      }

                      // Released on both match and mismatch, because result already holds the
                      // outcome and the waiting route only needs to know that an answer arrived.
                      signal.Release();
                  });

                 // Subscribing before sending ensures that a result raised during SendMessage
                 // itself is not missed.
                 Bus<RemoteControlPropertyResult>.Instance.MessageRecieved += handler;
                 
                 // The assignment runs before SendMessage is called, so request is already set
                 // when any result reaches the handler.
                 Bus<RemoteControlPropertyRequested>.Instance.SendMessage(this, request = new RemoteControlPropertyRequested
                 {
                     View = parameters.view,
                     Property = parameters.property,
                     SubView = parameters.subview,
                     Control = parameters.control
                 });

                 // If no matching result arrives within ten seconds, the check fails with 404
                 // rather than hanging the HTTP request.
                 if (!await signal.WaitAsync(TimeSpan.FromSeconds(10)))
                     result = HttpStatusCode.NotFound;

                 // Removed whether the wait succeeded or timed out, so handlers from finished
                 // requests do not pile up on the bus.
                 Bus<RemoteControlPropertyResult>.Instance.MessageRecieved -= handler;

                 return result;
             };

            // Same flow as the route above, but the request carries only View and Property.
            Get["/AssertProperty/{view}/{property}/{expected}", true] = async (parameters, ct) =>
             {
                 HttpStatusCode result = HttpStatusCode.OK;

                 string expectedString = (string)parameters.expected;
                 var signal = new SemaphoreSlim(0, 1);
                 RemoteControlPropertyRequested request = null;
                 EventHandler<BusEventArgs<RemoteControlPropertyResult>> handler = new EventHandler<BusEventArgs<RemoteControlPropertyResult>>((o, e) =>
                 {
                     if (e.Message.Request != request)
                         return;

                     bool b;
                     int i;
                     try
                     {
                         if (bool.TryParse(expectedString, out b))
                         {
                             bool value = System.Convert.ToBoolean(e.Message.Result);
                             if (value != b)
                                 result = HttpStatusCode.NotFound;
                         }
                         else if (int.TryParse(expectedString, out i))
                         {
                             int value = System.Convert.ToInt32(e.Message.Result);
                             if (value != i)
                                 result = HttpStatusCode.NotFound;
                         }
                         else
                         {
                             var convert = System.Convert.ToString(e.Message.Result);
                             if (convert != expectedString)
                                 result = HttpStatusCode.NotFound;
                         }
                     }
                     catch (Exception)
                     {
                         // A value that does not convert to the type of the expected one is not equal to it.
                         result = HttpStatusCode.NotFound;
                     }

                     signal.Release();
                 });

                 Bus<RemoteControlPropertyResult>.Instance.MessageRecieved += handler;

                 Bus<RemoteControlPropertyRequested>.Instance.SendMessage(this, request = new RemoteControlPropertyRequested
                 {
                     View = parameters.view,
                     Property = parameters.property
                 });

                 if (!await signal.WaitAsync(TimeSpan.FromSeconds(10)))
                     result = HttpStatusCode.NotFound;

                 Bus<RemoteControlPropertyResult>.Instance.MessageRecieved -= handler;

                 return result;
             };

            // Same flow again, with Control set and SubView left unset.
            Get["/AssertProperty/{view}/{control}/{property}/{expected}", true] = async (parameters, ct) =>
             {
                 HttpStatusCode result = HttpStatusCode.OK;

                 string expectedString = (string)parameters.expected;
                 var signal = new SemaphoreSlim(0, 1);
                 RemoteControlPropertyRequested request = null;
                 EventHandler<BusEventArgs<RemoteControlPropertyResult>> handler = new EventHandler<BusEventArgs<RemoteControlPropertyResult>>((o, e) =>
                 {
                     if (e.Message.Request != request)
                         return;

                     bool b;
                     int i;
                     try
                     {
                         if (bool.TryParse(expectedString, out b))
                         {
                             bool value = System.Convert.ToBoolean(e.Message.Result);
                             if (value != b)
                                 result = HttpStatusCode.NotFound;
                         }
                         else if (int.TryParse(expectedString, out i))
                         {
                             int value = System.Convert.ToInt32(e.Message.Result);
                             if (value != i)
                                 result = HttpStatusCode.NotFound;
                         }
                         else
                         {
                             var convert = System.Convert.ToString(e.Message.Result);
                             if (convert != expectedString)
                                 result = HttpStatusCode.NotFound;
                         }
                     }
                     catch (Exception)
                     {
                         // A value that does not convert to the type of the expected one is not equal to it.
                         result = HttpStatusCode.NotFound;
                     }

                     signal.Release();
                 });

                 Bus<RemoteControlPropertyResult>.Instance.MessageRecieved += handler;

                 Bus<RemoteControlPropertyRequested>.Instance.SendMessage(this, request = new RemoteControlPropertyRequested
                 {
                     View = parameters.view,
                     Property = parameters.property,
                     Control = parameters.control
                 });

                 if (!await signal.WaitAsync(TimeSpan.FromSeconds(10)))
                     result = HttpStatusCode.NotFound;

                 Bus<RemoteControlPropertyResult>.Instance.MessageRecieved -= handler;

                 return result;
             };

        #region Download Resource Endpoint
       
        // The archives are served from the browsers folder under BrowserManager's base path, and
        // the route paths have no leading slash.
        Get["Chrome58.zip"] = parameters =>
        {
            // This archive is read fully into a byte array with ReadAllBytes, while the routes
            // below pass ByteArrayResponse a stream from File.OpenRead.
            return new ByteArrayResponse(System.IO.File.ReadAllBytes(System.IO.Path.Combine(BrowserManager.GetBrowserManager().BrowserBasePath, "browsers", "Chrome58.zip")), null);
        };

        Get["MSEdge.Win10.RS2.VirtualBox.zip"] = parameters =>
        {
            return new ByteArrayResponse(System.IO.File.OpenRead(System.IO.Path.Combine(BrowserManager.GetBrowserManager().BrowserBasePath, "browsers", "MSEdge.Win10.RS2.VirtualBox.zip")), null);
        };
       

        Get["MSEdge.Win10.VirtualBox.zip"] = parameters =>
        {
            return new ByteArrayResponse(System.IO.File.OpenRead(System.IO.Path.Combine(BrowserManager.GetBrowserManager().BrowserBasePath, "browsers", "MSEdge.Win10.VirtualBox.zip")), null);
        };

        Get["MSEdge.Win10_RS1.VirtualBox.zip"] = parameters =>
        {
            return new ByteArrayResponse(System.IO.File.OpenRead(System.IO.Path.Combine(BrowserManager.GetBrowserManager().BrowserBasePath, "browsers", "MSEdge.Win10_RS1.VirtualBox.zip")), null);
        };

        Get["MSEdge.Win10.VirtualBox.zip"] = parameters =>
        {
            return new ByteArrayResponse(System.IO.File.OpenRead(System.IO.Path.Combine(BrowserManager.GetBrowserManager().BrowserBasePath, "browsers", "MSEdge.Win10.VirtualBox.zip")), null);
        };


        Get["IE9.Win7.VirtualBox.zip"] = parameters =>
        {
            return new ByteArrayResponse(System.IO.File.OpenRead(System.IO.Path.Combine(BrowserManager.GetBrowserManager().BrowserBasePath, "browsers", "IE9.Win7.VirtualBox.zip")), null);
        };
        Get["IE10.Win7.VirtualBox.zip"] = parameters =>
        {
            return new ByteArrayResponse(System.IO.File.OpenRead(System.IO.Path.Combine(BrowserManager.GetBrowserManager().BrowserBasePath, "browsers", "IE10.Win7.VirtualBox.zip")), null);
        };
        Get["IE8.Win7.VirtualBox.zip"] = parameters =>
        {
            return new ByteArrayResponse(System.IO.File.OpenRead(System.IO.Path.Combine(BrowserManager.GetBrowserManager().BrowserBasePath, "browsers", "IE8.Win7.VirtualBox.zip")), null);
        };

        Get["IE11.Win7.VirtualBox.zip"] = parameters =>
        {
            return new ByteArrayResponse(System.IO.File.OpenRead(System.IO.Path.Combine(BrowserManager.GetBrowserManager().BrowserBasePath, "browsers", "IE11.Win7.VirtualBox.zip")), null);
        };
        #endregion


        // The only POST route. The script is taken from the form field named script and handed to
        // the bus, and the reply is 200 without waiting for the script to run.
        Post["/ExecuteJavascript"] = parameters =>
        {
            Bus<ExecuteJavascriptRequested>.Instance.SendMessage(this, new ExecuteJavascriptRequested
            {
                Script = Request.Form["script"]
            });

            return HttpStatusCode.OK;
        };
    }

    /// <summary>
    /// The null check covers a close request that comes before Start has created the host.
    /// </summary>
    private static void ProgramCloseRequested(object sender, BusEventArgs<RequestProgramClose> e)
        {
            if (host != null)
                host.Stop();
        }

}
}
