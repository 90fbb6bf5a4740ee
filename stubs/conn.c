/*
 * Part of the stand-in for the native client library (handing on to MariaDB): connections, login,
 * failover to the secondary server (HASession), transactions, errors and messages. Distributed transactions
 * are not available here; those calls fail with an error. The directory service (LDAP) is in ds.c.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "drv.h"

enum { DISCONNECTED = 0, CONNECTED = 2 };

static void copy_out(const char *s, wchar16 *buf, int cap)
{
	if (buf != NULL && cap > 0)
		drv_utf16(s ? s : "", s ? strlen(s) : 0, buf, (size_t)cap);
}

static int run(drv_conn *c, const char *sql)
{
	drv_err_clear(&c->errs);
	drv_drain(c->my);
	if (mysql_query(c->my, sql) != 0) {
		drv_err_mysql(&c->errs, c->my);
		return drv_failover(c, &c->errs);
	}
	return DRV_OK;
}

static drv_conn *live;

EXPORT int CreateConnection(void **pp)
{
	drv_conn *c = calloc(1, sizeof *c);
	c->my = mysql_init(NULL);
	c->isolation = 1;
	c->next = live;
	live = c;
	*pp = c;
	return DRV_OK;
}

EXPORT int DestroyConnection(drv_conn *c)
{
	if (c == NULL)
		return DRV_OK;
	for (drv_conn **q = &live; *q != NULL; q = &(*q)->next)
		if (*q == c) {
			*q = c->next;
			break;
		}
	mysql_close(c->my);
	drv_err_clear(&c->errs);
	free(c->errs.items);
	free(c->user), free(c->pwd), free(c->db), free(c->secondary);
	free(c);
	return DRV_OK;
}

static int connect_to(drv_conn *c, const char *host, unsigned port)
{
	if (c->my == NULL)
		c->my = mysql_init(NULL);
	if (mysql_real_connect(c->my, host, c->user, c->pwd, c->db, port, NULL, CLIENT_MULTI_RESULTS | CLIENT_MULTI_STATEMENTS) != NULL) {
		mysql_set_character_set(c->my, "utf8mb4");
		return 1;
	}
	drv_err_mysql(&c->errs, c->my);
	mysql_close(c->my);
	c->my = NULL;
	return 0;
}

/* With HASession on, a primary that can't be reached leaves the connection open on the secondary. */
EXPORT int OpenConnection(drv_conn *c, wchar16 **names, wchar16 **values, int count)
{
	char *host = NULL, *ha = NULL, *secondary_port = NULL;
	unsigned port = 0;
	free(c->user), free(c->pwd), free(c->db), free(c->secondary);
	c->user = c->pwd = c->db = c->secondary = NULL;
	for (int i = 0; i < count; i++) {
		char *n = drv_utf8(names[i]), *v = drv_utf8(values[i]);
		char **slot = !strcasecmp(n, "Server") ? &host : !strcasecmp(n, "UserID") ? &c->user
			: !strcasecmp(n, "Password") ? &c->pwd : !strcasecmp(n, "Database") ? &c->db
			: !strcasecmp(n, "HASession") ? &ha : !strcasecmp(n, "SecondaryServer") ? &c->secondary
			: !strcasecmp(n, "SecondaryPort") ? &secondary_port : NULL;
		if (!strcasecmp(n, "Port") && v != NULL)
			port = (unsigned)atoi(v);
		if (slot != NULL && *slot == NULL) {
			*slot = v;
			v = NULL;
		}
		free(n);
		free(v);
	}
	c->ha = ha != NULL && (!strcmp(ha, "1") || !strcasecmp(ha, "true") || !strcasecmp(ha, "yes"));
	c->secondary_port = secondary_port ? (unsigned)atoi(secondary_port) : port;
	drv_err_clear(&c->errs);
	int ok = connect_to(c, host, port), res = ok ? DRV_OK : DRV_ERROR;
	unsigned e = c->errs.count ? (unsigned)c->errs.items[0]->msgno : 0;
	if (!ok && c->ha && c->secondary != NULL && (e == 2002 || e == 2003 || e == 2005 || e == 2013)) {
		ok = connect_to(c, c->secondary, c->secondary_port);
		res = ok ? DRV_FAILOVER : DRV_ERROR;
	}
	c->open = ok;
	free(host);
	free(ha);
	free(secondary_port);
	return res;
}

