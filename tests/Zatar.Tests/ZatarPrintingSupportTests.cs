using System;
using System.Linq;
using Seagull.IO.Zatar;
using Xunit;

namespace Zatar.Tests
{
    public class ZatarPrintingSupportTests : IDisposable
    {
        private readonly FakeZatar _server = new FakeZatar();

        public void Dispose() { _server.Dispose(); }

        private static string ExpiresIn(TimeSpan time)
        {
            return DateTimeOffset.UtcNow.Add(time).ToUnixTimeMilliseconds().ToString();
        }

        private void AcceptSignIn(string token, TimeSpan lifetime)
        {
            _server.Reply("POST /v1/authentokens", 201, "{\"token\":\"" + token + "\",\"expires\":" + ExpiresIn(lifetime) + "}",
                "Location", FakeZatar.Url + "/authentokens/res-" + token);
        }

        private ZatarPrinter Printer(string avatarId)
        {
            return new ZatarPrinter { WorldID = "w1", AvatarID = avatarId, SendZPLCommandName = "zt.act.send.zpl" };
        }

        [Fact]
        public void SignInListWorldsAndPrintersThenPrintAndTrackTheJob()
        {
            AcceptSignIn("tok1", TimeSpan.FromDays(1));
            _server.Reply("GET /v1/worlds", 200, "[{\"name\":\"Plant\",\"href\":\"" + FakeZatar.Url + "/worlds/w1\"}]");
            _server.Reply("GET /v1/worlds/w1/avatars", 200,
                "[{\"attributes\":{\"Name\":\"Dock printer\",\"Type\":\"Printer\",\"Model\":\"ZT410\"},\"href\":\"/v1/worlds/w1/avatars/a7\",\"sysPrefix\":\"zt\"}," +
                "{\"attributes\":{\"Name\":\"Door\",\"Type\":\"sensor\"},\"href\":\"/v1/worlds/w1/avatars/a8\"}]");
            _server.Reply("PUT /v1/worlds/w1/avatars/a7", 202, "[{\"status\":\"pending\",\"href\":\"/v1/worlds/w1/avatars/a7/jobs/j1\"}]");
            _server.Reply("GET /v1/worlds/w1/avatars/a7/jobs/j1", 200, "{\"status\":\"Completed\",\"href\":\"/v1/worlds/w1/avatars/a7/jobs/j1\"}");

            var zatar = ZatarPrintingSupport.FromEmailAndPassword("job@example.com", "secret");
            Assert.True(zatar.IsValid);
            Assert.True(zatar.GetWorlds(out var worlds));
            Assert.Equal("Plant", worlds.Single().WorldName);
            Assert.True(zatar.GetPrinters(worlds.Single().WorldID, out var printers));
            var printer = printers.Single();
            Assert.Equal(new[] { "a7", "Dock printer", "ZT410" }, new[] { printer.AvatarID, printer.Name, printer.Model });

            var jobGuid = Guid.NewGuid();
            var response = zatar.Print(printer, jobGuid, "^XA^FDHi^XZ");
            Assert.True(response.Success);
            Assert.Equal("j1", response.LastJobStatus.ZatarPrintJobID);
            var history = zatar.GetJobStatusHistory(printer, jobGuid, "j1");

            Assert.Equal(new[] { "SPOO", "SENT" }, history.Select(s => s.SystemDatabaseEventCode));
            Assert.True(history.Last().IsFinalEvent);
            Assert.Contains("POST /v1/authentokens {\"email\":\"job@example.com\",\"password\":\"secret\"}", _server.Requests);
            Assert.Contains("PUT /v1/worlds/w1/avatars/a7?token=tok1 {\"attributes\":{\"zt.act.send.zpl\":\"^XA^FDHi^XZ\"}}", _server.Requests);
        }

