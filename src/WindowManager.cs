/*
 * Hides the player's own desktop window at startup, except in batch mode. It finds the top-level
 * window whose title equals the product name, minimizes it, and adds the tool-window extended
 * style, which keeps it off the taskbar. All three calls go through user32.dll.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class WindowManager : MonoBehaviour
{
    /// <summary>
    /// Values match the Win32 ShowWindow nCmdShow constants; only SW_MINIMIZE is used here.
    /// </summary>
    public enum EShowWindow
    {
        SW_HIDE = 0,
        SW_SHOWNORMAL = 1,
        SW_SHOWMINIMIZED = 2,
        SW_MAXIMIZE = 3,
        SW_SHOWNOACTIVATE = 4,
        SW_SHOW = 5,
        SW_MINIMIZE = 6,
        SW_SHOWMINNOACTIVE = 7,
        SW_SHOWNA = 8,
        SW_RESTORE = 9,
        SW_SHOWDEFAULT = 10,
        SW_FORCEMINIMIZE = 11
    }

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "FindWindow")]
    private static extern IntPtr FindWindowByCaption(IntPtr zeroOnly, string lpWindowName);//Win関数のFindWindowをInvoke

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, uint nCmdShow);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    /// <summary>
    /// Index that makes Get/SetWindowLong act on the extended window style.
    /// </summary>
    private const int GWL_EXSTYLE = -20;
    private const int WS_EX_TOOLWINDOW = 0x00000080;

    void Start()
    {
        if (!Application.isBatchMode)//バッチモードでないとき
        {
            IntPtr handle = FindWindowByCaption(IntPtr.Zero, Application.productName);//見つける
            // If no window has exactly that title, nothing is changed.
            if (handle == IntPtr.Zero)
            {
                return;
            }
            ShowWindow(handle, (uint)EShowWindow.SW_MINIMIZE);
            // Reads the current extended style and ORs in the tool-window bit, so the window keeps
            // its other style bits.
            SetWindowLong(handle, GWL_EXSTYLE, GetWindowLong(handle, GWL_EXSTYLE) | WS_EX_TOOLWINDOW);//ハンドル指定して非表示
        }
    }
}
