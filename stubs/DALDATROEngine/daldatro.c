/*
 * A stand-in for the DALDATRO engine (engine/bin/DALDATRO.exe beside Elteno.Dxp.DALDATRO.dll), the
 * outside interpreter that 113's DALDATROManagerImpl starts and talks to: a host program that these
 * machines lack, so no interpreter runs here. Started as the manager starts it (--server, stdin,
 * stdout and stderr in UTF-8), it speaks the manager's text protocol: it announces
 * "@:-- server started", reads each job between "@job begin ID" and "@job end ID" and answers it
 * with an empty output section on stdout ("@:-- begin ID" ... "@:-- end ID") and, on stderr, the
 * error section ("@:-- error begin ID" ... "@:-- error end ID") whose error message says that no
 * interpreter is here, so the job was not run. A "@break" that has arrived before a job is answered
 * interrupts it (both sections then hold their break marker and no answer); one that arrives while
 * no job waits has nothing to interrupt. "@shutdown" (or the end of its input) ends it with
 * "@:-- server shutdown". Started in any other mode (the debugger's), it says that no interpreter
 * is here and exits 1.
 */
#include <poll.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

static const char no_interpreter[] = "no DALDATRO interpreter is installed here (engine stand-in): the job was not run";

static char buffer[65536];
static size_t filled;
static int input_ended;

/* Reads more of stdin into the buffer; with wait 0 only what has already arrived. 0 when none. */
static int fill(int wait)
{
	struct pollfd in = { 0, POLLIN, 0 };
	ssize_t n;
	if (input_ended || filled == sizeof buffer)
		return 0;
	if (!wait && poll(&in, 1, 0) <= 0)
		return 0;
	n = read(0, buffer + filled, sizeof buffer - filled);
	if (n <= 0)
	{
		input_ended = 1;
		return 0;
	}
	filled += (size_t)n;
	return 1;
}

/*
 * Takes the next line of stdin (without its line end) into line; with wait 0 only a line that has
 * already arrived. 0 when there is none (or the input has ended). A line longer than the buffer
 * comes in pieces.
 */
static int next_line(char *line, size_t size, int wait)
{
	for (;;)
	{
		char *end = memchr(buffer, '\n', filled);
		size_t length = end ? (size_t)(end - buffer) : filled;
		if (end || filled == sizeof buffer || (input_ended && filled > 0))
		{
			size_t taken = length < size - 1 ? length : size - 1;
			memcpy(line, buffer, taken);
			line[taken] = '\0';
			if (taken > 0 && line[taken - 1] == '\r')
				line[taken - 1] = '\0';
			if (taken == length && end)
				taken++;
			memmove(buffer, buffer + taken, filled - taken);
			filled -= taken;
			return 1;
		}
		if (!fill(wait))
			return 0;
	}
}

/* Whether the next line, if it has already arrived, is a @break: it is taken then; any other stays. */
static int break_arrived(char *line, size_t size)
{
	while (fill(0))
		;
	if (filled < 7 || memcmp(buffer, "@break", 6) != 0 || (buffer[6] != '\n' && buffer[6] != '\r'))
		return 0;
	return next_line(line, size, 0);
}

/* Answers the job ID: the engine's error, or the break markers when it was interrupted. */
static void answer(const char *id, int broken)
{
	printf("@:-- begin %s\n", id);
	if (broken)
		printf("@:-- break %s\n", id);
	printf("@:-- end %s\n", id);
	fflush(stdout);
	fprintf(stderr, "@:-- error begin %s\n", id);
	if (broken)
		fprintf(stderr, "@:-- error break %s\n", id);
	else
		fprintf(stderr, "@:- error message %s\n%s\n@:- error traceback %s\nNo traceback available\n", id, no_interpreter, id);
	fprintf(stderr, "@:-- error end %s\n", id);
	fflush(stderr);
}

int main(int argc, char **argv)
{
	static char line[sizeof buffer + 1], id[256];
	int server = 0;
	for (int i = 1; i < argc; i++)
		server |= strcmp(argv[i], "--server") == 0;
	if (!server)
	{
		fprintf(stderr, "%s\n", no_interpreter);
		return 1;
	}

	printf("@:-- server started\n");
	fflush(stdout);
	while (next_line(line, sizeof line, 1))
	{
		if (strcmp(line, "@shutdown") == 0)
			break;
		if (strncmp(line, "@job begin ", 11) != 0)
			continue; /* a blank line, or a @break with no job to interrupt */

		snprintf(id, sizeof id, "%.255s", line + 11);
		int ended = 0;
		while (!ended && next_line(line, sizeof line, 1))
			ended = strncmp(line, "@job end", 8) == 0;
		if (!ended)
			break;
		/* A break that came in after the job, before its answer, interrupts it. */
		answer(id, break_arrived(line, sizeof line));
	}
	printf("@:-- server shutdown\n");
	fflush(stdout);
	return 0;
}
