/*
 * Part of the stand-in for the native client library (handing on to MariaDB): command handles,
 * parameters and execution. Each bound parameter becomes a MariaDB user variable of the same @name,
 * set by a prepared statement with the value as its parameter, so the command text runs unchanged;
 * a stored procedure runs as CALL name(@p, ...), and output values are read back from the variables.
 * The results stay pending on the connection for rs.c.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "drv.h"

enum { DIR_INPUT = 1, DIR_OUTPUT = 2, DIR_INOUT = 3, DIR_RETURN = 6 };

typedef struct { uint8_t precision, scale, sign, val[16]; } mt_numeric;
typedef struct { int16_t year; uint16_t month, day, hour, minute, second; uint32_t fraction; } mt_timestamp;

EXPORT int CreateAseCommand(drv_conn *conn, int timeout, int encryption, void **pp)
{
	drv_cmd *c = calloc(1, sizeof *c);
	c->conn = conn;
	c->timeout = timeout;
	*pp = c;
	return DRV_OK;
}

static void clear_params(drv_cmd *c)
{
	for (int i = 0; i < c->nparams; i++) {
		free(c->params[i].name);
		free(c->params[i].value);
		free(c->params[i].out);
	}
	c->nparams = 0;
}

EXPORT int CloseAseCommand(drv_conn *conn, drv_cmd *c)
{
	if (c == NULL)
		return DRV_OK;
	clear_params(c);
	free(c->params);
	free(c->text);
	free(c->bulk);
	free(c->bulk_table);
	drv_err_clear(&c->errs);
	free(c->errs.items);
	free(c);
	return DRV_OK;
}

static int set_text(drv_cmd *c, const wchar16 *text, int rpc)
{
	free(c->text);
	c->text = drv_utf8(text);
	c->is_rpc = rpc;
	c->executed = 0;
	clear_params(c);
	return DRV_OK;
}

EXPORT int CMD_SetStatement(drv_cmd *c, const wchar16 *stmt, int *count, int pcount)
{
	*count = pcount;
	return set_text(c, stmt, 0);
}

EXPORT int CMD_SetDBRPC(drv_cmd *c, const wchar16 *name, int numParams)
{
	return set_text(c, name, 1);
}

EXPORT int CMD_SetCommandEncryption(drv_cmd *c, int isEncrypted)
{
	return DRV_OK;
}

EXPORT int CMD_GetCodePage(drv_cmd *c, int *codePage)
{
	*codePage = -4;   /* UTF-8, as RS_GetCodePage */
	return DRV_OK;
}

EXPORT int CMD_SetTimeout(drv_cmd *c, int timeoutSec)
{
	c->timeout = timeoutSec;
	return DRV_OK;
}

EXPORT int CMD_Cancel(drv_cmd *c)
{
	return DRV_OK;
}

/* Adds a parameter; value is its text form (len bytes) or NULL. */
static int bind(drv_cmd *c, const wchar16 *name, int index, int dbtype, int precision, int scale,
	const void *value, size_t len, int binary, int direction, int isNull)
{
	if (c->nparams == c->cap) {
		c->cap = c->cap ? c->cap * 2 : 8;
		c->params = realloc(c->params, c->cap * sizeof *c->params);
	}
	drv_param *p = &c->params[c->nparams++];
	memset(p, 0, sizeof *p);
	char *n = drv_utf8(name);
	if (n == NULL) {
		n = malloc(24);
		snprintf(n, 24, "@p%d", index);
	} else if (n[0] != '@') {
		char *at = malloc(strlen(n) + 2);
		sprintf(at, "@%s", n);
		free(n);
		n = at;
	}
	p->name = n;
	p->index = index;
	p->dbtype = dbtype;
	p->precision = precision;
	p->scale = scale;
	p->direction = direction;
	p->is_binary = binary;
	p->is_null = isNull || value == NULL;
	if (!p->is_null) {
		p->value = malloc(len + 1);
		memcpy(p->value, value, len);
		p->value[len] = 0;
		p->len = len;
	}
	return DRV_OK;
}

static int bind_text(drv_cmd *c, const wchar16 *name, int index, int dbtype, int precision, int scale,
	const char *text, int direction, int isNull)
{
	return bind(c, name, index, dbtype, precision, scale, text, strlen(text), 0, direction, isNull);
}

