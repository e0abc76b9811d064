/* Stand-in for the setup package (the branding packageName, SetupBusinessSetup.exe): the
 * self-extractor a user starts, which starts SetupBusiness.exe and waits for it, so that the
 * wizard finds the package as its parent process (InstallationHelper.GetParentExe). Here it
 * starts `mono SetupBusiness.exe` from its own folder, or from the folder above when it is a newer
 * package downloaded into SetupBusinessUpdate, with the arguments it is given.
 * `/C:"<command>"` replaces the package's command, as SetupAutoUpdateManager.ExecuteSetupAutoUpdate
 * passes it: the wizard starts with that command's arguments, once the wizard that started this
 * package has ended (as a self-extractor's unpacking gives it time to), so that the old package
 * no longer runs when the new wizard copies this one over it. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/wait.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    char dir[4096], exe[4200], *cmd, *w, **args;
    int k = 0, i, status, quoted = 0;
    pid_t starter = 0;
    ssize_t n = 0;
    for (i = 1; i < argc; i++) n += strlen(argv[i]) + 1;
    args = calloc(argc + n + 3, sizeof *args);  /* room for one argument per character */
    n = readlink("/proc/self/exe", dir, sizeof dir - 1);
    if (n <= 0) return 1;
    dir[n] = 0;
    for (i = 0; i < 2; i++) {
        *strrchr(dir, '/') = 0;
        snprintf(exe, sizeof exe, "%s/SetupBusiness.exe", dir);
        if (!access(exe, R_OK)) break;
    }
    if (i == 2) { fprintf(stderr, "SetupBusiness.exe not found beside %s\n", argv[0]); return 2; }
    args[k++] = "mono";
    args[k++] = exe;
    if (argc > 1 && !strncasecmp(argv[1], "/C:", 3)) {
        starter = getppid();
        /* Mono's Process.Start has already taken the quotes off (/C:SetupBusinessSetup.exe <path>),
         * so what follows the command's program is its one argument, a path that may hold
         * blanks. A command that still has its quotes (/C:"prog ""arg""") is split at them. */
        for (i = 2, n = strlen(argv[1]); i < argc; i++) n += strlen(argv[i]) + 1;
        cmd = calloc(n + 1, 1);
        strcpy(cmd, argv[1] + 3);
        for (i = 2; i < argc; i++) strcat(strcat(cmd, " "), argv[i]);
        if (!strchr(cmd, '"')) {
            char *rest = strchr(cmd, ' ');
            while (rest && *rest == ' ') rest++;
            if (rest && *rest) args[k++] = rest;
        } else {
            n = strlen(cmd);
            if (n > 1 && cmd[0] == '"' && cmd[n - 1] == '"') { cmd[n - 1] = 0; cmd++; }
            char *buf = calloc(n + 1, 1), *s = cmd;
            int first = 1, in = 0;
            for (w = buf; *s; s++) {
                if (*s == '"') {
                    s += s[1] == '"';  /* "" stands for one quote inside /C:"..." */
                    quoted = !quoted;
                    if (!in) { in = 1; if (!first) args[k++] = w; }
                    continue;
                }
                if (*s == ' ' && !quoted) {
                    if (in) { *w++ = 0; in = 0; first = 0; }
                    continue;
                }
                if (!in) { in = 1; if (!first) args[k++] = w; }
                *w++ = *s;
            }
            *w = 0;
        }
    } else {
        for (i = 1; i < argc; i++) args[k++] = argv[i];
    }
    if (chdir(dir)) return 1;
    while (starter && getppid() == starter) usleep(50000);
    pid_t child = fork();
    if (child == 0) {
        execvp("mono", args);
        perror("mono");
        _exit(127);
    }
    if (child < 0 || waitpid(child, &status, 0) < 0) return 1;
    return WIFEXITED(status) ? WEXITSTATUS(status) : 1;
}
