/*
 * Holds one booking's identifier, date range and two text fields, as read from and written to
 * calendars.
 */
namespace Core.Models
{
    public class BookingModel
    {
        public string Id { get; set; }
        public DateOnly BeginDate { get; set; }
        public DateOnly EndDate { get; set; }
        public string Description { get; set; }
        public string Summary { get; set; }
    }
}