#define BIND_NUMBER(suffix, ctype, fmt, cast) \
EXPORT int CMD_BindParameter##suffix(drv_cmd *c, const wchar16 *name, int dbtype, int precision, int scale, ctype value, int direction, int isNull) \
{ \
	char text[64]; \
	snprintf(text, sizeof text, fmt, (cast)value); \
	return bind_text(c, name, -1, dbtype, precision, scale, text, direction, isNull); \
} \
EXPORT int CMD_BindParameter##suffix##ByIndex(drv_cmd *c, int index, int dbtype, int precision, int scale, ctype value, int direction, int isNull) \
{ \
	char text[64]; \
	snprintf(text, sizeof text, fmt, (cast)value); \
	return bind_text(c, NULL, index, dbtype, precision, scale, text, direction, isNull); \
}

BIND_NUMBER(Int16, int16_t, "%lld", long long)
BIND_NUMBER(Int32, int32_t, "%lld", long long)
BIND_NUMBER(Int64, int64_t, "%lld", long long)
BIND_NUMBER(Byte, uint8_t, "%llu", unsigned long long)
BIND_NUMBER(UInt16, uint16_t, "%llu", unsigned long long)
BIND_NUMBER(UInt32, uint32_t, "%llu", unsigned long long)
BIND_NUMBER(UInt64, uint64_t, "%llu", unsigned long long)
BIND_NUMBER(Boolean, int32_t, "%d", int)
BIND_NUMBER(Double, double, "%.17g", double)
BIND_NUMBER(Single, float, "%.9g", double)

EXPORT int CMD_BindParameterString(drv_cmd *c, const wchar16 *name, int dbtype, int precision, int scale, const wchar16 *value, int direction, int size, int isNull)
{
	char *text = drv_utf8(value);
	int res = bind(c, name, -1, dbtype, precision, scale, text, text ? strlen(text) : 0, 0, direction, isNull);
	free(text);
	return res;
}

EXPORT int CMD_BindParameterStringByIndex(drv_cmd *c, int index, int dbtype, int precision, int scale, const wchar16 *value, int direction, int size, int isNull)
{
	char *text = drv_utf8(value);
	int res = bind(c, NULL, index, dbtype, precision, scale, text, text ? strlen(text) : 0, 0, direction, isNull);
	free(text);
	return res;
}

EXPORT int CMD_BindParameterBinaryDirect(drv_cmd *c, const wchar16 *name, int dbtype, int precision, int scale, const uint8_t *value, int len, int direction, int size, int isNull)
{
	return bind(c, name, -1, dbtype, precision, scale, value, (size_t)len, 1, direction, isNull);
}

EXPORT int CMD_BindParameterBinaryDirectByIndex(drv_cmd *c, int index, int dbtype, int precision, int scale, const uint8_t *value, int len, int direction, int size, int isNull)
{
	return bind(c, NULL, index, dbtype, precision, scale, value, (size_t)len, 1, direction, isNull);
}

/* val holds the digits' value little-endian in base 256; sign 1 is non-negative. */
static void numeric_text(mt_numeric v, char *out)
{
	char digits[48];
	int n = 0;
	uint8_t val[16];
	memcpy(val, v.val, 16);
	for (;;) {
		int rem = 0, zero = 1;
		for (int i = 15; i >= 0; i--) {
			int cur = rem * 256 + val[i];
			val[i] = (uint8_t)(cur / 10);
			rem = cur % 10;
			zero &= val[i] == 0;
		}
		digits[n++] = (char)('0' + rem);
		if (zero && n > v.scale)
			break;
	}
	char *p = out;
	if (v.sign == 0)
		*p++ = '-';
	for (int i = n - 1; i >= 0; i--) {
		*p++ = digits[i];
		if (i == v.scale && i > 0)
			*p++ = '.';
	}
	*p = 0;
}

EXPORT int CMD_BindParameterNumeric(drv_cmd *c, const wchar16 *name, int dbtype, int precision, int scale, mt_numeric value, int direction, int isNull)
{
	char text[64];
	numeric_text(value, text);
	return bind_text(c, name, -1, dbtype, precision, scale, text, direction, isNull);
}

