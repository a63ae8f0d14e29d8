using System;

namespace Fenrivia.UI
{
	/// <summary>
	/// The answer that WinMsgBox.MsgBox returns for a question (the Win32 IDYES).
	/// </summary>
	public enum QuestionResponse
	{
		/// <summary>
		/// Only YES is named; other MessageBox results have no member here.
		/// </summary>
		YES = 6
	}
}
