/*
 * Builds an HTML section listing a user's due note reminders as of now. It queries Note through an
 * XPView with the user's reminder criteria, adds the reminder columns and sorts by ReminderDue.
 * Each record becomes one table row, in column order, with every value HTML-encoded. No header row
 * is written.
 */
using DevExpress.Xpo;
using Expand.Extensions;
using System;
using System.Text;
using Expand.Data.Objects;

namespace Expand.Data.UserActivityReport
{
    public class UserReminderDueReport
    {
        public static string GetHTML(User user)
        {
            StringBuilder result = new StringBuilder();
            result.AppendLine("<h1 id='NotesReminderDue'>Notes Reminder Due</h1>");

            result.AppendLine("<table>");

            XPView reminders = user.ISession.GetView<Note>(User.GetReminderCriteria(DateTime.Now, user.ID));
            foreach (var prop in ReminderHelper.GetViewProperties())
            {
                reminders.AddProperty(prop);
            }
            // Columns and sorting are set before the loop below enumerates the view and its
            // records are read.
            reminders.Sorting.Add(Note.Fields.ReminderDue.ToSortProperty());
            foreach (ViewRecord item in reminders)
            {
                result.AppendLine("<tr>");
                // Cells are read by index, so their order follows the order in which the
                // properties were added above.
                for (int i = 0; i < reminders.Properties.Count; i++)
                    result.AppendLine("<td>" + System.Net.WebUtility.HtmlEncode(Convert.ToString(item[i])) + "</td>");
                result.AppendLine("</tr>");
            }
            result.AppendLine("</table>");

            return result.ToString();
        }

        public UserReminderDueReport()
        {

        }
    }
}