EXPORT int CMD_BindParameterNumericByIndex(drv_cmd *c, int index, int dbtype, int precision, int scale, mt_numeric value, int direction, int isNull)
{
	char text[64];
	numeric_text(value, text);
	return bind_text(c, NULL, index, dbtype, precision, scale, text, direction, isNull);
}

static void timestamp_text(mt_timestamp v, char *out, size_t cap)
{
	snprintf(out, cap, "%04d-%02u-%02u %02u:%02u:%02u.%06u", v.year, v.month, v.day, v.hour, v.minute,
		v.second, v.fraction / 1000);
}

EXPORT int CMD_BindParameterTimeStamp(drv_cmd *c, const wchar16 *name, int dbtype, mt_timestamp value, int direction, int isNull)
{
	char text[64];
	timestamp_text(value, text, sizeof text);
	return bind_text(c, name, -1, dbtype, 0, 0, text, direction, isNull);
}

EXPORT int CMD_BindParameterTimeStampByIndex(drv_cmd *c, int index, int dbtype, mt_timestamp value, int direction, int isNull)
{
	char text[64];
	timestamp_text(value, text, sizeof text);
	return bind_text(c, NULL, index, dbtype, 0, 0, text, direction, isNull);
}

EXPORT int CMD_BindOutputParameter(drv_cmd *c, const wchar16 *name, int dbtype, int precision, int scale, int direction, int isNull)
{
	return bind(c, name, -1, dbtype, precision, scale, NULL, 0, 0, direction, 1);
}

EXPORT int CMD_BindOutputParameterByIndex(drv_cmd *c, int index, int dbtype, int precision, int scale, int direction, int isNull)
{
	return bind(c, NULL, index, dbtype, precision, scale, NULL, 0, 0, direction, 1);
}

EXPORT int CMD_BindBinaryOutputParameter(drv_cmd *c, const wchar16 *name, int dbtype, const uint8_t *value, int precision, int scale, int direction, int size, int isNull)
{
	return bind(c, name, -1, dbtype, precision, scale, value, value ? (size_t)size : 0, 1, direction, isNull);
}

EXPORT int CMD_BindBinaryOutputParameterByIndex(drv_cmd *c, int index, int dbtype, const uint8_t *value, int precision, int scale, int direction, int size, int isNull)
{
	return bind(c, NULL, index, dbtype, precision, scale, value, value ? (size_t)size : 0, 1, direction, isNull);
}

/* Sets @name = ? with the value as the statement's parameter. */
static int set_variable(drv_cmd *c, drv_param *p)
{
	MYSQL *my = c->conn->my;
	char sql[300];
	snprintf(sql, sizeof sql, "SET %s = ?", p->name);
	MYSQL_STMT *st = mysql_stmt_init(my);
	MYSQL_BIND b;
	my_bool isNull = (my_bool)p->is_null;
	unsigned long len = (unsigned long)p->len;
	memset(&b, 0, sizeof b);
	b.buffer_type = p->is_binary ? MYSQL_TYPE_BLOB : MYSQL_TYPE_STRING;
	b.buffer = p->value;
	b.buffer_length = len;
	b.length = &len;
	b.is_null = &isNull;
	int ok = mysql_stmt_prepare(st, sql, strlen(sql)) == 0 && mysql_stmt_bind_param(st, &b) == 0
		&& mysql_stmt_execute(st) == 0;
	if (!ok)
		drv_err_add(&c->errs, (int)mysql_stmt_errno(st), 16, mysql_stmt_sqlstate(st), mysql_stmt_error(st), 1);
	mysql_stmt_close(st);
	return ok ? DRV_OK : DRV_ERROR;
}

