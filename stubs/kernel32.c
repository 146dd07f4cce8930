/* Stand-in for the INI API of Windows' kernel32 (GetPrivateProfileString and
 * WritePrivateProfileString) on plain INI files: [section] lines and key=value lines.
 * Built as libkernel32.so, which Mono loads for DllImport("kernel32"). */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

#define LINE_SIZE 11000

static char *trim(char *s)
{
	char *end;
	while (isspace((unsigned char)*s))
		s++;
	end = s + strlen(s);
	while (end > s && isspace((unsigned char)end[-1]))
		*--end = '\0';
	return s;
}

/* 1 when the line is a section header, its name in *name. */
static int section_of(char *line, char **name)
{
	char *s = trim(line), *close = strchr(s, ']');
	if (*s != '[' || close == NULL)
		return 0;
	*close = '\0';
	*name = trim(s + 1);
	return 1;
}

/* The value of a key=value line whose key is key, else NULL. */
static char *value_of(char *line, const char *key)
{
	char *eq = strchr(line, '=');
	if (eq == NULL)
		return NULL;
	*eq = '\0';
	if (strcasecmp(trim(line), key) != 0)
		return NULL;
	return trim(eq + 1);
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
	char *buffer, int size, const char *path)
{
	char line[LINE_SIZE], *name, *value;
	int inside = 0;
	FILE *file = fopen(path, "r");
	snprintf(buffer, size, "%s", def ? def : "");
	if (file == NULL)
		return (int)strlen(buffer);
	while (fgets(line, sizeof line, file)) {
		if (section_of(line, &name))
			inside = strcasecmp(name, section) == 0;
		else if (inside && (value = value_of(line, key)) != NULL) {
			snprintf(buffer, size, "%s", value);
			break;
		}
	}
	fclose(file);
	return (int)strlen(buffer);
}

long WritePrivateProfileString(const char *section, const char *key, const char *value,
	const char *path)
{
	char line[LINE_SIZE], copy[LINE_SIZE], temp[4096], *name;
	int inside = 0, seen = 0, done = 0;
	FILE *in = fopen(path, "r"), *out;
	snprintf(temp, sizeof temp, "%s.tmp", path);
	out = fopen(temp, "w");
	if (out == NULL) {
		if (in != NULL)
			fclose(in);
		return 0;
	}
	while (in != NULL && fgets(line, sizeof line, in)) {
		strcpy(copy, line);
		if (section_of(copy, &name)) {
			if (inside && !done) {
				fprintf(out, "%s=%s\n", key, value);
				done = 1;
			}
			inside = strcasecmp(name, section) == 0;
			seen |= inside;
		} else if (inside && !done && value_of(copy, key) != NULL) {
			fprintf(out, "%s=%s\n", key, value);
			done = 1;
			continue;
		}
		fputs(line, out);
		if (line[strlen(line) - 1] != '\n')
			fputc('\n', out);
	}
	if (!done) {
		if (!seen)
			fprintf(out, "[%s]\n", section);
		fprintf(out, "%s=%s\n", key, value);
	}
	if (in != NULL)
		fclose(in);
	fclose(out);
	return rename(temp, path) == 0;
}
