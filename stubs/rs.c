/*
 * Part of the stand-in for the native client library (handing on to MariaDB): result sets. Each
 * MariaDB result with columns is stored whole and rewritten as the token stream the managed reader
 * parses: the rows format (the TDS_ROWFMT2 token itself is handed over as rmtType), then one
 * TDS_ROW token per row, then a TDS_DONE token. Numbers are little-endian. The stream is handed out
 * in PDUs of PDU_SIZE bytes. Text goes out as UTF-8 (RS_GetCodePage), and an empty string or
 * binary value as one space or one zero byte, since a zero length means NULL on the wire.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "drv.h"

#define PDU_SIZE 32768
#define UNILIB_UTF8 -4

enum {
	TDS_LONGCHAR = 0xAF, TDS_LONGBINARY = 0xE1, TDS_INTN = 0x26, TDS_UINTN = 0x44, TDS_FLTN = 0x6D,
	TDS_NUMN = 0x6C, TDS_DATETIMN = 0x6F, TDS_DATEN = 0x7B, TDS_TIMEN = 0x93, TDS_BIT = 0x32,
	TDS_ROWFMT2 = 0x61, TDS_ROW = 0xD1, TDS_DONE = 0xFD,
	ROW_KEY = 0x02, ROW_UPDATABLE = 0x10, ROW_NULLALLOWED = 0x20, ROW_IDENTITY = 0x40
};

struct drv_rs {
	unsigned char *data;
	size_t len, cap;
	size_t pdu;           /* offset of the PDU last loaded */
	int loaded;
	int pos;              /* last position the reader reported inside that PDU */
	int rows;
};

typedef struct {
	const unsigned char *data;
	size_t len;
} drv_strrdr;

static void put(drv_rs *rs, const void *p, size_t n)
{
	if (rs->len + n > rs->cap) {
		rs->cap = (rs->len + n) * 2 + 256;
		rs->data = realloc(rs->data, rs->cap);
	}
	memcpy(rs->data + rs->len, p, n);
	rs->len += n;
}

static void put_le(drv_rs *rs, unsigned long long v, int n)
{
	unsigned char b[8];
	for (int i = 0; i < n; i++)
		b[i] = (unsigned char)(v >> (8 * i));
	put(rs, b, (size_t)n);
}

static void put_name(drv_rs *rs, const char *s)
{
	size_t n = s ? strlen(s) : 0;
	if (n > 255)
		n = 255;
	put_le(rs, n, 1);
	put(rs, s, n);
}

/* Chooses the TDS type, length, user type and status for a MariaDB column. */
static void column_type(MYSQL_FIELD *f, int *type, int *len, int *usertype)
{
	int uns = (f->flags & UNSIGNED_FLAG) != 0;
	*usertype = 0;
	switch (f->type) {
	case MYSQL_TYPE_TINY: *type = TDS_INTN; *len = uns ? 1 : 2; break;
	case MYSQL_TYPE_SHORT: *type = TDS_INTN; *len = uns ? 4 : 2; break;
	case MYSQL_TYPE_YEAR: *type = TDS_INTN; *len = 2; break;
	case MYSQL_TYPE_INT24: *type = TDS_INTN; *len = 4; break;
	case MYSQL_TYPE_LONG: *type = TDS_INTN; *len = uns ? 8 : 4; break;
	case MYSQL_TYPE_LONGLONG: *type = uns ? TDS_UINTN : TDS_INTN; *len = 8; break;
	case MYSQL_TYPE_FLOAT: *type = TDS_FLTN; *len = 4; break;
	case MYSQL_TYPE_DOUBLE: *type = TDS_FLTN; *len = 8; break;
	case MYSQL_TYPE_DECIMAL:
	case MYSQL_TYPE_NEWDECIMAL: *type = TDS_NUMN; *len = 17; *usertype = 10; break;
	case MYSQL_TYPE_DATETIME:
	case MYSQL_TYPE_TIMESTAMP: *type = TDS_DATETIMN; *len = 8; break;
	case MYSQL_TYPE_DATE: *type = TDS_DATEN; *len = 4; break;
	case MYSQL_TYPE_TIME: *type = TDS_TIMEN; *len = 4; break;
	case MYSQL_TYPE_BIT:
		if (f->length == 1) {
			*type = (f->flags & NOT_NULL_FLAG) ? TDS_BIT : TDS_INTN;
			*len = 1;
			break;
		}
		*type = TDS_LONGBINARY; *len = 8; break;
	default:
		*len = f->length > 0x7FFFFFFF ? 0x7FFFFFFF : (int)f->length;
		if (f->charsetnr == 63 && f->type != MYSQL_TYPE_NULL) {
			*type = TDS_LONGBINARY;
		} else {
			*type = TDS_LONGCHAR;
			*usertype = f->type == MYSQL_TYPE_STRING ? 1 : 2;
		}
	}
}

