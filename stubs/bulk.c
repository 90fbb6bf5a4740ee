/*
 * Part of the stand-in for the native client library (handing on to MariaDB): bulk copy.
 * "insert bulk db.owner.table" names the target; CMD_WriteBytes collects the rows AseBulk writes
 * (APL layout: u16 length, then nvar, 0, fixed columns, u16 row length, variable columns, offset
 * count, adjust table, offsets reversed); Flush/Done parse whole rows and insert them with a
 * prepared INSERT. The column layout comes from information_schema, mapped as sp_drv_bcpmetadata
 * must map it for the managed side.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "drv.h"

enum { K_INT, K_UINT, K_FLT, K_DEC, K_CHAR, K_VARCHAR, K_BIN, K_VARBIN, K_DATETIME, K_DATE, K_TIME, K_BIT };

typedef struct bcol {
	char name[256];
	int kind, width, scale, nullable, big;
} bcol;

typedef struct bval {
	long long i;
	double d;
	MYSQL_TIME t;
	char s[64];
	void *p;
	unsigned long len;
	my_bool null;
} bval;

static const int prec_len[] = { 1, 2, 2, 3, 3, 4, 4, 4, 5, 5, 6, 6, 6, 7, 7, 8, 8, 9, 9, 9,
	10, 10, 11, 11, 11, 12, 12, 13, 13, 14, 14, 14, 15, 15, 16, 16, 16, 17, 17 };

static void stmt_err(drv_cmd *c, MYSQL_STMT *st)
{
	drv_err_add(&c->errs, (int)mysql_stmt_errno(st), 16, mysql_stmt_sqlstate(st), mysql_stmt_error(st), 1);
}

/* Splits bulk_table: 3 parts are db.owner.table, fewer use the current database. */
static void split_name(const char *full, char *db, char *tab)
{
	const char *first = strchr(full, '.'), *last = strrchr(full, '.');
	db[0] = 0;
	if (first && first != last && first - full < 256) {
		memcpy(db, full, first - full);
		db[first - full] = 0;
	}
	strncpy(tab, last ? last + 1 : full, 255);
	tab[255] = 0;
}

static int is_fixed(const bcol *k)
{
	return !k->nullable && k->kind != K_VARCHAR && k->kind != K_VARBIN;
}

