/*
 * Stand-in (stubs/Configurators): native launcher of the selection-tool stand-ins. Built by the
 * Configurators project into IExplore.exe and ExSelAirClient beside Configurators.exe. It runs
 * Configurators.exe inside this process through the Mono runtime, with its own file name as the
 * tool to be:
 *   - a process's name under Mono is the name of its executable file, so the ExSelAir client is
 *     named "ExSelAirClient" (the add-in looks for a process whose name contains "ExSelAir");
 *   - Mono's Process.Start finds "IExplore.exe" on PATH, and a native file found there is started
 *     by its full path (a managed .exe found there would be handed to mono by its bare name).
 */
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

extern int mono_main(int argc, char *argv[]);

int main(int argc, char **argv)
{
	char self[4096];
	ssize_t n = readlink("/proc/self/exe", self, sizeof self - 32);
	if (n <= 0)
		return 127;
	self[n] = 0;
	char *name = strrchr(self, '/') + 1;
	char *tool = strdup(name);
	strcpy(name, "Configurators.exe");

	char **args = calloc(argc + 3, sizeof *args);
	args[0] = argv[0];
	args[1] = self;
	args[2] = tool;
	for (int i = 1; i < argc; i++)
		args[i + 2] = argv[i];
	return mono_main(argc + 2, args);
}
