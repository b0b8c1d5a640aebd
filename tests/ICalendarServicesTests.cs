/*
 * Checks calendar export and import against two sample bookings. Between them the samples cover
 * escaped text, a missing description, an empty summary, and identifiers with and without an at
 * sign. The export test compares exact lines after the calendar header. The import test serves the
 * exported text from a local HTTP listener and reads it back, so the two methods are tested as a
 * round trip. A further test checks that AddVEvent returns null for a booking with no identifier.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Core.Models;
using ICalHandler.Services;
using Xunit;

namespace ICalHandler.Tests
{
    public class ICalendarServicesTests
    {
        private readonly ICalendarServices services = new ICalendarServices();

        /// <summary>
        /// The first booking needs its comma, semicolon and newline escaped; the second has no
        /// description and an empty summary.
        /// </summary>
        private readonly List<BookingModel> bookings = new List<BookingModel>
        {
            new BookingModel { Id = "42", BeginDate = new DateOnly(2024, 7, 5), EndDate = new DateOnly(2024, 7, 12), Description = "Late arrival, gate code; 12\nKeys at desk", Summary = "Family" },
            new BookingModel { Id = "abc@airbnb.com", BeginDate = new DateOnly(2024, 8, 1), EndDate = new DateOnly(2024, 8, 3), Summary = "" }
        };

        [Fact]
        public void ExportWritesEachBookingByTheRules()
        {
            // Skip(4) drops the header lines, and the final empty entry comes from the newline
            // after END:VCALENDAR.
            var lines = services.GenerateICalFile(bookings).Split(Environment.NewLine);
            Assert.Equal(new[]
            {
                "BEGIN:VEVENT", "DTEND;VALUE=DATE:20240712", "DTSTART;VALUE=DATE:20240705",
                "UID:42@syverexrental.example", @"DESCRIPTION:Late arrival\, gate code\; 12\nKeys at desk", "SUMMARY:Family", "END:VEVENT",
                "BEGIN:VEVENT", "DTEND;VALUE=DATE:20240803", "DTSTART;VALUE=DATE:20240801",
                "UID:abc@airbnb.com", "SUMMARY:Reserved", "END:VEVENT", "END:VCALENDAR", ""
            }, lines.Skip(4));
        }

        [Fact]
        public void AddVEventGivesNullForABookingWithNoId()
        {
            Assert.Null(services.AddVEvent(new StringBuilder(), new List<BookingModel> { new BookingModel() }));
        }

        [Fact]
        public async Task ImportReadsEachEventOfAFeed()
        {
            var url = Serve(services.GenerateICalFile(bookings));
            var imported = await services.GetBookingsFromUrl(url + "feed.ics");
            // On import, identifiers keep the domain suffix added on export, escapes are undone,
            // and the missing description reads back as empty.
            Assert.Equal(new[] { "42@syverexrental.example 2024-07-05 2024-07-12 Late arrival, gate code; 12\nKeys at desk Family", "abc@airbnb.com 2024-08-01 2024-08-03  Reserved" },
                imported.Select(b => $"{b.Id} {b.BeginDate:yyyy-MM-dd} {b.EndDate:yyyy-MM-dd} {b.Description} {b.Summary}"));
            await Assert.ThrowsAsync<HttpRequestException>(() => services.GetBookingsFromUrl(url + "missing.ics"));
        }

        // Serves the feed at /feed.ics and 404 elsewhere, from a free port on 127.0.0.1.
        private static string Serve(string feed)
        {
            // Port 0 makes the OS pick a free port; the socket is then stopped so HttpListener can
            // bind that same port.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)socket.LocalEndpoint).Port}/";
            socket.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(async () =>
            {
                // Answers requests until the test process ends, since the listener is never
                // stopped.
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    if (context.Request.Url.AbsolutePath == "/feed.ics")
                    {
                        await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(feed));
                    }
                    else { context.Response.StatusCode = 404; }
                    context.Response.Close();
                }
            });
            return url;
        }
    }
}
