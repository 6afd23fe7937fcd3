/*
 * Lists three reminder choices: one hour, tomorrow, or next week.
 */
namespace DRATETIX.Portable.Models
{
    public enum ReminderPopUp
    {
        OneHour,
        Tomorrow,
        NextWeek
    }
}
