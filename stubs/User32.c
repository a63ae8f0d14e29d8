/* Stand-in for Windows' User32.dll MessageBox, which Fenrivia.UI.WinMsgBox imports.
 * Mono loads it as libUser32.so beside the program. It shows the caption and text with
 * xmessage (Debian's x11-utils) and returns the value of the button pressed:
 * type 0 (MB_OK): OK = IDOK 1; type 4 (MB_YESNO): Yes = IDYES 6, No = IDNO 7. */
#include <errno.h>
#include <sys/types.h>
#include <sys/wait.h>
#include <unistd.h>

int MessageBox(int hWnd, const char *text, const char *caption, unsigned int type)
{
	const char *buttons = (type == 4) ? "Yes:6,No:7" : "OK:1";
	const char *button = (type == 4) ? "Yes" : "OK";
	int status = 0;
	pid_t pid = fork();

	if (pid == 0)
	{
		execlp("xmessage", "xmessage", "-center", "-title", caption, "-buttons", buttons,
			"-default", button, text, (char *) 0);
		_exit(0);
	}
	if (pid < 0)
		return 0;
	while (waitpid(pid, &status, 0) < 0)
		if (errno != EINTR)
			return 0;
	if (!WIFEXITED(status))
		return 0;
	return WEXITSTATUS(status);
}
