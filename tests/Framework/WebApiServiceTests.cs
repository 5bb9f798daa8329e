/*
 * Runs talrarelWebAPIService against a real loopback HTTP listener and checks both what reaches
 * the wire and how replies become results. TestListener answers every request with whatever Status
 * and Body hold at that moment and records the last request's method, path, headers, content type
 * and body. Each test therefore sets those, calls SendWebRequestAsync, then reads the record back.
 * The tests also set static talrarelSession fields and a stored default profile, which feed the
 * headers and target URL; the finally blocks reset them so other tests do not inherit a token,
 * profile or credentials.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;
using Xunit;

namespace FacilityManager.Tests.Framework
{
    /// <summary>
    /// An HTTP listener on a free port of 127.0.0.1 that answers every request with Status and Body
    /// and keeps what the last request carried.
    /// </summary>
    internal sealed class TestListener : IDisposable
    {
        /// <summary>
        /// Owned by this instance: Dispose closes it, which also ends the Serve loop.
        /// </summary>
        private readonly HttpListener listener = new HttpListener();

        public string Url { get; }
        /// <summary>
        /// Status and Body are read when each request arrives, so a test can change them between
        /// calls on the same listener.
        /// </summary>
        public int Status { get; set; } = 200;
        public string Body { get; set; } = "{}";
        /// <summary>
        /// Counts answered requests, which lets a test prove that a failing call never reached the
        /// network.
        /// </summary>
        public int Requests { get; private set; }
        /// <summary>
        /// These fields are overwritten on every request, so they only ever describe the most
        /// recent one.
        /// </summary>
        public string Method { get; private set; }
        public string Path { get; private set; }
        public NameValueCollection Headers { get; private set; }
        public string ContentType { get; private set; }
        public string RequestBody { get; private set; }

        public TestListener()
        {
            // Binding port 0 lets the operating system choose a free port; the probe is stopped
            // again so HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // HttpListener prefixes must end with "/", and tests append their paths to this Url.
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            // Serve runs in the background; requests that arrive before it awaits are queued by
            // the already started listener.
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContextAsync throws once the listener is closed, and returning here is
                    // how Dispose stops the loop.
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // The request is recorded before the response is closed, so by the time the
                // client's awaited call returns the test sees complete values.
                Method = context.Request.HttpMethod;
                Path = context.Request.Url.PathAndQuery;
                Headers = context.Request.Headers;
                ContentType = context.Request.ContentType;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    RequestBody = reader.ReadToEnd();
                }
                Requests++;
                // Body is encoded per request; the response is always labelled JSON, even for
                // error statuses or the "not json" body.
                byte[] bytes = Encoding.UTF8.GetBytes(Body);
                context.Response.StatusCode = Status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Closing the response sends it and ends this request before the loop waits for
                // the next one.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // After this, connections to the port fail, which the offline check at the end of the
            // error test relies on.
            listener.Close();
        }
    }

    public class WebApiServiceTests
    {
        /// <summary>
        /// Reply type for the service; the first test's body spells "name" in lower case and still
        /// fills Name, so matching of JSON names is case-insensitive.
        /// </summary>
        public class Item
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public async Task OtherUrls_SendBearerDatabaseAndExtraHeaders_FormAndJsonBodies_ParseTwoHundred()
        {
            Support.Platform.Init();
            using var server = new TestListener { Body = "{\"name\":\"pump\",\"Count\":4}" };
            // The access token and profile database set here are what produce the Bearer and
            // database headers asserted below.
            talrarelSession.Access_Token = "tok123";
            talrarelSession.CurrentProfile = new ConnectionProfile { DatabaseName = "acmedb" };
            try
            {
                // With an explicit Url, the assertions show no ClassName header is sent, unlike
                // the profile-based call in the next test.
                var service = new talrarelWebAPIService<Item>("C", "M") { Url = new Uri(server.Url + "facilitymanager/api/x") };
                service.AdditionalRequestHeaders = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("DevicePlatform", "Android") };

                // Form encoding turns the space in "two words" into '+', giving "a=1&b=two+words".
                var reply = await service.SendWebRequestAsync(new Dictionary<string, string> { { "a", "1" }, { "b", "two words" } }, dataType: ContentDataType.FormUrlEncoded);
                Assert.True(reply.IsSuccess, reply.ErrorMessage);
                Assert.Equal("pump", reply.Response.Name);
                Assert.Equal(4, reply.Response.Count);
                Assert.Equal("POST", server.Method);
                Assert.Equal("Bearer tok123", server.Headers["Authorization"]);
                Assert.Equal("acmedb", server.Headers["database"]);
                Assert.Equal("Android", server.Headers["DevicePlatform"]);
                Assert.Null(server.Headers["ClassName"]);
                Assert.StartsWith("application/x-www-form-urlencoded", server.ContentType);
                Assert.Equal("a=1&b=two+words", server.RequestBody);

                // A plain object is form-encoded from its properties, in declaration order: Name
                // then Count gives "Name=v&Count=2".
                await service.SendWebRequestAsync(new Item { Name = "v", Count = 2 }, dataType: ContentDataType.FormUrlEncoded);
                Assert.Equal("Name=v&Count=2", server.RequestBody);

                await service.SendWebRequestAsync(new Dictionary<string, string> { { "a", "1" } }, dataType: ContentDataType.JSON);
                Assert.StartsWith("application/json", server.ContentType);
                Assert.Equal("{\"a\":\"1\"}", server.RequestBody);

                // With DoGet and no payload, the request is a GET and the path is the Url's path
                // with no query string added.
                service.DoGet = true;
                await service.SendWebRequestAsync();
                Assert.Equal("GET", server.Method);
                Assert.Equal("/facilitymanager/api/x", server.Path);
            }
            finally
            {
                // Resetting the statics keeps this test's token and profile out of later tests.
                talrarelSession.Access_Token = null;
                talrarelSession.CurrentProfile = null;
            }
        }

        [Fact]
        public async Task NoUrl_TakesTheDefaultProfilesMobileService_WithBasicAuthAndDispatchHeaders()
        {
            Support.Platform.Init();
            using var server = new TestListener();
            var profiles = new talrarelConnectionProfileDAL();
            // Precondition: a fresh store has no default profile, so the call below must fail.
            Assert.Null(profiles.GetDefaultProfile());
            var reply = await new talrarelWebAPIService<Item>("GetThing").SendWebRequestAsync();
            Assert.Equal("User Profile not set. Please select default profile.", reply.ErrorMessage);
            // Zero requests shows the missing-profile error is raised before anything is sent.
            Assert.Equal(0, server.Requests);

            // WebShare is the base of the target: with "share" appended, the call goes to
            // /share/pages/MobileService.ashx.
            var profile = new ConnectionProfile { WebShare = server.Url + "share", DatabaseName = "db1", DatabaseServer = "sql1", CredentialName = "cred" };
            profiles.SetDefaultProfile(profile);
            talrarelSession.UserName = "a";
            talrarelSession.UserPassword = "b";
            try
            {
                reply = await new talrarelWebAPIService<Item>("GetThing").SendWebRequestAsync();
                Assert.True(reply.IsSuccess, reply.ErrorMessage);
                Assert.Equal("/share/pages/MobileService.ashx", server.Path);
                // Without an access token, the Authorization header is Basic, built from the
                // session user name and password set above.
                Assert.Equal("Basic YTpi", server.Headers["Authorization"]);
                Assert.Equal("db1", server.Headers["Database"]);
                Assert.Equal("sql1", server.Headers["Server"]);
                Assert.Equal("cred", server.Headers["CredentialName"]);
                Assert.Equal("FacilityManager", server.Headers["AppName"]);
                // When only a method name is given, the ClassName header defaults to
                // talrarelCommonService.
                Assert.Equal("talrarelCommonService", server.Headers["ClassName"]);
                Assert.Equal("GetThing", server.Headers["MethodName"]);
                Assert.Equal("0", server.Headers["PageNumber"]);
            }
            finally
            {
                // Removes the profile saved above and clears the credentials so other tests start
                // without them.
                profiles.Delete<ConnectionProfile>(profile.ID);
                talrarelSession.UserName = null;
                talrarelSession.UserPassword = null;
            }
        }

        [Fact]
        public async Task ErrorStatuses_FailWithTheirMessages_ConflictKeepsTheBody()
        {
            Support.Platform.Init();
            using var server = new TestListener { Body = "{\"Name\":\"server copy\"}" };
            var service = new talrarelWebAPIService<Item>("C", "M") { Url = new Uri(server.Url + "x") };
            // 401 and 403 share a message, as do 500 and 503; 405 has no dedicated text, so its
            // message is the HttpStatusCode name.
            var expected = new Dictionary<int, string>
            {
                { 401, "Access Denied. Invalid username or password." }, { 403, "Access Denied. Invalid username or password." },
                { 404, "Website not found." }, { 500, "Website is unavailable." }, { 503, "Website is unavailable." },
                { 502, "Unable to contact the server. Try again later." }, { 405, "MethodNotAllowed" }
            };
            foreach (var pair in expected)
            {
                // The same service and listener are reused, only the answered status changes per
                // round.
                server.Status = pair.Key;
                var failed = await service.SendWebRequestAsync(new Dictionary<string, string>());
                Assert.False(failed.IsSuccess, pair.Key.ToString());
                Assert.Equal(pair.Value, failed.ErrorMessage);
                // The raw status survives in StatusCode even though the call failed.
                Assert.Equal(pair.Key, (int)failed.StatusCode);
            }

            // 409 still fails, but unlike the statuses above its body is parsed into Response.
            server.Status = 409;
            var conflict = await service.SendWebRequestAsync(new Dictionary<string, string>());
            Assert.False(conflict.IsSuccess);
            Assert.Equal("Conflict", conflict.ErrorMessage);
            Assert.Equal("server copy", conflict.Response.Name);

            server.Status = 200;
            // A 200 with a body that is not JSON fails as "Invalid Data. " (trailing space
            // included) and leaves Response null.
            server.Body = "not json";
            var invalid = await service.SendWebRequestAsync(new Dictionary<string, string>());
            Assert.Equal("Invalid Data. ", invalid.ErrorMessage);
            Assert.Null(invalid.Response);

            // Calls of a session that was cleared (logout wipes the call records) count as expired.
            server.Body = "{}";
            new talrarelWebServiceCallsDAL().DeleteAll<WebServiceCalls>();
            // This is the same service instance that made the earlier calls, whose records were
            // just deleted.
            var expired = await service.SendWebRequestAsync(new Dictionary<string, string>());
            Assert.False(expired.IsSuccess);
            Assert.Equal("Session Expired.", expired.ErrorMessage);

            // A new service instance, with no calls before the wipe, still succeeds against the
            // same listener.
            var offline = await new talrarelWebAPIService<Item>("C", "M") { Url = new Uri(server.Url + "x") }.SendWebRequestAsync(new Dictionary<string, string>());
            Assert.True(offline.IsSuccess);
            // Closing the listener makes the next connection fail, which gives the
            // network-connection message rather than a status message.
            server.Dispose();
            offline = await new talrarelWebAPIService<Item>("C", "M") { Url = new Uri(server.Url + "x") }.SendWebRequestAsync(new Dictionary<string, string>());
            Assert.False(offline.IsSuccess);
            Assert.Equal("Unable to connect to the server. Please check your network connection.", offline.ErrorMessage);
        }
    }
}
