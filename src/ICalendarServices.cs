/*
 * Converts between bookings and iCalendar text. GetBookingsFromUrl downloads a calendar feed,
 * parses it with Ical.Net and maps each event to a BookingModel. GenerateICalFile writes the
 * calendar header, has AddVEvent append one VEVENT per booking to the same StringBuilder, then
 * closes the calendar.
 */
using Core.Interfaces.ICalHandler;
using Core.Models;
using Ical.Net;
using System.Text;

namespace ICalHandler.Services
{
    public class ICalendarServices : IICalanderServices
    {
        public async Task<List<BookingModel>> GetBookingsFromUrl(string url)
        {
            List<BookingModel> bookings = new List<BookingModel>();

            Calendar calendar;
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
                // The whole response body is read into memory before parsing, and the HttpClient
                // is disposed once the bytes are loaded.
                calendar = Calendar.Load(new MemoryStream(await httpClient.GetByteArrayAsync(url)));
            }
            foreach (var ev in calendar.Events)
            {
                // Only the year, month and day of the start and end are kept, so any time of day
                // is dropped.
                bookings.Add(new BookingModel
                {
                    Id = ev.Uid,
                    BeginDate = new DateOnly(ev.DtStart.Year, ev.DtStart.Month, ev.DtStart.Day),
                    EndDate = new DateOnly(ev.DtEnd.Year, ev.DtEnd.Month, ev.DtEnd.Day),
                    Description = ev.Description,
                    Summary = ev.Summary
                });

            }
            return bookings;
        }
        public string GenerateICalFile(List<BookingModel> bookings)
        {
            var sb = new StringBuilder();
            // Add beginning lines
            sb.AppendLine("BEGIN:VCALENDAR");
            sb.AppendLine("PRODID:-//LorviTro Ab//SyverexRental Calendar 0.1//EN");
            sb.AppendLine("CALSCALE:GREGORIAN");
            sb.AppendLine("VERSION:2.0");  

            // VEvents
            sb = AddVEvent(sb, bookings);

            // Add closing line
            sb.AppendLine("END:VCALENDAR");

            return sb.ToString();
        }
        public StringBuilder AddVEvent(StringBuilder sb, List<BookingModel> bookings)
        {
            try
            {
                foreach (var booking in bookings)
                {
                    sb.AppendLine("BEGIN:VEVENT");
                    // The yyyyMMdd format gives the eight-digit form that a VALUE=DATE property
                    // expects.
                    sb.AppendLine("DTEND;VALUE=DATE:" + booking.EndDate.ToString("yyyyMMdd"));
                    sb.AppendLine("DTSTART;VALUE=DATE:" + booking.BeginDate.ToString("yyyyMMdd"));
                    // Ids already containing the listed domain are written unchanged, and every
                    // other Id gets the local suffix appended.
                    sb.AppendLine("UID:" + booking.Id + (booking.Id.Contains("@airbnb.com")? "" : "@syverexrental.example"));
                    if (booking.Description != null && booking.Description != string.Empty)
                    {
                        sb.AppendLine("DESCRIPTION:" + Escape(booking.Description));
                    }
                    // An empty or null summary becomes the fixed text Reserved, so every event has
                    // a SUMMARY line, while an empty DESCRIPTION is simply left out.
                    if(booking.Summary != null && booking.Summary != string.Empty)
                    {
                        sb.AppendLine("SUMMARY:" + Escape(booking.Summary));
                    }
                    else { sb.AppendLine("SUMMARY:Reserved"); }
                    sb.AppendLine("END:VEVENT");
                }
                return sb;
            }
            catch (Exception)
            {
                return null;
            }
        }
        // Escapes a TEXT value as iCalendar needs: backslash, semicolon, comma and line breaks.
        private static string Escape(string text)
        {
            // Backslash is replaced first so that backslashes added by later replacements are not
            // doubled. CRLF is handled before a lone LF so one line break becomes a single \n; for
            // example a,b;c becomes a\,b\;c.
            return text.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }
    }
}