static int numeric_precision(MYSQL_FIELD *f)
{
	int p = (int)f->length - (f->decimals > 0) - !(f->flags & UNSIGNED_FLAG);
	return p < 1 ? 1 : p > 38 ? 38 : p;
}

/* Days from 1900-01-01 to y-m-d. */
static long days1900(int y, int m, int d)
{
	y -= m <= 2;
	long era = (y >= 0 ? y : y - 399) / 400;
	long yoe = y - era * 400;
	long doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1;
	long doe = yoe * 365 + yoe / 4 - yoe / 100 + doy;
	return era * 146097 + doe - 719468 - (-25567);
}

/* 1/300 s since midnight from "HH:MM:SS[.ffffff]". */
static long ticks(const char *s)
{
	int h = 0, mi = 0, se = 0;
	char frac[8] = "";
	sscanf(s, "%d:%d:%d.%6[0-9]", &h, &mi, &se, frac);
	long us = 0;
	for (int i = 0; i < 6; i++)
		us = us * 10 + (frac[i] ? frac[i] - '0' : 0);
	if (frac[0] == 0)
		us = 0;
	h = ((h % 24) + 24) % 24;
	return ((h * 60L + mi) * 60 + se) * 300 + (us * 300 + 500000) / 1000000;
}

/* Sign byte (1 for negative), then the scaled magnitude big-endian in 16 bytes. */
static void put_numeric(drv_rs *rs, const char *s, unsigned long n, int scale)
{
	unsigned char mag[16] = {0};
	int neg = 0, seen_point = 0, frac = 0;
	for (unsigned long i = 0; i < n; i++) {
		int c = s[i];
		if (c == '-')
			neg = 1;
		else if (c == '.')
			seen_point = 1;
		else if (c >= '0' && c <= '9' && !(seen_point && frac >= scale)) {
			frac += seen_point;
			int carry = c - '0';
			for (int k = 15; k >= 0; k--) {
				int v = mag[k] * 10 + carry;
				mag[k] = (unsigned char)v;
				carry = v >> 8;
			}
		}
	}
	for (; frac < scale; frac++) {
		int carry = 0;
		for (int k = 15; k >= 0; k--) {
			int v = mag[k] * 10 + carry;
			mag[k] = (unsigned char)v;
			carry = v >> 8;
		}
	}
	put_le(rs, 17, 1);
	put_le(rs, neg, 1);
	put(rs, mag, 16);
}

static void put_value(drv_rs *rs, MYSQL_FIELD *f, int type, int len, const char *v, unsigned long n)
{
	if (v == NULL) {
		if (type == TDS_LONGCHAR || type == TDS_LONGBINARY)
			put_le(rs, 0, 4);
		else if (type != TDS_BIT)
			put_le(rs, 0, 1);
		else
			put_le(rs, 0, 1);
		return;
	}
	switch (type) {
	case TDS_INTN:
	case TDS_UINTN: {
		unsigned long long x;
		if (f->type == MYSQL_TYPE_BIT)
			x = n > 0 ? (unsigned char)v[n - 1] : 0;
		else if (type == TDS_UINTN)
			x = strtoull(v, NULL, 10);
		else
			x = (unsigned long long)strtoll(v, NULL, 10);
		put_le(rs, (unsigned long long)len, 1);
		put_le(rs, x, len);
		break;
	}
	case TDS_BIT:
		put_le(rs, n > 0 && v[n - 1] != 0, 1);
		break;
	case TDS_FLTN:
		put_le(rs, (unsigned long long)len, 1);
		if (len == 4) {
			float x = strtof(v, NULL);
			put(rs, &x, 4);
		} else {
			double x = strtod(v, NULL);
			put(rs, &x, 8);
		}
		break;
	case TDS_NUMN:
		put_numeric(rs, v, n, (int)f->decimals);
		break;
	case TDS_DATETIMN:
	case TDS_DATEN: {
		int y = 1900, m = 1, d = 1;
		sscanf(v, "%d-%d-%d", &y, &m, &d);
		if (m < 1 || d < 1) {   /* zero dates */
			y = 1900;
			m = d = 1;
		}
		put_le(rs, (unsigned long long)len, 1);
		put_le(rs, (unsigned long long)days1900(y, m, d), 4);
		if (type == TDS_DATETIMN) {
			const char *t = strchr(v, ' ');
			put_le(rs, (unsigned long long)(t ? ticks(t + 1) : 0), 4);
		}
		break;
	}
	case TDS_TIMEN:
		put_le(rs, 4, 1);
		put_le(rs, (unsigned long long)ticks(v[0] == '-' ? v + 1 : v), 4);
		break;
	default:
		if (n == 0) {
			put_le(rs, 1, 4);
			put_le(rs, type == TDS_LONGCHAR ? ' ' : 0, 1);
		} else {
			put_le(rs, n, 4);
			put(rs, v, n);
		}
	}
}