static int ident_char(int ch)
{
	return (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9') || ch == '_' || ch == '.';
}

/*
 * A batch that starts with a bare procedure name, such as "sp_special_columns t, NULL, NULL, 'R'",
 * runs that procedure; MariaDB needs CALL name(...), and a bare name among the arguments is a
 * string. Returns NULL where the text does not start with a name followed by a space or its end.
 */
static char *proc_call(const char *sql)
{
	static const char *space = " \t\r\n";
	sql += strspn(sql, space);
	size_t name_len = 0;
	while (ident_char((unsigned char)sql[name_len]))
		name_len++;
	if (name_len == 0 || (sql[0] >= '0' && sql[0] <= '9') || (sql[name_len] && sql[name_len] != ' ' && sql[name_len] != '\t'))
		return NULL;
	char *out = malloc(strlen(sql) * 3 + 16), *dots;
	sprintf(out, "CALL %.*s(", (int)name_len, sql);
	if ((dots = strstr(out, "..")) != NULL)   /* db..name: the owner is left out */
		memmove(dots, dots + 1, strlen(dots));
	const char *p = sql + name_len;
	while (*p) {
		p += strspn(p, space);
		const char *start = p;
		char quote = 0;
		for (; *p && (quote || *p != ','); p++)
			if (*p == '\'' || *p == '"')
				quote = quote == *p ? 0 : quote ? quote : *p;
		size_t n = (size_t)(p - start);
		while (n > 0 && strchr(space, start[n - 1]))
			n--;
		size_t k = 0;
		while (k < n && ident_char((unsigned char)start[k]))
			k++;
		int bare = n > 0 && k == n && !(start[0] >= '0' && start[0] <= '9') && !(n == 4 && strncasecmp(start, "null", 4) == 0);
		sprintf(out + strlen(out), bare ? "'%.*s'" : n ? "%.*s" : "NULL", (int)n, start);
		if (*p == ',')
			strcat(out, ", "), p++;
	}
	strcat(out, ")");
	return out;
}

/*
 * The server's batches put one statement after another on a new line ("INSERT ...\r\nSELECT ...")
 * and read @@rowcount; MariaDB needs ";" between statements and has row_count(). Where MariaDB finds
 * a batch's syntax wrong, it is tried again with ";" before each line that starts with SELECT outside
 * parentheses and quotes, and with row_count() for @@rowcount. Returns NULL where nothing changes.
 */
static char *statements(const char *sql)
{
	char *out = malloc(strlen(sql) * 2 + 1), *o = out, quote = 0;
	int depth = 0, changed = 0;
	for (const char *p = sql; *p; p++) {
		if (quote || *p == '\'' || *p == '"')
			quote = quote == *p ? 0 : quote ? quote : *p;
		else if (*p == '(' || *p == ')')
			depth += *p == '(' ? 1 : -1;
		else if (*p == '\n' && depth == 0 && strncasecmp(p + 1 + strspn(p + 1, " \t"), "SELECT ", 7) == 0)
			*o++ = ';', changed = 1;
		else if (strncasecmp(p, "@@rowcount", 10) == 0 && !ident_char((unsigned char)p[10])) {
			o += sprintf(o, "row_count()"), p += 9, changed = 1;
			continue;
		}
		*o++ = *p;
	}
	*o = 0;
	if (!changed)
		free(out);
	return changed ? out : NULL;
}

EXPORT int ExecuteCommand(drv_cmd *c)
{
	MYSQL *my = c->conn->my;
	drv_err_clear(&c->errs);
	drv_drain(my);
	for (int i = 0; i < c->nparams; i++) {
		drv_param *p = &c->params[i];
		if (p->direction != DIR_OUTPUT && p->direction != DIR_RETURN && set_variable(c, p) != DRV_OK)
			return drv_failover(c->conn, &c->errs);
	}
	int bulk = c->is_rpc ? 0 : drv_bulk_statement(c, c->text);
	if (bulk != 0) {
		c->executed = 0;
		return bulk == 1 ? DRV_OK : DRV_ERROR;
	}
	char *sql = c->text;
	if (c->is_rpc) {
		size_t n = strlen(c->text) + 16;
		for (int i = 0; i < c->nparams; i++)
			n += strlen(c->params[i].name) + 2;
		sql = malloc(n);
		sprintf(sql, "CALL %s(", c->text);
		for (int i = 0, first = 1; i < c->nparams; i++) {
			if (c->params[i].direction == DIR_RETURN)
				continue;
			strcat(sql, first ? "" : ", ");
			strcat(sql, c->params[i].name);
			first = 0;
		}
		strcat(sql, ")");
	}
	int res = mysql_real_query(my, sql, strlen(sql)) == 0 ? DRV_OK : DRV_ERROR;
	char *split = res != DRV_OK && !c->is_rpc && mysql_errno(my) == 1064 ? statements(sql) : NULL;
	if (split != NULL) {
		res = mysql_real_query(my, split, strlen(split)) == 0 ? DRV_OK : DRV_ERROR;
		free(split);
	}
	char *call = res != DRV_OK && !c->is_rpc && mysql_errno(my) == 1064 ? proc_call(sql) : NULL;
	if (res != DRV_OK)
		drv_err_mysql(&c->errs, my);
	if (call != NULL) {
		/* Where no such procedure is found, the batch's own error stands. */
		res = mysql_real_query(my, call, strlen(call)) == 0 ? DRV_OK : DRV_ERROR;
		free(call);
		if (res == DRV_OK || (mysql_errno(my) != 1305 && mysql_errno(my) != 1064)) {
			drv_err_clear(&c->errs);
			if (res != DRV_OK)
				drv_err_mysql(&c->errs, my);
		}
	}
	if (sql != c->text)
		free(sql);
	c->executed = res == DRV_OK;
	return res == DRV_OK ? res : drv_failover(c->conn, &c->errs);
}

/* Reads an output value back from its user variable, once the results are done with. */
static drv_param *output(drv_cmd *c, const wchar16 *name, int index)
{
	drv_param *p = NULL;
	char *n = drv_utf8(name);
	for (int i = 0; i < c->nparams && p == NULL; i++) {
		drv_param *q = &c->params[i];
		if (n != NULL ? !strcmp(q->name, n) || !strcmp(q->name + 1, n) : q->index == index)
			p = q;
	}
	free(n);
	if (p == NULL)
		return NULL;
	MYSQL *my = c->conn->my;
	char sql[300];
	snprintf(sql, sizeof sql, "SELECT %s", p->name);
	drv_drain(my);
	if (mysql_query(my, sql) != 0) {
		drv_err_mysql(&c->errs, my);
		return NULL;
	}
	MYSQL_RES *r = mysql_store_result(my);
	MYSQL_ROW row = r ? mysql_fetch_row(r) : NULL;
	unsigned long *lens = row ? mysql_fetch_lengths(r) : NULL;
	free(p->out);
	p->out_null = row == NULL || row[0] == NULL;
	p->out_len = p->out_null ? 0 : lens[0];
	p->out = malloc(p->out_len + 1);
	if (!p->out_null)
		memcpy(p->out, row[0], p->out_len);
	p->out[p->out_len] = 0;
	mysql_free_result(r);
	return p;
}

#define GET_NUMBER(suffix, ctype, conv) \
EXPORT int CMD_GetParam##suffix(drv_cmd *c, const wchar16 *name, int index, ctype *value, int *isNull) \
{ \
	drv_param *p = output(c, name, index); \
	if (p == NULL) \
		return DRV_ERROR; \
	*isNull = p->out_null; \
	*value = p->out_null ? (ctype)0 : (ctype)conv(p->out, NULL); \
	return DRV_OK; \
}

static long long to_ll(const char *s, char **end) { return strtoll(s, end, 10); }
static unsigned long long to_ull(const char *s, char **end) { return strtoull(s, end, 10); }

GET_NUMBER(Int, int32_t, to_ll)
GET_NUMBER(Int16, int16_t, to_ll)
GET_NUMBER(Int64, int64_t, to_ll)
GET_NUMBER(Byte, uint8_t, to_ull)
GET_NUMBER(UInt, uint32_t, to_ull)
GET_NUMBER(UInt16, uint16_t, to_ull)
GET_NUMBER(UInt64, uint64_t, to_ull)
GET_NUMBER(Double, double, strtod)
GET_NUMBER(Float, float, strtod)

EXPORT int CMD_GetParamString(drv_cmd *c, const wchar16 *name, int index, wchar16 *buf, int cap, int *isNull)
{
	drv_param *p = output(c, name, index);
	if (p == NULL)
		return DRV_ERROR;
	*isNull = p->out_null;
	drv_utf16(p->out, p->out_len, buf, (size_t)cap);
	return DRV_OK;
}

EXPORT int CMD_GetReturnLength(drv_cmd *c, const wchar16 *name, int index, int *length)
{
	drv_param *p = output(c, name, index);
	if (p == NULL)
		return DRV_ERROR;
	*length = (int)p->out_len;
	return DRV_OK;
}

EXPORT int CMD_GetParamBytes(drv_cmd *c, const wchar16 *name, int index, uint8_t *buf, int *isNull)
{
	drv_param *p = output(c, name, index);
	if (p == NULL)
		return DRV_ERROR;
	*isNull = p->out_null;
	memcpy(buf, p->out, p->out_len);
	return DRV_OK;
}

EXPORT int CMD_GetParamTimeStamp(drv_cmd *c, const wchar16 *name, int index, mt_timestamp *v, int *isNull)
{
	drv_param *p = output(c, name, index);
	if (p == NULL)
		return DRV_ERROR;
	int y = 0, mo = 0, d = 0, h = 0, mi = 0, s = 0, us = 0;
	*isNull = p->out_null;
	sscanf(p->out, "%d-%d-%d %d:%d:%d.%d", &y, &mo, &d, &h, &mi, &s, &us);
	*v = (mt_timestamp){ (int16_t)y, (uint16_t)mo, (uint16_t)d, (uint16_t)h, (uint16_t)mi, (uint16_t)s, (uint32_t)us * 1000 };
	return DRV_OK;
}

EXPORT int CMD_GetParamNumeric(drv_cmd *c, const wchar16 *name, int index, mt_numeric *v, int *isNull)
{
	drv_param *p = output(c, name, index);
	if (p == NULL)
		return DRV_ERROR;
	*isNull = p->out_null;
	memset(v, 0, sizeof *v);
	v->sign = 1;
	int digits = 0, scale = -1;
	for (const char *s = p->out; *s; s++) {
		if (*s == '-')
			v->sign = 0;
		else if (*s == '.')
			scale = 0;
		else if (*s >= '0' && *s <= '9') {
			int carry = *s - '0';
			for (int i = 0; i < 16; i++) {
				int cur = v->val[i] * 10 + carry;
				v->val[i] = (uint8_t)cur;
				carry = cur >> 8;
			}
			digits++;
			if (scale >= 0)
				scale++;
		}
	}
	v->scale = (uint8_t)(scale < 0 ? 0 : scale);
	v->precision = (uint8_t)(digits > v->scale ? digits : v->scale + 1);
	return DRV_OK;
}

/* Every value is bound whole, so no parameter waits for data. */
EXPORT int CMD_GetNeedDataParamIndex(drv_cmd *c, int *index)
{
	*index = -1;
	return DRV_OK;
}

static int put(drv_cmd *c, int index, const void *bytes, size_t len)
{
	for (int i = 0; i < c->nparams; i++) {
		drv_param *p = &c->params[i];
		if (p->index == index || i == index) {
			p->value = realloc(p->value, p->len + len + 1);
			memcpy(p->value + p->len, bytes, len);
			p->len += len;
			p->value[p->len] = 0;
			p->is_null = 0;
			return DRV_OK;
		}
	}
	return DRV_ERROR;
}

EXPORT int CMD_PutBytes(drv_cmd *c, int index, const uint8_t *bytes, int length)
{
	return put(c, index, bytes, (size_t)length);
}

static int put_chars(drv_cmd *c, int index, const wchar16 *chars, int length)
{
	wchar16 *z = calloc((size_t)length + 1, sizeof *z);
	memcpy(z, chars, (size_t)length * sizeof *z);
	char *text = drv_utf8(z);
	int res = put(c, index, text, strlen(text));
	free(text);
	free(z);
	return res;
}

EXPORT int CMD_PutChars(drv_cmd *c, int index, const wchar16 *chars, int length)
{
	return put_chars(c, index, chars, length);
}

EXPORT int CMD_PutUniChars(drv_cmd *c, int index, const wchar16 *chars, int length)
{
	return put_chars(c, index, chars, length);
}

/* Schema only: the statement runs with a row limit of 0, so its columns keep their base tables. */
EXPORT int ModifyCommandTextForSchemaOnly(const wchar16 *text, wchar16 *out, int cap)
{
	char *sql = drv_utf8(text);
	size_t n = strlen(sql) + 40;
	char *wrapped = malloc(n);
	snprintf(wrapped, n, "SET STATEMENT sql_select_limit = 0 FOR %s", sql);
	drv_utf16(wrapped, strlen(wrapped), out, (size_t)cap);
	free(wrapped);
	free(sql);
	return DRV_OK;
}
