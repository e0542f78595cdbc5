/*
 * Keeps local tracking state: time accumulated per date, the last time logs were synced, and a
 * list of attentiveness time slots. AddOrUpdateTrackedTime takes the span to add for a date, and
 * used slots are removed one timestamp at a time.
 */
using System;
using System.Collections.Generic;

namespace Elbeto.Admin.Desktop.Avalonia.Repository.IRepository
{
    public interface ITrackerRepository : IDbOnlyService
    {
        TimeSpan GetTrackedTimeForToday();
        void ClearTable();
        void AddOrUpdateTrackedTime(DateTime date, TimeSpan addedTime);
        void InsertOrUpdateLastLogsSyncTime(DateTime syncTime);
        DateTime? GetLastLogsSyncTime();
        void SaveUserAttentivenessTimeSlots(List<DateTime> timeSlots);
        List<DateTime> GetUserAttentivenessTimeSlots();
        void RemoveUsedUserAttentivenessSlots(DateTime usedSlot);
    }

}
