/*
 * Takes a screenshot of the whole X display (the root window of DISPLAY) through libX11 and
 * returns it as JPEG bytes. Linux only; returns null when there is no display or anything fails.
 */
using System.Runtime.InteropServices;
using SkiaSharp;

namespace Elbeto.Admin.Desktop.Avalonia.Helpers;

public static class ScreenCaptureHelper
{
    private const string LibX11 = "libX11.so.6";
    private const int ZPixmap = 2;
    private static readonly nuint AllPlanes = nuint.MaxValue;

    /// <summary>
    /// Captures the screen as a JPEG at the given quality (1..100; 0 or less means 80), or null.
    /// </summary>
    public static byte[]? CaptureScreen(int imageQuality)
    {
        if (!OperatingSystem.IsLinux())
        {
            return null;
        }

        int quality = imageQuality <= 0 ? 80 : Math.Min(imageQuality, 100);
        IntPtr display = IntPtr.Zero;
        IntPtr image = IntPtr.Zero;
        try
        {
            display = XOpenDisplay(IntPtr.Zero);
            if (display == IntPtr.Zero)
            {
                return null;
            }

            IntPtr root = XDefaultRootWindow(display);
            if (XGetWindowAttributes(display, root, out XWindowAttributes attributes) == 0
                || attributes.width <= 0 || attributes.height <= 0)
            {
                return null;
            }

            image = XGetImage(display, root, 0, 0, (uint)attributes.width, (uint)attributes.height, AllPlanes, ZPixmap);
            if (image == IntPtr.Zero)
            {
                return null;
            }

            XImage header = Marshal.PtrToStructure<XImage>(image);
            if (header.bits_per_pixel != 32 || header.data == IntPtr.Zero)
            {
                return null;
            }

            // 32-bpp ZPixmap on a little-endian server is B,G,R,X in memory; the X byte is
            // unused, so the bitmap is marked opaque. A red mask of 0xff means R,G,B,X instead.
            SKColorType colorType = header.red_mask == 0xff ? SKColorType.Rgba8888 : SKColorType.Bgra8888;
            var info = new SKImageInfo(header.width, header.height, colorType, SKAlphaType.Opaque);
            using var bitmap = new SKBitmap();
            if (!bitmap.InstallPixels(info, header.data, header.bytes_per_line))
            {
                return null;
            }

            using SKData? jpeg = bitmap.Encode(SKEncodedImageFormat.Jpeg, quality);
            return jpeg?.ToArray();
        }
        catch
        {
            return null;
        }
        finally
        {
            // The pixels were encoded above, so the X image can go before returning.
            if (image != IntPtr.Zero)
            {
                try { XDestroyImage(image); } catch { }
            }
            if (display != IntPtr.Zero)
            {
                try { XCloseDisplay(display); } catch { }
            }
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct XWindowAttributes
    {
        public int x, y, width, height, border_width, depth;
        public IntPtr visual;
        public IntPtr root;
        public int c_class, bit_gravity, win_gravity, backing_store;
        public nuint backing_planes, backing_pixel;
        public int save_under;
        public IntPtr colormap;
        public int map_installed, map_state;
        public nint all_event_masks, your_event_mask, do_not_propagate_mask;
        public int override_redirect;
        public IntPtr screen;
    }

    // The leading fields of Xlib's XImage, up to the masks (longs are pointer-sized on Linux).
    [StructLayout(LayoutKind.Sequential)]
    private struct XImage
    {
        public int width, height, xoffset, format;
        public IntPtr data;
        public int byte_order, bitmap_unit, bitmap_bit_order, bitmap_pad, depth, bytes_per_line, bits_per_pixel;
        public nuint red_mask, green_mask, blue_mask;
    }

    [DllImport(LibX11)]
    private static extern IntPtr XOpenDisplay(IntPtr displayName);

    [DllImport(LibX11)]
    private static extern IntPtr XDefaultRootWindow(IntPtr display);

    [DllImport(LibX11)]
    private static extern int XGetWindowAttributes(IntPtr display, IntPtr window, out XWindowAttributes attributes);

    [DllImport(LibX11)]
    private static extern IntPtr XGetImage(IntPtr display, IntPtr drawable, int x, int y, uint width, uint height, nuint planeMask, int format);

    [DllImport(LibX11)]
    private static extern int XDestroyImage(IntPtr image);

    [DllImport(LibX11)]
    private static extern int XCloseDisplay(IntPtr display);
}
