/*
 * Declares platform-invoke bindings to the Win32 MessageBox function in its auto, Unicode and ANSI
 * forms; MB_OK is the type flag for a box that shows only an OK button.
 */
using System;
using System.Runtime.InteropServices;

namespace Fenrivia.UI
{
	public class WinMsgBox
	{
		public const UInt32 MB_OK = 0;

		[DllImport("User32.dll",CharSet=CharSet.Auto, EntryPoint="MessageBox")] 
		public static extern int MsgBox(int hWnd, String text, 
			String caption, UInt32 type);

		[DllImport("User32.dll", CharSet=CharSet.Unicode, EntryPoint="MessageBoxW")] 
		public static extern int MsgBoxW(int hWnd, string text, 
			string caption, uint type);

		[DllImport("User32.DLL", CharSet = CharSet.Ansi, ExactSpelling = true, 
			 EntryPoint="MessageBoxA")]
		public static extern int MsgBoxA(int hWnd, String text, 
			String caption, UInt32 type);
	}
}