/* Reads the target's columns; returns NULL (error recorded) when none or on failure. */
static bcol *load_cols(drv_cmd *c, int *n)
{
	static const char *sql = "SELECT COLUMN_NAME, DATA_TYPE, COLUMN_TYPE, IS_NULLABLE, "
		"IFNULL(CHARACTER_MAXIMUM_LENGTH, 0), IFNULL(NUMERIC_PRECISION, 0), IFNULL(NUMERIC_SCALE, 0), "
		"IFNULL(DATETIME_PRECISION, 0) FROM information_schema.COLUMNS "
		"WHERE TABLE_SCHEMA = COALESCE(?, DATABASE()) AND TABLE_NAME = ? ORDER BY ORDINAL_POSITION";
	char db[256], tab[256], f[8][256];
	unsigned long dblen, tablen, flen[8];
	my_bool dbnull, fnull[8];
	MYSQL_BIND in[2], out[8];
	bcol *cols = NULL;
	int cap = 0, bad = 0;
	*n = 0;
	if (c->bulk_table == NULL) {
		drv_err_add(&c->errs, 0, 16, "HY000", "bulk copy without an insert bulk statement", 0);
		return NULL;
	}
	split_name(c->bulk_table, db, tab);
	dblen = strlen(db);
	tablen = strlen(tab);
	dbnull = dblen == 0;
	memset(in, 0, sizeof in);
	in[0].buffer_type = in[1].buffer_type = MYSQL_TYPE_STRING;
	in[0].buffer = db;
	in[0].length = &dblen;
	in[0].is_null = &dbnull;
	in[1].buffer = tab;
	in[1].length = &tablen;
	memset(out, 0, sizeof out);
	for (int i = 0; i < 8; i++) {
		out[i].buffer_type = MYSQL_TYPE_STRING;
		out[i].buffer = f[i];
		out[i].buffer_length = sizeof f[i] - 1;
		out[i].length = &flen[i];
		out[i].is_null = &fnull[i];
	}
	MYSQL_STMT *st = mysql_stmt_init(c->conn->my);
	if (mysql_stmt_prepare(st, sql, strlen(sql)) || mysql_stmt_bind_param(st, in) || mysql_stmt_execute(st)
	    || mysql_stmt_bind_result(st, out)) {
		stmt_err(c, st);
		mysql_stmt_close(st);
		return NULL;
	}
	for (int r; (r = mysql_stmt_fetch(st)) == 0 || r == MYSQL_DATA_TRUNCATED;) {
		for (int i = 0; i < 8; i++)
			f[i][fnull[i] ? 0 : flen[i] < sizeof f[i] ? flen[i] : sizeof f[i] - 1] = 0;
		if (*n == cap)
			cols = realloc(cols, (cap = cap ? cap * 2 : 16) * sizeof *cols);
		bcol *k = &cols[(*n)++];
		const char *t = f[1];
		int uns = strstr(f[2], "unsigned") != NULL, len = atoi(f[4]), prec = atoi(f[5]);
		strcpy(k->name, f[0]);
		k->nullable = strcmp(f[3], "YES") == 0;
		k->scale = atoi(f[6]);
		k->big = atoi(f[7]) > 0;
		k->kind = uns ? K_UINT : K_INT;
		k->width = len;
		if (!strcmp(t, "tinyint"))
			k->kind = K_UINT, k->width = 1;   /* TinyInt goes as one unsigned byte */
		else if (!strcmp(t, "smallint"))
			k->width = 2;
		else if (!strcmp(t, "int") || !strcmp(t, "mediumint"))
			k->width = 4;
		else if (!strcmp(t, "bigint"))
			k->width = 8;
		else if (!strcmp(t, "float"))
			k->kind = K_FLT, k->width = 4;
		else if (!strcmp(t, "double"))
			k->kind = K_FLT, k->width = 8;
		else if (!strcmp(t, "decimal") && prec <= 38)
			k->kind = K_DEC, k->width = prec_len[prec];
		else if (!strcmp(t, "char"))
			k->kind = K_CHAR;
		else if (!strcmp(t, "varchar"))
			k->kind = K_VARCHAR;
		else if (!strcmp(t, "binary"))
			k->kind = K_BIN;
		else if (!strcmp(t, "varbinary"))
			k->kind = K_VARBIN;
		else if (!strcmp(t, "datetime") || !strcmp(t, "timestamp"))
			k->kind = K_DATETIME, k->width = 8;
		else if (!strcmp(t, "date"))
			k->kind = K_DATE, k->width = 4;
		else if (!strcmp(t, "time"))
			k->kind = K_TIME, k->width = 4;
		else if (!strcmp(t, "bit"))
			k->kind = K_BIT, k->width = 0, k->nullable = 0;
		else
			bad = 1;
		if (bad) {
			char msg[600];
			snprintf(msg, sizeof msg, "bulk copy: type %s of column %s is not supported", t, f[0]);
			drv_err_add(&c->errs, 0, 16, "HY000", msg, 0);
			break;
		}
	}
	mysql_stmt_close(st);
	if (!bad && *n == 0) {
		char msg[600];
		snprintf(msg, sizeof msg, "bulk copy: table %s not found", c->bulk_table);
		drv_err_add(&c->errs, 208, 16, "42S02", msg, 1);
	}
	if (bad || *n == 0) {
		free(cols);
		return NULL;
	}
	return cols;
}

static void quote(char *out, const char *name)
{
	out += strlen(out);
	*out++ = '`';
	for (; *name; name++) {
		if (*name == '`')
			*out++ = '`';
		*out++ = *name;
	}
	*out++ = '`';
	*out = 0;
}

static unsigned long long le(const unsigned char *p, int n)
{
	unsigned long long v = 0;
	while (n-- > 0)
		v = (v << 8) | p[n];
	return v;
}

