/*
 * Kinds of activity log entry, with working, meeting and private states kept in separate numeric
 * bands.
 */
namespace Elbeto.Admin.Base.Enums
{
    public enum LogForEnum
    {
        SystemLock = 1,
        SystemUnlock = 2,
        RejectScreenShot = 3,
        Start = 4,
        Stop = 5,
        SaveScreenShot = 6,
        WorkingIdle = 7,
        Working = 8,
        Manually = 10,

        StartAsInMeeting = 15,
        StopAsInMeeting = 16,
        MeetingInfo = 17,
        Meeting = 18,

        StartAsPrivate = 20,
        StopAsPrivate = 21,
        PrivateInfo = 22,
        Private = 23,

        /// <summary>
        /// The idle variants sit apart from their bands, at 65 and 75.
        /// </summary>
        PrivateIdle = 65,
        MeetingIdle = 75,

        Idle = 30,
        Locked = 31,
        SystemWaking = 32,
        SystemWakingIdle = 33,
        SystemLocked = 34,
        SystemLockedIdle = 35,
        BreakSystemWaking = 36,
        BreakSystemWakingIdle = 37
    }
}
