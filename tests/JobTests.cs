/*
 * Runs Service end to end against a Server started inside this process. xUnit builds a new
 * JobTests for each test, so every test gets its own free port, a fresh Server and a Service
 * re-initialised to point at it. Dispose stops that server afterwards. Most tests sign in first.
 * They then fetch records or ranges and wrap the JSON items in Profile, Event or Cardiogram
 * read-only. Finally they read the shown text back through each property's own converter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Cardio.Common;
using Cardio.Research;
using CardioApi;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Cardio.Tests
{
    /// <summary>
    /// Each job's path through Service and the wrappers, as the views join them, against the
    /// stand-in server started in-process on a free loopback port.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Owned by this test instance and disposed after each test.
        /// </summary>
        readonly Server server;

        public JobTests()
        {
            int port = FreePort();
            server = new Server(port);
            // Init has to run before any test uses Service.Instance, because it is what points
            // Service at this port.
            Service.Init("localhost", port);
        }

        public void Dispose()
        {
            server.Dispose();
        }

        static int FreePort()
        {
            // Port 0 lets the operating system pick a free port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The listener is stopped so that Server can bind the port it just reported.
            listener.Stop();
            return port;
        }

        static void SignIn()
        {
            // These credentials are the pair the server accepts, and LoginStatus 200 marks a
            // successful sign-in.
            Service.Instance.Login("1", "research", Role.Researcher);
            Assert.Equal(200, Service.Instance.LoginStatus);
        }

        static long[] Ids(Range range)
        {
            // Each item must be a JObject carrying a numeric id.
            return range.Items.Select(item => ((JObject)item)["id"].Value<long>()).ToArray();
        }

        static string Shown(object component, string name)
        {
            PropertyDescriptor property = TypeDescriptor.GetProperties(component)[name];
            // ConvertToString without a culture uses the current culture, the same way the grid's
            // displayed text does.
            return property.Converter.ConvertToString(property.GetValue(component));
        }

        [Fact]
        public void SignIn_GivesTheStatusThatTheLoginLoopReads()
        {
            // A wrong password gives a status that is neither 200 nor 0, so the login loop can
            // tell a refusal apart from no answer.
            Service.Instance.Login("1", "wrong", Role.Researcher);
            Assert.NotEqual(200, Service.Instance.LoginStatus);
            Assert.NotEqual(0, Service.Instance.LoginStatus);

            Service.Instance.Login("2", "patient", Role.Researcher);
            Assert.NotEqual(200, Service.Instance.LoginStatus);
            Assert.NotEqual(0, Service.Instance.LoginStatus);

            SignIn();

            // Nothing listens on a freshly picked port, so Login leaves the status at 0.
            Service.Init("localhost", FreePort());
            Service.Instance.Login("1", "research", Role.Researcher);
            Assert.Equal(0, Service.Instance.LoginStatus);
        }

        [Fact]
        public void ProfilesTab_ListsAPageInTheOrderAsked()
        {
            // Before sign-in the server refuses, and the WebException message carries the 401.
            WebException refused = Assert.Throws<WebException>(() => Service.Instance.GetRange("profile", new FilterValue[0], "id", false, 0, 99));
            Assert.Contains("401", refused.Message);

            SignIn();
            // The flag false asks for ascending birthdate. The range 0..99 asks for more records
            // than exist, so all four come back with Total 4.
            Range range = Service.Instance.GetRange("profile", new FilterValue[0], "birthdate", false, 0, 99);
            List<Profile> data = new List<Profile>();
            // Passing true to Profile builds each record read-only, as the tab shows it.
            foreach (dynamic item in (object[])range.Items)
                data.Add(new Profile(item, true));

            Assert.Equal(0, range.Start);
            Assert.Equal(4, range.Total);
            Assert.Equal(new long[] { 3, 1, 2, 4 }, data.Select(profile => (long)profile.GetValue("id")));
            Assert.Equal(new[] { true, false, true, true }, data.Select(profile => (long)profile.GetValue("role") == 5L));
            Assert.Equal("Пациент", Shown(data[0], "role"));
        }

        [Fact]
        public void CardiogramsTab_ListsAPatientsCardiogramsByDateDescending()
        {
            SignIn();
            // The accountId filter value travels as a string.
            FilterValue[] filter = { new FilterValue { Field = new FilterField { Name = "accountId" }, Value = "2" } };

            // Start and end are both inclusive, so 0..1 returns two cardiograms, newest first,
            // because true asks for descending order.
            Range first = Service.Instance.GetRange("cardiogram", filter, "date", true, 0, 1);
            // With Total 3, asking for 2..3 returns only the last cardiogram, and Start echoes the
            // 2 that was asked for.
            Range next = Service.Instance.GetRange("cardiogram", filter, "date", true, 2, 3);

            Assert.Equal(new long[] { 103, 102 }, Ids(first));
            Assert.Equal(3, first.Total);
            Assert.Equal(new long[] { 101 }, Ids(next));
            Assert.Equal(2, next.Start);
            Assert.Equal(3, next.Total);
        }

        [Fact]
        public void EventsOfACardiogram_AreThoseAroundItsDate()
        {
            SignIn();
            Cardiogram cardiogram = new Cardiogram(Service.Instance.Get("cardiogram", "101"), true);
            // The date is a Unix time in milliseconds, read back as a long.
            long ts = Convert.ToInt64(cardiogram.GetValue("date"));
            FilterValue[] filter = new FilterValue[3];
            filter[0] = new FilterValue() { Field = new FilterField() { Name = "accountId" }, Value = Convert.ToInt64(cardiogram.GetValue("accountId")).ToString() };
            // Both bounds use the cardiogram's own timestamp, so the range is pinned to that
            // moment.
            filter[1] = new FilterValue() { Field = new FilterField() { Name = "maxStartDate" }, Value = ts.ToString() };
            filter[2] = new FilterValue() { Field = new FilterField() { Name = "minEndDate" }, Value = ts.ToString() };

            Range range = Service.Instance.GetRange("event", filter, "id", false, 0, 99);
            List<Event> list = new List<Event>();
            foreach (dynamic o in range.Items)
                list.Add(new Event(o, true));

            Assert.Equal(new long[] { 1, 5 }, list.Select(ev => (long)ev.GetValue("id")));
            Assert.Equal("Болезнь", Shown(list[0], "type"));
        }

        [Fact]
        public void ProfileTab_ShowsOneReadOnlyProfile()
        {
            SignIn();
            Profile profile = new Profile(Service.Instance.Get("profile", "3"), true);

            Assert.Equal("Мужской", Shown(profile, "gender"));
            // Read-only because the profile was built with true.
            Assert.True(TypeDescriptor.GetProperties(profile)["gender"].IsReadOnly);
            Assert.Equal(true, profile.GetValue("pacer"));
            // An unknown id makes Get throw, with 404 in the message.
            Assert.Contains("404", Assert.Throws<WebException>(() => Service.Instance.Get("profile", "99")).Message);
        }

        [Fact]
        public void Downloads_SaveRecordingsAndResultsUnderDownloads()
        {
            SignIn();
            // Each download is saved under downloads, relative to the working directory, as
            // id-kind with an extension that depends on the kind: .wav for wav-100 and .json for
            // hrv.
            Service.Instance.Download(101, "wav-100");
            Service.Instance.Download(101, "hrv");

            byte[] wav = File.ReadAllBytes(Path.Combine("downloads", "101-wav-100.wav"));
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));
            JObject result = JObject.Parse(File.ReadAllText(Path.Combine("downloads", "101-hrv.json")));
            Assert.Equal("hrv", (string)result["method"]);
            Assert.Equal(101L, (long)result["cardiogram"]);
            // A failed download throws and leaves no file behind.
            Assert.Throws<WebException>(() => Service.Instance.Download(999, "wav-100"));
            Assert.False(File.Exists(Path.Combine("downloads", "999-wav-100.wav")));
        }

        [Fact]
        public void AnalysisTab_GetsTheServersPageThroughTheProxy()
        {
            SignIn();
            // The page is fetched through the local proxy on ProxyPort, and the query string after
            // the question mark carries the cardiogram id.
            string page = new WebClient().DownloadString("http://localhost:" + Service.Instance.ProxyPort + "/static/analysis.html?101");

            Assert.Contains("location.search", page);
        }
    }
}
