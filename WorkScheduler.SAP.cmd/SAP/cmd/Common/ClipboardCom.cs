/*
 * Wraps Win32 clipboard calls to read, replace or empty the clipboard's Unicode text. Each public
 * method opens the clipboard with no owner window, does its work, and closes it again before
 * returning, so other programs are not locked out. Reading locks the global memory handle only
 * long enough to copy the UTF-16 string out. Writing copies the string into global memory and
 * hands that block to the clipboard.
 */
using System;
using System.Runtime.InteropServices;

namespace WorkScheduler.SAP.cmd.Common;

internal static class ClipboardCom
{
    /// <summary>
    /// Standard Windows clipboard format number for null-terminated UTF-16 text.
    /// </summary>
    private const uint CF_UNICODETEXT = 13;

    [DllImport("user32.dll")]
    private static extern IntPtr GetClipboardData(uint uFormat);

    [DllImport("user32.dll")]
    private static extern bool SetClipboardData(uint uFormat, IntPtr data);

    [DllImport("user32.dll")]
    private static extern bool EmptyClipboard();

    [DllImport("user32.dll")]
    private static extern bool IsClipboardFormatAvailable(uint format);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool OpenClipboard(IntPtr hWndNewOwner);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool CloseClipboard();

    [DllImport("kernel32.dll")]
    private static extern IntPtr GlobalLock(IntPtr hMem);

    [DllImport("kernel32.dll")]
    private static extern bool GlobalUnlock(IntPtr hMem);


    /// <summary>
    /// Returns null when no Unicode text is on the clipboard or when the clipboard cannot be
    /// opened, for example while another window holds it.
    /// </summary>
    public static string? GetText()
    {
        if (!IsClipboardFormatAvailable(CF_UNICODETEXT))
        {
            return null;
        }

        if (!OpenClipboard(IntPtr.Zero))
        {
            return null;
        }

        string? data = null;

        try
        {
            // The handle stays owned by the clipboard, so it is only locked and unlocked here and
            // never freed.
            var hGlobal = GetClipboardData(CF_UNICODETEXT);
            if (hGlobal != IntPtr.Zero)
            {
                var lpwcstr = GlobalLock(hGlobal);
                if (lpwcstr != IntPtr.Zero)
                {
                    try
                    {
                        // Copies characters up to the terminating null into a managed string, so
                        // the text stays valid after the unlock and close.
                        data = Marshal.PtrToStringUni(lpwcstr);

                    }
                    finally
                    {
                        if (lpwcstr != IntPtr.Zero)
                        {
                            GlobalUnlock(lpwcstr);
                        }
                    }
                }
            }
        }
        finally
        {
            // Runs in finally so the clipboard is released even if reading throws.
            CloseClipboard();
        }

        return data;



    }

    /// <summary>
    /// Returns false when the clipboard cannot be opened or the system refuses the data.
    /// </summary>
    public static bool SetText(string newText)
    {

        if (!OpenClipboard(IntPtr.Zero))
            return false;
        // Takes the clipboard over, so no other format stays beside the new text.
        EmptyClipboard();

        // Copies the string, with a terminating null, into unmanaged memory that the clipboard can
        // take over.
        var hGlobal = Marshal.StringToHGlobalUni(newText);
        if (hGlobal != IntPtr.Zero)
        {
            try
            {
                // On success the system owns the block, so it is not freed; only a refused block
                // is released here.
                if (!SetClipboardData(CF_UNICODETEXT, hGlobal))
                {
                    Marshal.FreeHGlobal(hGlobal);
                    return false;
                }
            }
            finally
            {
                CloseClipboard();
            }

        }
        else
        {
            CloseClipboard();
        }

        return true;
    }

    /// <summary>
    /// Returns false if the clipboard cannot be opened or emptied; it is closed in both cases once
    /// it has been opened.
    /// </summary>
    public static bool Clear()
    {
        if (!OpenClipboard(IntPtr.Zero))
            return false;

        try
        {
            if (!EmptyClipboard())
            {
                return false;
            }
        }
        finally
        {
            CloseClipboard();
        }

        return true;
    }




}