int drv_failover(drv_conn *c, drv_errs *e)
{
	int n = e->count ? e->items[e->count - 1]->msgno : 0;
	if (!c->ha || c->secondary == NULL || (n != 1927 && n != 2006 && n != 2013))
		return DRV_ERROR;
	mysql_close(c->my);
	c->my = NULL;
	c->open = connect_to(c, c->secondary, c->secondary_port);
	if (!c->open) {
		c->my = mysql_init(NULL);   /* later calls fail on it rather than on no handle */
		return DRV_ERROR;
	}
	drv_err_add(e, n, 16, "08S01", "The connection to the server was lost; the session failed over to the secondary server.", 0);
	return DRV_FAILOVER;
}

EXPORT int CloseConnection(drv_conn *c)
{
	if (c->my != NULL)
		mysql_close(c->my);
	c->my = NULL;
	c->open = 0;
	return DRV_OK;
}

EXPORT int GetConnectionStatus(drv_conn *c)
{
	return c != NULL && c->open ? CONNECTED : DISCONNECTED;
}

EXPORT int IsTdsError(int res)
{
	return res < 0;
}

EXPORT int IsTdsInfo(int res)
{
	return res == DRV_INFO;
}

EXPORT int IsTdsFailover(int res)
{
	return res == DRV_FAILOVER;
}

EXPORT int SetIsPassword(drv_conn *c, int isPassword)
{
	return DRV_OK;
}

EXPORT int ClearTdsCommands(drv_conn *c)
{
	return DRV_OK;
}

EXPORT int GetTdsErrorsCountFromConnection(drv_conn *c)
{
	return c->errs.count;
}

EXPORT int GetTdsErrorFromConnection(drv_conn *c, void **pp, int idx)
{
	*pp = idx >= 0 && idx < c->errs.count ? c->errs.items[idx] : NULL;
	return *pp ? DRV_OK : DRV_ERROR;
}

EXPORT int GetTdsErrorsCountFromCommand(drv_cmd *c)
{
	return c->errs.count;
}

EXPORT int GetTdsErrorFromCommand(drv_cmd *c, void **pp, int idx)
{
	*pp = idx >= 0 && idx < c->errs.count ? c->errs.items[idx] : NULL;
	return *pp ? DRV_OK : DRV_ERROR;
}

EXPORT void GetIWEInformation(drv_iwe *w, int *msgno, int *state, int *severity, int *line, int *status,
	int *transtate, int *fromServer, int *fromClient, int *isError, int *isWarning, int *isInfo,
	wchar16 *sqlState, int sqlStateCap, wchar16 *message, int messageCap, wchar16 *server, int serverCap,
	wchar16 *proc, int procCap)
{
	*msgno = w->msgno;
	*state = w->state;
	*severity = w->severity;
	*line = w->line;
	*status = w->status;
	*transtate = w->transtate;
	*fromServer = w->from_server;
	*fromClient = w->from_client;
	*isError = w->is_error;
	*isWarning = w->is_warning;
	*isInfo = w->is_info;
	copy_out(w->sqlstate, sqlState, sqlStateCap);
	copy_out(w->message, message, messageCap);
	copy_out(w->server, server, serverCap);
	copy_out(w->proc, proc, procCap);
}

/* Texts of the driver messages (DriverMsgNumber) that the managed code raises, from 30001 on. */
static const char *const driver_texts[] = {
	"The connection is already open.",
	"More than one server matches the name given.",
	"A required argument is null.",
	"An argument is not valid.",
	"The value cannot be converted to the type asked for.",
	"The data is not valid for this operation.",
	"The parameter index is out of range.",
	"The server sent a response the driver cannot read.",
	"The column metadata cannot be read.",
	"The command timed out.",
	"The connection is not an AseConnection.",
	NULL,
	"The connection pool is full.",
	"The connection string is missing or has a property that is not valid.",
	"The connection to the server failed.",
	"The data type is not supported here.",
	"The value is too large for its type.",
	"A transaction is already in progress on this connection.",
	"The information type asked for is not supported.",
	"Internal driver error.",
	"The numeric value is not valid.",
	"The parameter is not valid.",
	"The result set is not valid for this operation.",
	"A row of the batch could not be copied.",
	"No server was found in the directory service.",
	NULL,
	"Bulk load options cannot be combined.",
	NULL,
	"The operation is not supported.",
	"The data type is not supported.",
	"The connection is not open.",
	"A null value was given for a column that does not allow nulls.",
	NULL,
	"The result set is closed.",
	"There is no result set.",
	"Bulk copy needs the server's character set on the connection.",
	"Parameters are not permitted in generated SQL.",
	"The column's SQL type cannot be read as XML.",
	"The statement is closed: its connection is not open.",
	"The storage manifest version is not supported.",
	"The storage version is missing or not supported.",
	NULL,
	"The driver does not support this capability.",
	"The column value is null.",
};