static drv_rs *build(MYSQL_RES *r)
{
	drv_rs *rs = calloc(1, sizeof *rs);
	unsigned nf = mysql_num_fields(r);
	MYSQL_FIELD *fs = mysql_fetch_fields(r);
	int *type = calloc(nf + 1, sizeof *type), *len = calloc(nf + 1, sizeof *len);
	put_le(rs, 0, 4);   /* format length, filled in below */
	put_le(rs, nf, 2);
	for (unsigned i = 0; i < nf; i++) {
		MYSQL_FIELD *f = &fs[i];
		int usertype, status = 0;
		column_type(f, &type[i], &len[i], &usertype);
		if (!(f->flags & NOT_NULL_FLAG))
			status |= ROW_NULLALLOWED;
		if (f->flags & AUTO_INCREMENT_FLAG)
			status |= ROW_IDENTITY;
		if (f->flags & PRI_KEY_FLAG)
			status |= ROW_KEY;
		if (f->org_table && *f->org_table && f->org_name && *f->org_name)
			status |= ROW_UPDATABLE;
		put_name(rs, f->name);
		put_name(rs, f->db);
		put_name(rs, "");
		put_name(rs, f->org_table);
		put_name(rs, f->org_name && *f->org_name ? f->org_name : f->name);
		put_le(rs, (unsigned)status, 4);
		put_le(rs, (unsigned)usertype, 4);
		put_le(rs, (unsigned)type[i], 1);
		if (type[i] == TDS_LONGCHAR || type[i] == TDS_LONGBINARY)
			put_le(rs, (unsigned)len[i], 4);
		else if (type[i] != TDS_BIT)
			put_le(rs, (unsigned)len[i], 1);
		if (type[i] == TDS_NUMN) {
			put_le(rs, (unsigned)numeric_precision(f), 1);
			put_le(rs, f->decimals, 1);
		}
		put_name(rs, "");
	}
	size_t fmtlen = rs->len - 4;
	for (int i = 0; i < 4; i++)
		rs->data[i] = (unsigned char)(fmtlen >> (8 * i));
	MYSQL_ROW row;
	while ((row = mysql_fetch_row(r)) != NULL) {
		unsigned long *lens = mysql_fetch_lengths(r);
		put_le(rs, TDS_ROW, 1);
		for (unsigned i = 0; i < nf; i++)
			put_value(rs, &fs[i], type[i], len[i], row[i], lens[i]);
		rs->rows++;
	}
	put_le(rs, TDS_DONE, 1);
	put_le(rs, 0, 8);
	free(type);
	free(len);
	return rs;
}

/*
 * The notes and warnings that MariaDB keeps for the statement just done (the batch's last: earlier
 * ones are gone once the next has run), added as informational messages; DRV_INFO when there are any.
 */
static int warnings(drv_cmd *cmd)
{
	MYSQL *my = cmd->conn->my;
	if (mysql_warning_count(my) == 0 || mysql_query(my, "SHOW WARNINGS") != 0)
		return DRV_OK;
	MYSQL_RES *r = mysql_store_result(my);
	MYSQL_ROW row;
	while (r != NULL && (row = mysql_fetch_row(r)) != NULL) {
		int note = row[0] != NULL && strcmp(row[0], "Note") == 0;
		drv_err_add(&cmd->errs, row[1] ? atoi(row[1]) : 0, note ? 0 : 10, "01000", row[2], 1);
		cmd->errs.items[cmd->errs.count - 1]->is_warning = !note;
	}
	mysql_free_result(r);
	return cmd->errs.count > 0 ? DRV_INFO : DRV_OK;
}