/* Days since 1970-01-01 to a civil date. */
static void civil(MYSQL_TIME *t, long long z)
{
	z += 719468;
	long long era = (z >= 0 ? z : z - 146096) / 146097, doe = z - era * 146097;
	long long yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365, doy = doe - (365 * yoe + yoe / 4 - yoe / 100);
	long long mp = (5 * doy + 2) / 153, m = mp < 10 ? mp + 3 : mp - 9;
	t->year = (unsigned)(yoe + era * 400 + (m <= 2));
	t->month = (unsigned)m;
	t->day = (unsigned)(doy - (153 * mp + 2) / 5 + 1);
}

/* Time of day in 300ths of a second since midnight. */
static void clock300(MYSQL_TIME *t, long long v)
{
	t->hour = (unsigned)(v / 1080000);
	t->minute = (unsigned)(v / 18000 % 60);
	t->second = (unsigned)(v / 300 % 60);
	t->second_part = (unsigned long)((v % 300 * 10 + 1) / 3 * 1000);
}

static void decode(const bcol *k, const unsigned char *p, int n, bval *v)
{
	v->null = 0;
	memset(&v->t, 0, sizeof v->t);
	switch (k->kind) {
	case K_INT:
		v->i = (long long)(le(p, n) << (64 - 8 * n)) >> (64 - 8 * n);
		break;
	case K_UINT:
		v->i = (long long)le(p, n);
		break;
	case K_FLT:
		if (n == 4) {
			float f;
			memcpy(&f, p, 4);
			v->d = f;
		} else
			memcpy(&v->d, p, 8);
		break;
	case K_DEC: {
		/* sign byte (1 negative), then the scaled value big-endian */
		unsigned __int128 m = 0;
		char dig[48], *q = dig + sizeof dig;
		for (int i = 1; i < n; i++)
			m = (m << 8) | p[i];
		*--q = 0;
		for (int d = 0; m || d <= k->scale; d++) {
			if (d == k->scale && d)
				*--q = '.';
			*--q = (char)('0' + (int)(m % 10));
			m /= 10;
		}
		snprintf(v->s, sizeof v->s, "%s%s", p[0] ? "-" : "", q);
		v->len = strlen(v->s);
		break;
	}
	case K_CHAR: case K_VARCHAR: case K_BIN: case K_VARBIN:
		v->p = (void *)p;
		v->len = (unsigned long)n;
		break;
	case K_DATETIME:
		if (k->big) {
			/* microseconds since 0001-01-01 plus 366 days */
			unsigned long long us = le(p, 8) - 86400000000ULL * 366;
			civil(&v->t, (long long)(us / 86400000000ULL) - 719162);
			us %= 86400000000ULL;
			v->t.hour = (unsigned)(us / 3600000000ULL);
			v->t.minute = (unsigned)(us / 60000000 % 60);
			v->t.second = (unsigned)(us / 1000000 % 60);
			v->t.second_part = (unsigned long)(us % 1000000);
		} else {
			civil(&v->t, (int32_t)le(p, 4) - 25567LL);
			clock300(&v->t, (int32_t)le(p + 4, 4));
		}
		v->t.time_type = MYSQL_TIMESTAMP_DATETIME;
		break;
	case K_DATE:
		civil(&v->t, (int32_t)le(p, 4) - 25567LL);
		v->t.time_type = MYSQL_TIMESTAMP_DATE;
		break;
	case K_TIME:
		clock300(&v->t, (int32_t)le(p, 4));
		v->t.time_type = MYSQL_TIMESTAMP_TIME;
		break;
	}
}

