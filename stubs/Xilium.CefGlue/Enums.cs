// A stand-in for the enumerations of Xilium.CefGlue, written from their callers (Elteno.Dxp.Cef
// parts 004, 123, 130): only the members those callers name.
using System;

namespace Xilium.CefGlue
{
    public enum CefRuntimePlatform { Windows, Linux, MacOS }

    public enum CefThreadId { UI, FileBackground, File = FileBackground, IO, Renderer }

    public enum CefProcessId { Browser, Renderer }

    public enum CefPaintElementType { View, Popup }

    public enum CefLogSeverity { Default, Verbose, Info, Warning, Error, Fatal, Disable = 99 }

    /// <summary>
    /// CEF defines many more cursor types between Help and Custom, so Custom has a much larger
    /// value there than the 6 it gets here.
    /// </summary>
    public enum CefCursorType { Pointer, Cross, Hand, IBeam, Wait, Help, Custom }

    public enum CefTerminationStatus { AbnormalTermination, ProcessWasKilled, ProcessCrashed, OutOfMemory }

    public enum CefWindowOpenDisposition { Unknown, CurrentTab, SingletonTab, NewForegroundTab, NewBackgroundTab, NewPopup, NewWindow }

    public enum CefKeyEventType { RawKeyDown, KeyDown, KeyUp, Char }

    [Flags]
    public enum CefV8PropertyAttribute { None = 0, ReadOnly = 1, DontEnum = 2, DontDelete = 4 }

    [Flags]
    public enum CefEventFlags : uint
    {
        None = 0,
        CapsLockOn = 1 << 0,
        ShiftDown = 1 << 1,
        ControlDown = 1 << 2,
        AltDown = 1 << 3,
        LeftMouseButton = 1 << 4,
        MiddleMouseButton = 1 << 5,
        RightMouseButton = 1 << 6,
    }

    [Flags]
    public enum CefDragOperationsMask : uint
    {
        None = 0,
        Copy = 1,
        Link = 2,
        Generic = 4,
        Private = 8,
        Move = 16,
        Delete = 32,
        Every = uint.MaxValue,
    }
}