/*
 * Walks the pending MariaDB results from the current one up to the next one with columns, adding
 * the affected rows of the others to update_count. cmd->executed stays 1 while results are pending.
 */
static int walk(drv_cmd *cmd, drv_rs **out)
{
	MYSQL *my = cmd->conn->my;
	*out = NULL;
	while (cmd->executed) {
		MYSQL_RES *r = mysql_store_result(my);
		if (r != NULL) {
			*out = build(r);
			mysql_free_result(r);
			cmd->executed = mysql_more_results(my) != 0;
			return cmd->executed ? DRV_OK : warnings(cmd);
		}
		if (mysql_field_count(my) != 0) {
			drv_err_mysql(&cmd->errs, my);
			cmd->executed = 0;
			return DRV_ERROR;
		}
		my_ulonglong n = mysql_affected_rows(my);
		if (n != (my_ulonglong)-1)
			cmd->update_count = (cmd->update_count < 0 ? 0 : cmd->update_count) + (long long)n;
		int next = mysql_next_result(my);
		if (next > 0) {
			drv_err_mysql(&cmd->errs, my);
			cmd->executed = 0;
			return DRV_ERROR;
		}
		cmd->executed = next == 0;
		if (!cmd->executed)
			return warnings(cmd);
	}
	return DRV_OK;
}

static int next(drv_cmd *cmd, drv_rs **out)
{
	*out = NULL;
	if (!cmd->executed)
		return DRV_OK;
	int n = mysql_next_result(cmd->conn->my);
	if (n > 0) {
		drv_err_mysql(&cmd->errs, cmd->conn->my);
		cmd->executed = 0;
		return DRV_ERROR;
	}
	cmd->executed = n == 0;
	return walk(cmd, out);
}

EXPORT int CMD_GetResultSet(drv_cmd *cmd, drv_rs **pp, int *hasNext)
{
	drv_err_clear(&cmd->errs);
	cmd->update_count = -1;
	int res = walk(cmd, pp);
	*hasNext = cmd->executed;
	return res;
}

EXPORT int CMD_PerformGetResultSet(drv_cmd *cmd, drv_rs **pp, int *hasNext, int *bufferSize, int *curPos,
	int *occupied, unsigned char *rmtType)
{
	int res = CMD_GetResultSet(cmd, pp, hasNext);
	*bufferSize = PDU_SIZE;
	*curPos = 0;
	*occupied = *pp ? ((*pp)->len < PDU_SIZE ? (int)(*pp)->len : PDU_SIZE) : 0;
	*rmtType = *pp ? TDS_ROWFMT2 : 0;
	return res;
}

/* hasNext reports whether this call found a result with columns. */
EXPORT int CMD_GetNextResultSet(drv_cmd *cmd, drv_rs **pp, int *hasNext)
{
	drv_err_clear(&cmd->errs);
	int res = next(cmd, pp);
	*hasNext = *pp != NULL;
	return res;
}

EXPORT int CMD_PerformGetNextResultSet(drv_cmd *cmd, drv_rs **pp, int *hasNext, int *curPos, int *isSamePdu,
	unsigned char *rmtType)
{
	int res = CMD_GetNextResultSet(cmd, pp, hasNext);
	*curPos = 0;
	*isSamePdu = 0;   /* the new result's first PDU is to be loaded */
	*rmtType = *pp ? TDS_ROWFMT2 : 0;
	return res;
}

EXPORT int CMD_GetUpdateCount(drv_cmd *cmd, int *count)
{
	*count = cmd->update_count > 0x7FFFFFFF ? 0x7FFFFFFF : (int)cmd->update_count;
	return DRV_OK;
}

EXPORT int RS_DelUResultSet(drv_rs *rs, int isNeedFinished)
{
	if (rs != NULL) {
		free(rs->data);
		free(rs);
	}
	return DRV_OK;
}

EXPORT int RS_Close(drv_rs *rs)
{
	return RS_DelUResultSet(rs, 1);
}