/* One APL row r of len bytes (after its u16 length). Returns 0, or -1 when malformed. */
static int parse_row(const bcol *cols, int n, const unsigned char *r, size_t len, bval *v)
{
	size_t p = 2;
	int nvar = len >= 2 ? r[0] : 0, bit = 0, nbits = 0, nbytes, got = 0, sent = 0, vi = 0;
	unsigned char bits[8] = { 0 };
	for (int i = 0; i < n; i++)
		nbits += cols[i].kind == K_BIT;
	nbytes = nbits / 8;   /* as AseBulkManager.SetBytesForBits counts */
	nbytes += nbits % 8 != 0 || nbytes == 0;
	for (int i = 0; i < n; i++) {
		const bcol *k = &cols[i];
		if (!is_fixed(k))
			continue;
		if (k->kind == K_BIT) {
			/* a run of bit columns carries one packed byte, bit b of byte b/8 */
			if (!sent && got < nbytes && got < 8) {
				if (p >= len)
					return -1;
				bits[got++] = r[p++];
				sent = 1;
			}
			v[i].null = 0;
			v[i].i = bit / 8 < got ? (bits[bit / 8] >> (bit % 8)) & 1 : 0;
			bit++;
			continue;
		}
		sent = 0;
		if (p + k->width > len)
			return -1;
		decode(k, r + p, k->width, &v[i]);
		p += k->width;
	}
	/* offsets: low bytes, reversed, at the end; the adjust table before them counts 256-byte steps */
	size_t adj = 0, low;
	if (nvar) {
		if (len < (size_t)nvar + 2 || len < nvar + 2 + (low = r[len - 1 - nvar]))
			return -1;
		adj = (len - nvar - 2 - low) / 257;
	}
	for (int i = 0; i < n; i++) {
		if (is_fixed(&cols[i]))
			continue;
		v[i].null = 1;
		if (vi < nvar) {
			size_t off[2];
			for (int e = 0; e < 2; e++) {
				off[e] = r[len - 1 - vi - e];
				for (size_t j = 0; j < adj; j++)
					off[e] += r[len - 2 - nvar - j] <= vi + e + 1 ? 256 : 0;
			}
			if (off[1] < off[0] || off[1] > len)
				return -1;
			if (off[1] > off[0])
				decode(&cols[i], r + off[0], (int)(off[1] - off[0]), &v[i]);
		}
		vi++;
	}
	return 0;
}

static int bind_type(int kind)
{
	switch (kind) {
	case K_FLT: return MYSQL_TYPE_DOUBLE;
	case K_DEC: case K_CHAR: case K_VARCHAR: return MYSQL_TYPE_STRING;
	case K_BIN: case K_VARBIN: return MYSQL_TYPE_BLOB;
	case K_DATETIME: return MYSQL_TYPE_DATETIME;
	case K_DATE: return MYSQL_TYPE_DATE;
	case K_TIME: return MYSQL_TYPE_TIME;
	}
	return MYSQL_TYPE_LONGLONG;
}

static void discard(drv_cmd *c)
{
	c->bulk_len = 0;
}

/* Inserts the whole rows collected so far; with final, bytes left over are an error. */
static int bulk_rows(drv_cmd *c, int final)
{
	int n, rc = DRV_OK;
	size_t pos = 0;
	if (c->bulk_len < 2 || (c->bulk[0] == 0 && c->bulk[1] == 0)) {
		discard(c);
		return DRV_OK;
	}
	bcol *cols = load_cols(c, &n);
	if (cols == NULL) {
		discard(c);
		return DRV_ERROR;
	}
	char db[256], tab[256], *sql = malloc((size_t)n * 520 + 1100);
	split_name(c->bulk_table, db, tab);
	strcpy(sql, "INSERT INTO ");
	if (db[0]) {
		quote(sql, db);
		strcat(sql, ".");
	}
	quote(sql, tab);
	for (int i = 0; i < n; i++) {
		strcat(sql, i ? ", " : " (");
		quote(sql, cols[i].name);
	}
	strcat(sql, ") VALUES (");
	for (int i = 0; i < n; i++)
		strcat(sql, i ? ", ?" : "?");
	strcat(sql, ")");
	bval *v = calloc(n, sizeof *v);
	MYSQL_BIND *b = calloc(n, sizeof *b);
	MYSQL_STMT *st = mysql_stmt_init(c->conn->my);
	if (mysql_stmt_prepare(st, sql, strlen(sql))) {
		stmt_err(c, st);
		rc = DRV_ERROR;
	}
	while (rc == DRV_OK && pos + 2 <= c->bulk_len) {
		size_t len = (size_t)le(c->bulk + pos, 2);
		if (len == 0) {   /* end marker the managed side writes after a failed row */
			pos = c->bulk_len;
			break;
		}
		if (pos + 2 + len > c->bulk_len)
			break;
		if (parse_row(cols, n, c->bulk + pos + 2, len, v)) {
			drv_err_add(&c->errs, 0, 16, "HY000", "bulk copy: malformed row", 0);
			rc = DRV_ERROR;
			break;
		}
		for (int i = 0; i < n; i++) {
			int t = bind_type(cols[i].kind);
			b[i].buffer_type = t;
			b[i].is_null = &v[i].null;
			b[i].is_unsigned = cols[i].kind == K_UINT;
			b[i].length = &v[i].len;
			b[i].buffer = t == MYSQL_TYPE_DOUBLE ? (void *)&v[i].d : t == MYSQL_TYPE_LONGLONG ? (void *)&v[i].i
				: cols[i].kind == K_DEC ? (void *)v[i].s : t == MYSQL_TYPE_STRING || t == MYSQL_TYPE_BLOB ? v[i].p
				: (void *)&v[i].t;
		}
		if (mysql_stmt_bind_param(st, b) || mysql_stmt_execute(st)) {
			stmt_err(c, st);
			rc = DRV_ERROR;
			break;
		}
		pos += 2 + len;
	}
	if (rc == DRV_OK && final && pos < c->bulk_len) {
		drv_err_add(&c->errs, 0, 16, "HY000", "bulk copy: incomplete row at the end", 0);
		rc = DRV_ERROR;
	}
	if (rc != DRV_OK || final)
		pos = c->bulk_len;
	memmove(c->bulk, c->bulk + pos, c->bulk_len - pos);
	c->bulk_len -= pos;
	mysql_stmt_close(st);
	free(b);
	free(v);
	free(sql);
	free(cols);
	return rc;
}

