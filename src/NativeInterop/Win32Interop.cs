/*
 * Declares the native entry points and shapes that a WinForms program needs to show the shell's
 * folder picker and to talk to its window. BrowseInfo and BrowseCallback describe the dialog for
 * BrowseForFolder. That call returns a pointer to an item ID list, which GetPathFromIdList turns
 * into text in a buffer the caller supplies. GetMalloc hands out the shell's IMemoryAllocator,
 * whose Free releases memory the shell returns. WindowMessaging's calls let a callback send
 * messages to the dialog or rename its child windows.
 */
namespace NativeInterop {
  using System;
  using System.Security;
  using System.Runtime.InteropServices;

  /// <summary>Системный класс</summary>
  internal static partial class Win32Interop {
    /// <summary>Обмен сообщениями с окнами</summary>
    internal static class WindowMessaging {
      /// <summary>
      /// CharSet.Auto marshals the string lParam as wide text on Unicode systems and picks the
      /// matching SendMessage entry.
      /// </summary>
      [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
      public static extern IntPtr SendMessage(HandleRef hWnd, int msg, int wParam, string lParam);

      /// <summary>
      /// Overload for messages whose lParam is a plain number rather than text.
      /// </summary>
      [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
      public static extern IntPtr SendMessage(HandleRef hWnd, int msg, int wParam, int lParam);

      /// <summary>
      /// SetLastError keeps the Win32 error code so Marshal.GetLastWin32Error can read it when a
      /// zero handle comes back.
      /// </summary>
      [DllImport("user32.dll", EntryPoint = "FindWindowEx", SetLastError = true)]
      public static extern IntPtr FindWindowEx(HandleRef parent, IntPtr childAfter, string className, string windowName);

      [DllImport("user32.dll", EntryPoint = "SetWindowText", SetLastError = true)]
      public static extern bool SetWindowText(IntPtr hWnd, string text);
    }

    /// <summary>Callback of the shell's folder-browse dialog</summary>
    public delegate int BrowseCallback(IntPtr hWnd, int msg, IntPtr lParam, IntPtr lpData);

    /// <summary>Параметры диалога выбора папки</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class BrowseInfo {
      /// <summary>
      /// The layout is sequential, so field order and types must match the native BROWSEINFO
      /// structure exactly; reordering or inserting fields corrupts the call.
      /// </summary>
      public IntPtr OwnerHandle;
      public IntPtr RootItemId;
      public IntPtr DisplayNameBuffer;
      public string Title;
      public int Flags;
      public BrowseCallback Callback;
      public IntPtr CallbackParam;
      public int ImageIndex;
    }

    /// <summary>Функции оболочки Windows</summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class ShellApi {
      [DllImport("Shell32.dll", EntryPoint = "SHBrowseForFolder", CharSet = CharSet.Auto)]
      public static extern IntPtr BrowseForFolder([In] BrowseInfo browseInfo);

      /// <summary>
      /// Returns an HRESULT; on success the allocator is placed in element 0 of a one-element array
      /// the caller passes.
      /// </summary>
      [DllImport("Shell32.dll", EntryPoint = "SHGetMalloc")]
      public static extern int GetMalloc([Out] [MarshalAs(UnmanagedType.LPArray)] IMemoryAllocator[] allocator);

      /// <summary>
      /// path is a raw buffer owned by the caller; the function writes a null-terminated string
      /// there and returns false if the list has no file-system path.
      /// </summary>
      [DllImport("Shell32.dll", EntryPoint = "SHGetPathFromIDList", CharSet = CharSet.Auto)]
      public static extern bool GetPathFromIdList(IntPtr itemIdList, IntPtr path);

      /// <summary>
      /// Returns an HRESULT; the item ID list pointer for the requested folder comes back through
      /// itemIdList.
      /// </summary>
      [DllImport("Shell32.dll", EntryPoint = "SHGetSpecialFolderLocation")]
      public static extern int GetSpecialFolderLocation(IntPtr ownerHandle, int folder, ref IntPtr itemIdList);
    }

    /// <summary>Распределитель памяти оболочки</summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000002-0000-0000-c000-000000000046")]
    [SuppressUnmanagedCodeSecurity]
    public interface IMemoryAllocator {
      /// <summary>
      /// The GUID is IMalloc's, and with InterfaceIsIUnknown these methods must keep this exact
      /// order to line up with its vtable.
      /// </summary>
      [PreserveSig]
      IntPtr Alloc(int size);

      [PreserveSig]
      IntPtr Realloc(IntPtr block, int size);

      [PreserveSig]
      void Free(IntPtr block);

      [PreserveSig]
      int GetSize(IntPtr block);

      [PreserveSig]
      int DidAlloc(IntPtr block);

      [PreserveSig]
      void HeapMinimize();
    }
  }
}
