/* Stand-in for the native client library: string conversion and the error lists. */
#include <stdlib.h>
#include <string.h>
#include "drv.h"

char *drv_utf8(const wchar16 *s)
{
	if (s == NULL)
		return NULL;
	size_t n = 0;
	while (s[n])
		n++;
	char *out = malloc(n * 3 + 1), *p = out;
	for (size_t i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80)
			*p++ = (char)c;
		else if (c < 0x800) {
			*p++ = (char)(0xC0 | (c >> 6));
			*p++ = (char)(0x80 | (c & 0x3F));
		} else if (c < 0x10000) {
			*p++ = (char)(0xE0 | (c >> 12));
			*p++ = (char)(0x80 | ((c >> 6) & 0x3F));
			*p++ = (char)(0x80 | (c & 0x3F));
		} else {
			*p++ = (char)(0xF0 | (c >> 18));
			*p++ = (char)(0x80 | ((c >> 12) & 0x3F));
			*p++ = (char)(0x80 | ((c >> 6) & 0x3F));
			*p++ = (char)(0x80 | (c & 0x3F));
		}
	}
	*p = 0;
	return out;
}

size_t drv_utf16(const char *s, size_t n, wchar16 *out, size_t cap)
{
	size_t k = 0;
	const unsigned char *u = (const unsigned char *)s;
	for (size_t i = 0; s != NULL && i < n;) {
		uint32_t c = u[i++];
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (more)
			c &= 0x3F >> more;
		while (more-- > 0 && i < n)
			c = (c << 6) | (u[i++] & 0x3F);
		if (c >= 0x10000) {
			c -= 0x10000;
			if (out && k + 1 < cap)
				out[k] = (wchar16)(0xD800 + (c >> 10));
			k++;
			c = 0xDC00 + (c & 0x3FF);
		}
		if (out && k + 1 < cap)
			out[k] = (wchar16)c;
		k++;
	}
	if (out && cap > 0)
		out[k < cap ? k : cap - 1] = 0;
	return k;
}

static char *dup(const char *s)
{
	return s ? strdup(s) : NULL;
}

void drv_err_add(drv_errs *e, int msgno, int severity, const char *sqlstate, const char *message, int from_server)
{
	drv_iwe *w = calloc(1, sizeof *w);
	w->msgno = msgno;
	w->severity = severity;
	w->from_server = from_server;
	w->from_client = !from_server;
	w->is_error = severity > 10;
	w->is_info = severity <= 10;
	strncpy(w->sqlstate, sqlstate ? sqlstate : "", sizeof w->sqlstate - 1);
	w->message = dup(message);
	w->server = dup("");
	w->proc = dup("");
	if (e->count == e->cap) {
		e->cap = e->cap ? e->cap * 2 : 4;
		e->items = realloc(e->items, e->cap * sizeof *e->items);
	}
	e->items[e->count++] = w;
}

void drv_err_mysql(drv_errs *e, MYSQL *my)
{
	drv_err_add(e, (int)mysql_errno(my), 16, mysql_sqlstate(my), mysql_error(my), 1);
}

void drv_iwe_free(drv_iwe *w)
{
	if (w == NULL)
		return;
	free(w->message);
	free(w->server);
	free(w->proc);
	free(w);
}

void drv_err_clear(drv_errs *e)
{
	for (int i = 0; i < e->count; i++)
		drv_iwe_free(e->items[i]);
	e->count = 0;
}

void drv_drain(MYSQL *my)
{
	do {
		MYSQL_RES *r = mysql_store_result(my);
		mysql_free_result(r);
	} while (mysql_next_result(my) == 0);
}