/* isNextPdu moves on to the following PDU; otherwise the first (or current) one is loaded again. */
EXPORT int RS_LoadPDU(drv_rs *rs, int isNextPdu, int isFirstPdu, unsigned char *buffer, int *currPos, int *occupied)
{
	if (!rs->loaded)
		rs->pdu = 0;
	else if (isNextPdu)
		rs->pdu += PDU_SIZE;
	rs->loaded = 1;
	size_t n = rs->pdu < rs->len ? rs->len - rs->pdu : 0;
	if (n > PDU_SIZE)
		n = PDU_SIZE;
	memcpy(buffer, rs->data + rs->pdu, n);
	*currPos = rs->pos = 0;
	*occupied = (int)n;
	return DRV_OK;
}

/*
 * Called with the position right after the format: when a row follows, its TDS_ROW token is
 * passed over so that reading goes on at the row's data. The managed side loads further PDUs itself.
 */
EXPORT int RS_InitHasNext(drv_rs *rs, int *hasNext, int curPos, int *newCurPos, int *isSamePdu)
{
	size_t at = rs->pdu + (size_t)curPos;
	*hasNext = at < rs->len && rs->data[at] == TDS_ROW;
	*newCurPos = rs->pos = curPos + *hasNext;
	*isSamePdu = 1;
	return DRV_OK;
}

/* Called with the token after the last row; only TDS_DONE follows the rows here. */
EXPORT int RS_EndHasNext(drv_rs *rs, int *isHasNext, int currentPos, unsigned char currentByte, int numOfRowsFetched,
	int *isSamePdu, int *newCurPos)
{
	*isHasNext = currentByte == TDS_ROW;
	*newCurPos = rs->pos = currentPos;
	*isSamePdu = 1;
	return DRV_OK;
}

EXPORT int RS_SetCurrentBufferPos(drv_rs *rs, int currentPos)
{
	rs->pos = currentPos;
	return DRV_OK;
}

EXPORT int RS_GetCodePage(drv_rs *rs, int *codePage)
{
	*codePage = UNILIB_UTF8;
	return DRV_OK;
}

/*
 * Reads a value of dataLength bytes at the position last reported for the result set. The types
 * this library sends (see column_type) are all read by the managed code itself, so this path is
 * only taken for text, image and blob columns, which are not produced.
 */
EXPORT int RS_CreateStreamReader(drv_rs *rs, void **ppStrRdr, int cType, unsigned char tdsType, int userType,
	int blobType, int dataLength, unsigned char *buffer, int *currPos, int *occupied, unsigned long long *unitLength)
{
	drv_strrdr *r = calloc(1, sizeof *r);
	size_t at = rs->pdu + (size_t)rs->pos;
	r->data = rs->data + (at < rs->len ? at : rs->len);
	r->len = dataLength > 0 && at + (size_t)dataLength <= rs->len ? (size_t)dataLength : 0;
	at += r->len;
	rs->pdu = at;
	size_t n = at < rs->len ? rs->len - at : 0;
	if (n > PDU_SIZE)
		n = PDU_SIZE;
	memcpy(buffer, rs->data + at, n);
	*currPos = rs->pos = 0;
	*occupied = (int)n;
	*unitLength = r->len;
	if (tdsType == TDS_LONGCHAR || userType == 60)
		*unitLength = drv_utf16((const char *)r->data, r->len, NULL, 0);
	*ppStrRdr = r;
	return DRV_OK;
}

EXPORT int RS_CloseStreamReader(void *pStrRdr)
{
	free(pStrRdr);
	return DRV_OK;
}

EXPORT int RS_GetBlobChars(drv_strrdr *r, unsigned dataIndex, wchar16 *buffer, unsigned bufferIndex, unsigned length,
	unsigned *filledLength)
{
	size_t need = drv_utf16((const char *)r->data, r->len, NULL, 0);
	wchar16 *all = malloc((need + 1) * sizeof *all);
	drv_utf16((const char *)r->data, r->len, all, need + 1);
	unsigned n = dataIndex < need ? (unsigned)(need - dataIndex) : 0;
	if (n > length)
		n = length;
	memcpy(buffer + bufferIndex, all + dataIndex, n * sizeof *all);
	free(all);
	*filledLength = n;
	return DRV_OK;
}

EXPORT int RS_GetBlobBytes(drv_strrdr *r, unsigned dataIndex, unsigned char *buffer, unsigned bufferIndex,
	unsigned length, unsigned *filledLength)
{
	unsigned n = dataIndex < r->len ? (unsigned)(r->len - dataIndex) : 0;
	if (n > length)
		n = length;
	memcpy(buffer + bufferIndex, r->data + dataIndex, n);
	*filledLength = n;
	return DRV_OK;
}