/* The driver's own messages: the number and a plain statement of it. */
EXPORT int GetIWEFromMsgNumber(void **pp, int msgNum, const wchar16 *language)
{
	char text[96];
	drv_errs one = { 0 };
	int i = msgNum - 30001;
	if (i >= 0 && i < (int)(sizeof driver_texts / sizeof *driver_texts) && driver_texts[i] != NULL)
		snprintf(text, sizeof text, "%s", driver_texts[i]);
	else
		snprintf(text, sizeof text, "Driver error %d.", msgNum);
	drv_err_add(&one, msgNum, 16, "ZZZZZ", text, 0);
	*pp = one.items[0];
	free(one.items);
	return DRV_OK;
}

EXPORT int DestroyIWE(drv_iwe *w)
{
	drv_iwe_free(w);
	return DRV_OK;
}

EXPORT int BeginTransactionFromConnection(drv_conn *c)
{
	int res = run(c, "START TRANSACTION");
	c->in_tran = res == DRV_OK;
	return res;
}

EXPORT int CommitTransaction(drv_conn *c)
{
	c->in_tran = 0;
	return run(c, "COMMIT");
}

EXPORT int RollbackTransaction(drv_conn *c)
{
	c->in_tran = 0;
	return run(c, "ROLLBACK");
}

/* AseIsolationLevel: 0 read uncommitted, 1 read committed, 2 repeatable read, 3 serializable. */
EXPORT int SetConnectionTransactionIsolation(drv_conn *c, int level)
{
	static const char *names[] = { "READ UNCOMMITTED", "READ COMMITTED", "REPEATABLE READ", "SERIALIZABLE" };
	char sql[80];
	int i = level >= 0 && level <= 3 ? level : 1;
	snprintf(sql, sizeof sql, "SET SESSION TRANSACTION ISOLATION LEVEL %s", names[i]);
	int res = run(c, sql);
	if (res == DRV_OK)
		c->isolation = level;
	return res;
}

EXPORT int GetConnectionTransactionIsolation(drv_conn *c, int *level)
{
	*level = c->isolation;
	return DRV_OK;
}

EXPORT int AseChangeDatabase(drv_conn *c, const wchar16 *database)
{
	char *db = drv_utf8(database);
	drv_err_clear(&c->errs);
	int res = DRV_OK;
	drv_drain(c->my);
	if (mysql_select_db(c->my, db) != 0) {
		drv_err_mysql(&c->errs, c->my);
		res = DRV_ERROR;
	}
	free(db);
	return res;
}

EXPORT int AseGetDatabase(drv_conn *c, wchar16 *buf, int cap)
{
	int res = run(c, "SELECT DATABASE()");
	if (res != DRV_OK)
		return res;
	MYSQL_RES *r = mysql_store_result(c->my);
	MYSQL_ROW row = r ? mysql_fetch_row(r) : NULL;
	copy_out(row ? row[0] : "", buf, cap);
	mysql_free_result(r);
	return DRV_OK;
}

EXPORT int GetServerVer(drv_conn *c, wchar16 *buf, int cap)
{
	copy_out(mysql_get_server_info(c->my), buf, cap);
	return DRV_OK;
}

/* The stand-in's own version; its major and minor numbers are the ones the managed assembly checks. */
EXPORT int AseGetDriverVersion(wchar16 *buf, int cap)
{
	copy_out("0.0.1", buf, cap);
	return DRV_OK;
}

EXPORT int IsCompatibleCharsetForBulkInsert(drv_conn *c, int *isValid)
{
	*isValid = 1;
	return DRV_OK;
}

/* A connection's finalizer may call this after its handle was destroyed; such a handle is passed over. */
EXPORT int SetStatisticsStatus(drv_conn *c, int isEnabled)
{
	for (drv_conn *q = live; q != NULL; q = q->next)
		if (q == c)
			c->statistics = isEnabled;
	return DRV_OK;
}

static int unavailable(drv_errs *e, const char *what)
{
	drv_err_add(e, 30000, 16, "ZZZZZ", what, 0);
	return DRV_ERROR;
}

EXPORT int OleEnlistTransaction(drv_conn *c, void *transaction)
{
	return unavailable(&c->errs, "Distributed transactions are not available.");
}

EXPORT int OleToXAEnlistTransaction(drv_conn *c, const wchar16 *dll, void *transaction)
{
	return unavailable(&c->errs, "Distributed transactions are not available.");
}

EXPORT int IsInDistributedTxn(drv_conn *c)
{
	return 0;
}