        [Fact]
        public void SignInFailsOnARejectionOrWithoutALocationAndThenNothingIsSent()
        {
            _server.Reply("POST /v1/authentokens", 401, "{\"message\":\"Wrong password\",\"developerMessage\":\"denied\"}");
            var rejected = ZatarPrintingSupport.FromEmailAndPassword("rejected@example.com", "bad");
            Assert.False(rejected.IsValid);
            Assert.Equal("Wrong password", rejected.ErrorMessage);

            _server.Reply("POST /v1/authentokens", 201, "{\"token\":\"tok2\",\"expires\":" + ExpiresIn(TimeSpan.FromDays(1)) + "}");
            Assert.False(ZatarPrintingSupport.FromEmailAndPassword("nolocation@example.com", "secret").IsValid);

            Assert.False(rejected.GetWorlds(out var worlds));
            Assert.Equal("Cannot get Zatar sides!", rejected.ErrorMessage);
            Assert.False(rejected.Print(Printer("a7"), Guid.NewGuid(), "^XA^XZ").Success);
            Assert.Equal(2, _server.Requests.Count);
        }

        [Fact]
        public void SignInIsCachedPerPasswordUntilTwoHoursBeforeExpiry()
        {
            AcceptSignIn("tok3", TimeSpan.FromDays(1));
            Assert.True(ZatarPrintingSupport.FromEmailAndPassword("cache@example.com", "one").IsValid);
            Assert.True(ZatarPrintingSupport.FromEmailAndPassword("cache@example.com", "one").IsValid);
            Assert.Single(_server.Requests);
            Assert.True(ZatarPrintingSupport.FromEmailAndPassword("cache@example.com", "two").IsValid);
            Assert.Equal(2, _server.Requests.Count);

            AcceptSignIn("tok4", TimeSpan.FromHours(1));
            ZatarPrintingSupport.FromEmailAndPassword("soon@example.com", "one");
            ZatarPrintingSupport.FromEmailAndPassword("soon@example.com", "one");
            Assert.Equal(4, _server.Requests.Count);
        }

        [Fact]
        public void AuthenticationCodeIsCheckedWithTheServer()
        {
            _server.Reply("GET /v1/authentokens/res-ok", 200, "{}", "Expires", "Sun, 06 Nov 2033 08:49:37 GMT");
            _server.Reply("GET /v1/authentokens/res-gone", 404, "{\"message\":\"Token expired\"}");

            var valid = ZatarPrintingSupport.FromAuthenticationCode("tok5", "res-ok");
            var expired = ZatarPrintingSupport.FromAuthenticationCode("tok6", "res-gone");

            Assert.True(valid.IsValid);
            Assert.Equal(new DateTime(2033, 11, 6, 8, 49, 37), valid.AuthenticationInformation.AuthenticationExpireTime);
            Assert.False(expired.IsValid);
            Assert.Equal("Token expired", expired.ErrorMessage);
        }

        [Fact]
        public void RefusedPrintReportsTheServerMessage()
        {
            AcceptSignIn("tok7", TimeSpan.FromDays(1));
            _server.Reply("PUT /v1/worlds/w1/avatars/a9", 400, "{\"message\":\"Printer offline\"}");
            var zatar = ZatarPrintingSupport.FromEmailAndPassword("refused@example.com", "secret");

            var response = zatar.Print(Printer("a9"), Guid.NewGuid(), "^XA^XZ");

            Assert.False(response.Success);
            Assert.Equal("Printer offline", zatar.ErrorMessage);
        }

        [Fact]
        public void UnreadableJobStatusEndsTheJobAsUnknownAndPollingStops()
        {
            AcceptSignIn("tok8", TimeSpan.FromDays(1));
            var zatar = ZatarPrintingSupport.FromEmailAndPassword("status@example.com", "secret");

            var first = zatar.GetJobStatusHistory(Printer("a7"), Guid.NewGuid(), "j-lost");
            var second = zatar.GetJobStatusHistory(Printer("a7"), Guid.NewGuid(), "j-lost");

            Assert.Equal("UNKO", first.Single().SystemDatabaseEventCode);
            Assert.True(first.Single().IsFinalEvent && first.Single().IsError);
            Assert.Same(first, second);
            Assert.Single(_server.Requests, r => r.StartsWith("GET /v1/worlds/w1/avatars/a7/jobs/j-lost"));
        }
    }
}
