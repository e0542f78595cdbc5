/*
 * Records answers to attentiveness prompts on the server and falls back to a local store when a
 * post fails. Live answers, missed prompts and past slots without a log all go through
 * SubmitAsync. SubmitAsync blocks concurrent submissions for the same prompt time and afterwards
 * clears the slot from the tracker store and SharedTimer. RetryUnsubmittedLogsAsync later re-posts
 * what the local store kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Enums;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Desktop.Avalonia.Helpers;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;
using Elbeto.Admin.DesktopLite.CrossPlatform.Helper;

namespace Elbeto.Admin.Desktop.Avalonia.ViewModels
{
    public class UserAttentivenessViewModel
    {
        private readonly ITrackerRepository _trackerRepository;
        private readonly IUserAttentivenessRepository _userAttentivenessRepository;
        private readonly ILoggerService _logger;
        /// <summary>
        /// Shared by every instance and guarded by _lock, it holds the prompt times currently being
        /// submitted, so the same slot is never posted twice at once.
        /// </summary>
        private static readonly HashSet<DateTime> _processingSlots = new HashSet<DateTime>();
        private static readonly object _lock = new object();

        public UserAttentivenessViewModel(IConfiguration configuration, ILoggerService logger, ITrackerRepository trackerRepository, IUserAttentivenessRepository userAttentivenessRepository)
        {
            _trackerRepository = trackerRepository;
            _userAttentivenessRepository = userAttentivenessRepository;
            _logger = logger;
        }
        /// <summary>
        /// A call for a slot already in flight returns without posting. A non-success response
        /// saves the log locally for retry, and either way the slot is then removed so it is not
        /// recovered again. If the post throws, the error is logged and the slot stays in both
        /// stores.
        /// </summary>
        public async Task SubmitAsync(CreateUserAttentivenessLogDto dto)
        {
            var isSlotAdded = false;
            try
            {
                lock (_lock)
                {
                    if (_processingSlots.Contains(dto.QuestionShownAt))
                    {
                        _logger.Logger.Info($"Slot {dto.QuestionShownAt} already processing. Skipping.");
                        return;
                    }
                    _processingSlots.Add(dto.QuestionShownAt);
                    isSlotAdded = true;
                }

                var res = await APIRequestHelper.PostAPI(dto, ApiUrlHelper.AvaloniaUrls.UserAttentivenessUrl.CreateLogAPI, "Create User Attentiveness Log");
                if (!res.IsSuccessStatusCode)
                {
                    _userAttentivenessRepository.AddOrUpdate(dto, false);
                }
                _trackerRepository.RemoveUsedUserAttentivenessSlots(dto.QuestionShownAt);
                SharedTimer.RemoveUserAttentivenessUsedSlot(dto.QuestionShownAt);

            }
            catch (Exception ex)
            {
                _logger.Logger.Error(ex);
            }
            finally
            {
                // Only the call that claimed the slot releases it, so a skipped duplicate cannot
                // free another call's claim.
                if (isSlotAdded)
                {
                    lock (_lock)
                    {
                        _processingSlots.Remove(dto.QuestionShownAt);
                    }
                }
            }
        }
        /// <summary>
        /// Builds an Idle answer for the prompt still shown. TimeTaken is the whole seconds since
        /// it appeared, truncated, so 90.7 seconds becomes 90.
        /// </summary>
        public async Task SubmitMissedAsync()
        {
            var attentiveness = ResolveAttentiveness();
            var dto = new CreateUserAttentivenessLogDto
            {
                UserId = SharedTimer.userId,
                QuestionShownAt = SharedTimer.AttentivenessPopupShownAt,
                AnswerType = AnswerTypeEnum.Idle,
                TimeTaken = (int)(DateTime.Now - SharedTimer.AttentivenessPopupShownAt).TotalSeconds,
                ActivityType = attentiveness,
            };
            await SubmitAsync(dto);
        }

        /// <summary>
        /// Future slots are skipped. A past slot counts as already logged when any locally saved
        /// log for the user lies within 60 seconds of it; for example, a saved log at 10:00:30
        /// covers a slot at 10:01:00, which is 30 seconds away. Remaining slots are sent as
        /// NoResponse, with the lock state read now rather than at the slot's time.
        /// </summary>
        public async Task RecoverMissedSlotsAsync()
        {
            var userId = SharedTimer.userId;
            var allSlots = _trackerRepository.GetUserAttentivenessTimeSlots();
            if (allSlots == null || allSlots.Count == 0) return;
            var savedLogs = _userAttentivenessRepository.GetByUserId(userId);
            foreach (var slot in allSlots.ToList())
            {
                if (slot >= DateTime.Now) continue;
                var alreadySaved = savedLogs.Any(x =>
                    Math.Abs((DateTime.Parse(x["QuestionShownAt"].ToString()) - slot).TotalSeconds) <= 60);

                if (alreadySaved) continue;

                var dto = new CreateUserAttentivenessLogDto
                {
                    UserId = userId,
                    QuestionShownAt = slot,
                    AnswerType = AnswerTypeEnum.NoResponse,
                    TimeTaken = 0,
                    ActivityType = SharedTimer.isSystemLock ? LogForEnum.Locked : LogForEnum.Idle
                };
                await SubmitAsync(dto);
            }
        }
        /// <summary>
        /// While idle, the idle helper picks the value from the current app mode. Otherwise three
        /// modes map to their Idle variants, such as SystemLocked to SystemLockedIdle, and any
        /// other mode is returned as is.
        /// </summary>
        public LogForEnum ResolveAttentiveness()
        {
            if (IdleTimeDetectionHelper.IsIdle)
                return IdleTimeDetectionHelper.GetIdleEnum(SharedTimer.CurrentAppMode);

            return SharedTimer.CurrentAppMode switch
            {
                LogForEnum.SystemWaking => LogForEnum.SystemWakingIdle,
                LogForEnum.SystemLocked => LogForEnum.SystemLockedIdle,
                LogForEnum.BreakSystemWaking => LogForEnum.BreakSystemWakingIdle,
                _ => SharedTimer.CurrentAppMode
            };
        }

        public async Task RetryUnsubmittedLogsAsync()
        {
            var userId = SharedTimer.userId;
            var logs = _userAttentivenessRepository.GetUnsubmittedLogs(userId);
            if (logs == null || logs.Count == 0)
                return;

            // Each stored row is turned back into a DTO by converting its column values, with
            // QuestionShownAt marked as local time. On success the row is marked submitted.
            // A failed or throwing post moves on to the next row and leaves it unsubmitted.
            foreach (var log in logs)
            {
                var dto = new CreateUserAttentivenessLogDto
                {
                    UserId = Convert.ToInt64(log["UserId"]),
                    QuestionShownAt = DateTime.SpecifyKind(DateTime.Parse(log["QuestionShownAt"].ToString()), DateTimeKind.Local),
                    AnswerType = (AnswerTypeEnum)Convert.ToInt32(log["AnswerType"]),
                    TimeTaken = Convert.ToInt32(log["TimeTaken"]),
                    ActivityType = (LogForEnum)Convert.ToInt32(log["ActivityType"]),
                };

                try
                {
                    var res = await APIRequestHelper.PostAPI(dto, ApiUrlHelper.AvaloniaUrls.UserAttentivenessUrl.CreateLogAPI, "Retry User Attentiveness Log");
                    if (res.IsSuccessStatusCode)
                    {
                        _userAttentivenessRepository.AddOrUpdate(dto, true);
                    }
                }
                catch { }
            }
        }
    }
}
