/*
 * Fetches bookings from the URL given as the first argument, prints each one, then prints them
 * exported as iCalendar text.
 */
using ICalHandler.Services;

var services = new ICalendarServices();
var bookings = await services.GetBookingsFromUrl(args[0]);
foreach (var booking in bookings)
{
    Console.WriteLine($"{booking.Id}: {booking.BeginDate:yyyy-MM-dd} to {booking.EndDate:yyyy-MM-dd} {booking.Summary} {booking.Description}");
}
Console.Write(services.GenerateICalFile(bookings));