/*
 * Hook for ExecuteCommand: takes "[set identity_insert ... on] insert bulk name ..." (records the
 * target) and "set identity_insert ..." alone (nothing to do: MariaDB takes explicit values for
 * AUTO_INCREMENT columns). Returns 0 when the statement is not one of these, 1 when taken,
 * DRV_ERROR when taken and the target has no usable columns (errors in c->errs).
 */
int drv_bulk_statement(drv_cmd *c, const char *sql)
{
	const char *s = sql + strspn(sql, " \t\r\n"), *ib = strcasestr(s, "insert bulk");
	if (ib == NULL)
		return strncasecmp(s, "set identity_insert", 19) == 0;
	ib += 11;
	ib += strspn(ib, " \t\r\n");
	free(c->bulk_table);
	c->bulk_table = strndup(ib, strcspn(ib, " \t\r\n,"));
	int n;
	bcol *cols = load_cols(c, &n);
	free(cols);
	return cols ? 1 : DRV_ERROR;
}

EXPORT int CMD_Begin(void **out, drv_cmd *c)
{
	*out = c;
	discard(c);
	drv_err_clear(&c->errs);
	return DRV_OK;
}

EXPORT int CMD_WriteBytes(drv_cmd *c, const unsigned char *bytes, int length)
{
	if (c->bulk_len + length > c->bulk_cap) {
		c->bulk_cap = (c->bulk_len + length) * 2;
		c->bulk = realloc(c->bulk, c->bulk_cap);
	}
	memcpy(c->bulk + c->bulk_len, bytes, length);
	c->bulk_len += length;
	return DRV_OK;
}

EXPORT int CMD_Flush(drv_cmd *c)
{
	return bulk_rows(c, 0);
}

EXPORT int CMD_Done(drv_cmd *c, int isSucceeded)
{
	if (!isSucceeded) {
		discard(c);
		return DRV_OK;
	}
	return bulk_rows(c, 1);
}

/* The managed side checks only this result, so errors recorded since CMD_Begin fail it. */
EXPORT int CMD_SendLastBulkPDU(drv_cmd *c, int isSucceeded)
{
	if (!isSucceeded) {
		discard(c);
		return DRV_OK;
	}
	int rc = bulk_rows(c, 1);
	for (int i = 0; i < c->errs.count; i++)
		if (c->errs.items[i]->is_error)
			rc = DRV_ERROR;
	return rc;
}

EXPORT int CMD_SetHasStreamEnd(drv_cmd *c, int hasStreamEnd)
{
	c->has_stream_end = hasStreamEnd;
	return DRV_OK;
}
