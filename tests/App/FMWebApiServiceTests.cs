/*
 * Drives EmployeeInfoService against a local TestListener reached through FM_SERVER_URL. A
 * successful call must use the right method, path, bearer token and device headers. A 401 reply
 * must turn its Message into the error text. An expired session token must be cleared and answered
 * with Unauthorized without any request reaching the server. The URL variable and session token
 * are process-wide, so finally restores them.
 */
using System;
using System.Threading.Tasks;
using FacilityManager.Tests.Framework;
using FacilityManager.Utils;
using FacilityManager.WebAPI;
using TALRAREL.Mobile.BaseApp;
using Xunit;

namespace FacilityManager.Tests.App
{
    public class FMWebApiServiceTests
    {
        [Fact]
        public async Task AppCalls_GoToTheServerUrlWithDeviceHeaders_ServerMessageOnFailure_ExpiredTokenNeverSent()
        {
            Support.Platform.Init();
            // The listener answers with its current Status and Body, so the test changes them
            // between calls to script each reply.
            using var server = new TestListener { Body = "{\"FullName\":\"Bob Baker\"}" };
            string before = Environment.GetEnvironmentVariable("FM_SERVER_URL");
            Environment.SetEnvironmentVariable("FM_SERVER_URL", server.Url);
            // The Bearer header asserted below shows the service sends this token.
            talrarelSession.Access_Token = "tok123";
            try
            {
                var reply = await new EmployeeInfoService().SendWebRequestAsync();
                Assert.True(reply.IsSuccess, reply.ErrorMessage);
                Assert.Equal("Bob Baker", reply.Response.FullName);
                Assert.Equal("GET", server.Method);
                Assert.Equal("/api/connect/employees/info", server.Path);
                Assert.Equal("Bearer tok123", server.Headers["Authorization"]);
                Assert.Equal("Android", server.Headers["DevicePlatform"]);
                Assert.False(string.IsNullOrEmpty(server.Headers["AppVersion"]));
                Assert.False(string.IsNullOrEmpty(server.Headers["DeviceModel"]));

                server.Status = 401;
                server.Body = "{\"Message\":\"Authorization has been denied for this request.\"}";
                reply = await new EmployeeInfoService().SendWebRequestAsync();
                Assert.False(reply.IsSuccess);
                Assert.Equal(System.Net.HttpStatusCode.Unauthorized, reply.StatusCode);
                Assert.Equal("Authorization has been denied for this request.", reply.ErrorMessage);

                // Request count before the expired-token call; an equal count afterwards proves
                // that call never reached the server.
                int requests = server.Requests;
                // Sets the static property by reflection to a token that expired a minute ago.
                typeof(FMSession).GetProperty(nameof(FMSession.AccessToken)).SetValue(null, CommonTests.Jwt(DateTime.UtcNow.AddMinutes(-1)));
                reply = await new EmployeeInfoService().SendWebRequestAsync();
                Assert.False(reply.IsSuccess);
                Assert.Equal(System.Net.HttpStatusCode.Unauthorized, reply.StatusCode);
                Assert.Null(FMSession.AccessToken);
                Assert.Equal(requests, server.Requests);
            }
            finally
            {
                // Restores the earlier value even when an assert fails, so later tests see the
                // original server URL.
                Environment.SetEnvironmentVariable("FM_SERVER_URL", before);
                talrarelSession.Access_Token = null;
            }
        }
    }
}
