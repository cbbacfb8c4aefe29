// Stand-in for Aspose.Email's AppointmentSaveFormat: the format MapiCalendar.Save writes.
namespace Aspose.Email.Calendar
{
    public enum AppointmentSaveFormat
    {
        Ics,
    }
}
