/*
 * Stand-in for the native client library (sybdrvado20) that Unmanaged.cs calls. The real library
 * can't be had; this one hands the work on to MariaDB through libmariadb and returns results in the
 * token format that the managed reader parses. Shared declarations of the stand-in's parts.
 */
#ifndef DRV_H
#define DRV_H
#include <stdint.h>
#include <stddef.h>
#include <mysql.h>

#define EXPORT __attribute__((visibility("default")))

/* Return codes of the entry points. IsTdsError/IsTdsInfo/IsTdsFailover classify them. */
#define DRV_OK       0
#define DRV_INFO     2   /* succeeded, with messages waiting (1 is MTNEEDDATA in the managed code) */
#define DRV_ERROR   -1   /* failed; errors waiting in the handle's list */
#define DRV_FAILOVER -2

typedef uint16_t wchar16;   /* CharSet.Unicode strings cross as UTF-16 */

/* One error, warning or message (an "IWE"). */
typedef struct drv_iwe {
	int msgno, state, severity, line, status, transtate;
	int from_server, from_client, is_error, is_warning, is_info;
	char sqlstate[8];
	char *message, *server, *proc;   /* UTF-8, malloc'd */
} drv_iwe;

typedef struct drv_errs {
	drv_iwe **items;
	int count, cap;
} drv_errs;

typedef struct drv_conn {
	MYSQL *my;
	int open;
	int isolation;        /* AseIsolationLevel value last set */
	int in_tran;
	int statistics;
	drv_errs errs;
	/* login, kept for failover (HASession) to the secondary server */
	char *user, *pwd, *db, *secondary;
	unsigned secondary_port;
	int ha;
	struct drv_conn *next;   /* the live connections, for calls that come after DestroyConnection */
} drv_conn;

/* A bound parameter. Values are kept as text for MariaDB, or NULL. */
typedef struct drv_param {
	char *name;           /* UTF-8, with its '@' as the caller gave it; NULL when bound by index */
	int index;
	int dbtype;           /* AseDbType */
	int precision, scale;
	int direction;        /* System.Data.ParameterDirection: 1 in, 2 out, 3 inout, 6 return */
	int is_null;
	char *value;          /* text form, malloc'd; for binary, the raw bytes */
	size_t len;
	int is_binary;
	/* output value after execution, text form as MariaDB returned it */
	char *out;
	size_t out_len;
	int out_null;
} drv_param;

typedef struct drv_rs drv_rs;

typedef struct drv_cmd {
	drv_conn *conn;
	int timeout;
	char *text;           /* UTF-8 statement or procedure name */
	int is_rpc;
	drv_param *params;
	int nparams, cap;
	int executed;
	long long update_count;
	int return_status, has_return_status;
	drv_rs *rs;           /* current result set */
	drv_errs errs;
	/* bulk copy (CMD_Begin/CMD_WriteBytes/CMD_Done) */
	unsigned char *bulk;
	size_t bulk_len, bulk_cap;
	char *bulk_table;
	int has_stream_end;
} drv_cmd;

/* util.c */
char *drv_utf8(const wchar16 *s);                          /* malloc'd UTF-8 copy, NULL for NULL */
size_t drv_utf16(const char *s, size_t n, wchar16 *out, size_t cap); /* converts n bytes; writes at most cap-1 units + NUL; returns units needed */
void drv_err_add(drv_errs *e, int msgno, int severity, const char *sqlstate, const char *message, int from_server);
void drv_err_mysql(drv_errs *e, MYSQL *my);                 /* records mysql_errno/mysql_error as a server error */
void drv_err_clear(drv_errs *e);
void drv_drain(MYSQL *my);                                   /* reads and drops the results of an earlier statement still pending */
void drv_iwe_free(drv_iwe *w);
/* conn.c: after a failed call whose error is last in e, fails over to the secondary server when the
   connection was lost and HASession is on; DRV_FAILOVER when it did, DRV_ERROR otherwise */
int drv_failover(drv_conn *c, drv_errs *e);
/* bulk.c: ExecuteCommand calls it first; 0 not taken, 1 taken (no result set), DRV_ERROR taken and failed */
int drv_bulk_statement(drv_cmd *c, const char *sql);

#endif
