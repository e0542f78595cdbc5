/*
 * Tells whether the user has been idle (no keyboard or mouse input) for longer than the tenant's
 * idle time, reading the idle time from the X server's screen-saver extension (libXss), and maps
 * a tracking mode to its idle log kind.
 */
using System.Runtime.InteropServices;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Enums;

namespace Elbeto.Admin.DesktopLite.CrossPlatform.Helper;

public static class IdleTimeDetectionHelper
{
    private const string LibX11 = "libX11.so.6";
    private const string LibXss = "libXss.so.1";

    private static readonly object XLock = new();
    private static IntPtr _display;
    private static IntPtr _info;
    private static bool _unavailable;

    /// <summary>The result of the last <see cref="CheckSystemIsIdle"/>.</summary>
    public static bool IsIdle { get; private set; }

    /// <summary>Reads how long the user has been without input, or null when it cannot be read.</summary>
    internal static Func<TimeSpan?> ReadIdleTime = ReadXIdleTime;

    public static bool CheckSystemIsIdle(TrackerSettingsDto? settings, LogForEnum currentMode)
    {
        bool modeAllowsIdle = currentMode switch
        {
            LogForEnum.Private => settings?.IsPrivateIdle == true,
            LogForEnum.Meeting => settings?.IsMeetingIdle == true,
            _ => true
        };

        bool idle = false;
        if (settings != null && (int)settings.IdleTime > 0 && modeAllowsIdle)
        {
            TimeSpan? idleTime = ReadIdleTime();
            idle = idleTime.HasValue && idleTime.Value >= TimeSpan.FromMinutes((int)settings.IdleTime);
        }

        IsIdle = idle;
        return idle;
    }

    public static LogForEnum GetIdleEnum(LogForEnum mode)
    {
        return mode switch
        {
            LogForEnum.Working => LogForEnum.WorkingIdle,
            LogForEnum.Private => LogForEnum.PrivateIdle,
            LogForEnum.Meeting => LogForEnum.MeetingIdle,
            _ => LogForEnum.Idle
        };
    }

    // Keeps one display connection and one info buffer for the life of the process; a missing
    // library or extension turns the reading off for good, a missing display is retried.
    private static TimeSpan? ReadXIdleTime()
    {
        if (!OperatingSystem.IsLinux())
        {
            return null;
        }

        lock (XLock)
        {
            if (_unavailable)
            {
                return null;
            }

            try
            {
                if (_display == IntPtr.Zero)
                {
                    IntPtr display = XOpenDisplay(IntPtr.Zero);
                    if (display == IntPtr.Zero)
                    {
                        return null;
                    }
                    if (XScreenSaverQueryExtension(display, out _, out _) == 0)
                    {
                        XCloseDisplay(display);
                        _unavailable = true;
                        return null;
                    }
                    _info = XScreenSaverAllocInfo();
                    if (_info == IntPtr.Zero)
                    {
                        XCloseDisplay(display);
                        return null;
                    }
                    _display = display;
                }

                if (XScreenSaverQueryInfo(_display, XDefaultRootWindow(_display), _info) == 0)
                {
                    return null;
                }

                XScreenSaverInfo info = Marshal.PtrToStructure<XScreenSaverInfo>(_info);
                return TimeSpan.FromMilliseconds(info.idle);
            }
            catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
            {
                _unavailable = true;
                return null;
            }
            catch
            {
                return null;
            }
        }
    }

    // XScreenSaverInfo from X11/extensions/scrnsaver.h; Window and unsigned long are
    // pointer-sized on Linux, so the idle milliseconds sit at offset 24 on 64-bit.
    [StructLayout(LayoutKind.Sequential)]
    private struct XScreenSaverInfo
    {
        public nuint window;
        public int state;
        public int kind;
        public nuint til_or_since;
        public nuint idle;
        public nuint eventMask;
    }

    [DllImport(LibX11)]
    private static extern IntPtr XOpenDisplay(IntPtr displayName);

    [DllImport(LibX11)]
    private static extern IntPtr XDefaultRootWindow(IntPtr display);

    [DllImport(LibX11)]
    private static extern int XCloseDisplay(IntPtr display);

    [DllImport(LibXss)]
    private static extern int XScreenSaverQueryExtension(IntPtr display, out int eventBase, out int errorBase);

    [DllImport(LibXss)]
    private static extern IntPtr XScreenSaverAllocInfo();

    [DllImport(LibXss)]
    private static extern int XScreenSaverQueryInfo(IntPtr display, IntPtr drawable, IntPtr info);
}
