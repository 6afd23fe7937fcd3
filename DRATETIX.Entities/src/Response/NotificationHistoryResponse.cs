/*
 * Returns notification history entries as a list, null unless set.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities.Response
{
    public class NotificationHistoryResponse
    {
        public List<NotificationHistory> NotificationHistoryList { get; set; }
    }
}
