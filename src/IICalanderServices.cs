/*
 * Declares how bookings are fetched from a calendar URL and how a booking list is turned into
 * iCalendar text.
 */
using Core.Models;

namespace Core.Interfaces.ICalHandler
{
    public interface IICalanderServices
    {
        Task<List<BookingModel>> GetBookingsFromUrl(string url);
        string GenerateICalFile(List<BookingModel> bookings);
    }
}
