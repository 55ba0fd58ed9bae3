/*
 * Tests two inputs for weather and time: METAR parsing into typed fields, and the time client that
 * reads UTC from a server over HTTP. Metar.Parse takes a reference time so that the report's
 * day-and-time group becomes a full UTC time. The time client test serves single answers from a
 * local TCP listener and points the shared profile's TimeUrl at it, then restores the old value.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace BellaRia.Tests
{
    public class MetarTests
    {
        /// <summary>
        /// A fixed reference makes the day-of-month groups in the reports resolve to known full
        /// times.
        /// </summary>
        private static readonly DateTime reference = new DateTime(2026, 3, 13, 14, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void EuropeanReportWithQnhInHectopascal()
        {
            // The leading METAR word is left out of both raw and station. 9999 is read as 10000 m,
            // and M03 as -3 degrees.
            Metar m = Metar.Parse("METAR EDDF 131250Z 25012G25KT 9999 FEW030 08/M03 Q1008 NOSIG", reference);
            Assert.Equal("EDDF", m.station);
            Assert.Equal("EDDF 131250Z 25012G25KT 9999 FEW030 08/M03 Q1008 NOSIG", m.raw);
            Assert.Equal(new DateTime(2026, 3, 13, 12, 50, 0, DateTimeKind.Utc), m.time);
            Assert.Equal(250, m.windDirection);
            Assert.Equal(12, m.windSpeed);
            Assert.Equal(25, m.windGust);
            Assert.Equal(10000, m.visibility);
            Assert.Equal(8, m.temperature);
            Assert.Equal(-3, m.dewpoint);
            Assert.Equal(1008, m.qnh);
        }

        [Fact]
        public void AmericanReportWithAltimeterInInchesAndMiles()
        {
            // VRB gives a variable wind with a null direction. "1 1/2SM" spans two tokens and
            // becomes 1.5 statute miles in metres. A2992, in inches of mercury, becomes 1013.2
            // hPa.
            Metar m = Metar.Parse("KJFK 131251Z VRB03KT 1 1/2SM BR OVC004 M02/M05 A2992 RMK AO2 SLP133 T10221050", reference);
            Assert.True(m.windVariable);
            Assert.Null(m.windDirection);
            Assert.Equal(3, m.windSpeed);
            Assert.Equal(1.5 * 1609.344, m.visibility.Value, 3);
            Assert.Equal(-2, m.temperature);
            Assert.Equal(1013.2, m.qnh);
        }

        [Fact]
        public void MissingGroupsStayEmpty()
        {
            // A day later than the reference day resolves to the previous month. 4 m/s comes out
            // as about 7.8 knots, and CAVOK gives 10000 m visibility.
            Metar m = Metar.Parse("LOWW 282320Z 05004MPS CAVOK", reference);
            Assert.Equal(new DateTime(2026, 2, 28, 23, 20, 0, DateTimeKind.Utc), m.time);
            Assert.Equal(7.8, m.windSpeed.Value, 1);
            Assert.Equal(10000, m.visibility);
            Assert.Null(m.temperature);
            Assert.Null(m.qnh);
            Assert.Null(m.windGust);
            // Text without a station and time group parses to null rather than to an empty report.
            Assert.Null(Metar.Parse("METAR", reference));
            Assert.Null(Metar.Parse("no report available", reference));
        }
    }

    [Collection("Profile")]
    public class TimeClientTests
    {
        private readonly Definitions profile;

        public TimeClientTests(ProfileFixture fx)
        {
            profile = fx.Profile;
        }

        /// <summary>
        /// Answers one request with the given Date header and body, as a time server would.
        /// </summary>
        private static string Serve(string dateHeader, string body)
        {
            // Port 0 picks a free port. The listener answers one connection and then stops itself.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    // Reads and drops request lines up to the blank line that ends the headers,
                    // then answers.
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    // Content-Length uses body.Length, which equals the byte count because the
                    // body is sent as ASCII.
                    string answer = "HTTP/1.0 200 OK\r\n" + (dateHeader != null ? "Date: " + dateHeader + "\r\n" : "") +
                        "Content-Type: text/plain\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body;
                    byte[] bytes = Encoding.ASCII.GetBytes(answer);
                    stream.Write(bytes, 0, bytes.Length);
                }
                listener.Stop();
            });
            return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/time";
        }

        [Fact]
        public void ServerTimeGivesTheOffsetToTheLocalClock()
        {
            string saved = profile.TimeUrl;
            try
            {
                DateTime ahead = DateTime.UtcNow.AddHours(2);
                // The "r" format is the RFC 1123 form that an HTTP Date header uses.
                profile.TimeUrl = Serve(ahead.ToString("r"), "");
                GoogleTimeClient client = new GoogleTimeClient();
                DateTime got = client.GetUtcTime();
                Assert.True(client.FromServer);
                Assert.InRange((got - ahead).TotalSeconds, -1.5, 1.5);
                // Offset is server time minus the local clock, here about two hours.
                Assert.InRange(client.Offset.TotalMinutes, 119.9, 120.1);

                // Without a Date header, the time has to come from the ISO text in the body.
                profile.TimeUrl = Serve(null, ahead.ToString("yyyy-MM-ddTHH:mm:ssZ"));
                Assert.InRange((client.GetUtcTime() - ahead).TotalSeconds, -1.5, 1.5);
                Assert.True(client.FromServer);

                // The port was free and is closed again, so the request fails; the client then
                // falls back to the local clock and FromServer is false.
                TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
                closed.Start();
                int port = ((IPEndPoint)closed.LocalEndpoint).Port;
                closed.Stop();
                profile.TimeUrl = "http://127.0.0.1:" + port + "/time";
                Assert.InRange((client.GetUtcTime() - DateTime.UtcNow).TotalSeconds, -5, 1);
                Assert.False(client.FromServer);
            }
            finally
            {
                profile.TimeUrl = saved;
            }
        }
    }
}
