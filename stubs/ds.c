/*
 * Part of the stand-in for the native client library: the directory service (a connection string with
 * DSURL), over libldap. OpenLDAP binds to the directory the URL names (with DSPrincipal/DSPassword when
 * they are set); server entries are the ipService entries under the URL's base DN, named by their cn.
 * An entry's properties are its attributes (ipHostNumber as Server, ipServicePort as Port, the rest by
 * their own names), followed by the connection string's properties that the entry does not set.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ldap.h>
#include "drv.h"

typedef struct {
	char **name, **value;
	int count, cursor;
} ds_list;

typedef struct {
	LDAP *ld;
	char *base;
	ds_list conn, servers, props;   /* connection string's properties, server names, one entry's properties */
	drv_errs errs;
} drv_ds;

static void pairs_add(ds_list *l, const char *name, const char *value)
{
	l->name = realloc(l->name, (l->count + 1) * sizeof *l->name);
	l->value = realloc(l->value, (l->count + 1) * sizeof *l->value);
	l->name[l->count] = strdup(name);
	l->value[l->count++] = strdup(value ? value : "");
}

static const char *pairs_get(ds_list *l, const char *name)
{
	for (int i = 0; i < l->count; i++)
		if (!strcasecmp(l->name[i], name))
			return l->value[i];
	return NULL;
}

static void pairs_clear(ds_list *l)
{
	for (int i = 0; i < l->count; i++) {
		free(l->name[i]);
		free(l->value[i]);
	}
	free(l->name);
	free(l->value);
	memset(l, 0, sizeof *l);
}

static int ds_error(drv_ds *m, int rc)
{
	char *diag = NULL, text[512];
	if (m->ld != NULL)
		ldap_get_option(m->ld, LDAP_OPT_DIAGNOSTIC_MESSAGE, &diag);
	snprintf(text, sizeof text, "Directory service error: %s%s%s", ldap_err2string(rc),
		diag && *diag ? ": " : "", diag && *diag ? diag : "");
	ldap_memfree(diag);
	drv_err_clear(&m->errs);
	drv_err_add(&m->errs, rc, 16, "ZZZZZ", text, 0);
	return DRV_ERROR;
}

/* Searches the base for server entries; a service name (UTF-8) narrows it to the entry with that cn. */
static int search(drv_ds *m, const char *service, LDAPMessage **res)
{
	char *filter = strdup("(objectClass=ipService)");
	if (service != NULL) {
		struct berval in = { strlen(service), (char *)service }, esc;
		if (ldap_bv2escaped_filter_value(&in, &esc) != 0) {
			free(filter);
			return ds_error(m, LDAP_NO_MEMORY);
		}
		filter = realloc(filter, esc.bv_len + 40);
		sprintf(filter, "(&(objectClass=ipService)(cn=%s))", esc.bv_val);
		ldap_memfree(esc.bv_val);
	}
	*res = NULL;
	int rc = m->ld ? ldap_search_ext_s(m->ld, m->base, LDAP_SCOPE_SUBTREE, filter, NULL, 0, NULL, NULL, NULL, 0, res)
		: LDAP_SERVER_DOWN;
	free(filter);
	if (rc != LDAP_SUCCESS) {
		ldap_msgfree(*res);
		*res = NULL;
		return ds_error(m, rc);
	}
	return DRV_OK;
}

static void load_servers(drv_ds *m)
{
	LDAPMessage *res;
	pairs_clear(&m->servers);
	if (search(m, NULL, &res) != DRV_OK)
		return;
	for (LDAPMessage *e = ldap_first_entry(m->ld, res); e != NULL; e = ldap_next_entry(m->ld, e)) {
		struct berval **cn = ldap_get_values_len(m->ld, e, "cn");
		if (cn != NULL && cn[0] != NULL)
			pairs_add(&m->servers, cn[0]->bv_val, NULL);
		ldap_value_free_len(cn);
	}
	ldap_msgfree(res);
}

/* Reads the first entry with the service name; no entry leaves the list empty. */
static void load_props(drv_ds *m, const wchar16 *srvName)
{
	LDAPMessage *res;
	BerElement *ber;
	char *service = drv_utf8(srvName);
	pairs_clear(&m->props);
	if (search(m, service, &res) == DRV_OK) {
		LDAPMessage *e = ldap_first_entry(m->ld, res);
		for (char *a = e ? ldap_first_attribute(m->ld, e, &ber) : NULL; a != NULL; a = ldap_next_attribute(m->ld, e, ber)) {
			struct berval **v = ldap_get_values_len(m->ld, e, a);
			const char *name = !strcasecmp(a, "ipHostNumber") ? "Server" : !strcasecmp(a, "ipServicePort") ? "Port" : a;
			if (strcasecmp(a, "objectClass") && v != NULL && v[0] != NULL)
				pairs_add(&m->props, name, v[0]->bv_val);
			ldap_value_free_len(v);
			ldap_memfree(a);
		}
		if (e != NULL) {
			ber_free(ber, 0);
			for (int i = 0; i < m->conn.count; i++)
				if (strncasecmp(m->conn.name[i], "DS", 2) && pairs_get(&m->props, m->conn.name[i]) == NULL)
					pairs_add(&m->props, m->conn.name[i], m->conn.value[i]);
		}
		ldap_msgfree(res);
	}
	free(service);
}

EXPORT int CreateDSManager(drv_conn *c, void **pp)
{
	*pp = calloc(1, sizeof(drv_ds));
	return DRV_OK;
}

EXPORT int OpenLDAP(drv_conn *c, drv_ds *m, wchar16 **names, wchar16 **values, int count, const wchar16 *url)
{
	char *u = drv_utf8(url);
	LDAPURLDesc *lud = NULL;
	int rc = ldap_url_parse(u, &lud);
	for (int i = 0; i < count; i++) {
		char *n = drv_utf8(names[i]), *v = drv_utf8(values[i]);
		pairs_add(&m->conn, n, v);
		free(n);
		free(v);
	}
	if (rc == LDAP_URL_SUCCESS) {
		/* ldap_initialize takes a list of URLs split at commas, so the base DN is left out of its URL. */
		free(m->base);
		m->base = strdup(lud->lud_dn ? lud->lud_dn : "");
		ldap_memfree(lud->lud_dn);
		lud->lud_dn = NULL;
		char *server = ldap_url_desc2str(lud);
		rc = ldap_initialize(&m->ld, server);
		ldap_memfree(server);
	} else
		rc = LDAP_PARAM_ERROR;
	if (rc == LDAP_SUCCESS) {
		int version = LDAP_VERSION3;
		const char *who = pairs_get(&m->conn, "DSPrincipal"), *pwd = pairs_get(&m->conn, "DSPassword");
		struct berval cred = { pwd ? strlen(pwd) : 0, (char *)pwd };
		ldap_set_option(m->ld, LDAP_OPT_PROTOCOL_VERSION, &version);
		ldap_set_option(m->ld, LDAP_OPT_RESTART, LDAP_OPT_ON);   /* I/O that a signal interrupts is taken up again */
		rc = ldap_sasl_bind_s(m->ld, who, LDAP_SASL_SIMPLE, &cred, NULL, NULL, NULL);
	}
	ldap_free_urldesc(lud);
	free(u);
	return rc == LDAP_SUCCESS ? DRV_OK : ds_error(m, rc);
}

EXPORT int GetNumOfLDAPServers(drv_ds *m, int *size)
{
	load_servers(m);
	*size = m->servers.count;
	return DRV_OK;
}

EXPORT int GetLDAPServers(drv_ds *m, void **pp)
{
	m->servers.cursor = 0;
	*pp = m;
	return DRV_OK;
}

EXPORT int GetLDAPServer(drv_ds *m, wchar16 *buf, int cap)
{
	if (m->servers.cursor >= m->servers.count)
		return DRV_ERROR;
	const char *s = m->servers.name[m->servers.cursor++];
	drv_utf16(s, strlen(s), buf, (size_t)cap);
	return DRV_OK;
}

EXPORT int GetNumOfLDAPProperties(drv_ds *m, const wchar16 *srvName, int *size)
{
	load_props(m, srvName);
	*size = m->props.count;
	return DRV_OK;
}

EXPORT int LoadLDAPProperties(drv_ds *m, const wchar16 *srvName, void **pp)
{
	load_props(m, srvName);
	*pp = m;
	return DRV_OK;
}

EXPORT int LoadLDAPProperty(drv_ds *m, wchar16 *name, wchar16 *value, int cap)
{
	if (m->props.cursor >= m->props.count)
		return DRV_ERROR;
	const char *n = m->props.name[m->props.cursor], *v = m->props.value[m->props.cursor++];
	drv_utf16(n, strlen(n), name, (size_t)cap);
	drv_utf16(v, strlen(v), value, (size_t)cap);
	return DRV_OK;
}

/* The last directory error, or NULL when there is none. */
EXPORT void GetDSError(drv_ds *m, void **pp)
{
	*pp = m != NULL && m->errs.count > 0 ? m->errs.items[m->errs.count - 1] : NULL;
}

EXPORT int DestroyDSMgr(drv_ds *m)
{
	if (m == NULL)
		return DRV_OK;
	if (m->ld != NULL)
		ldap_unbind_ext_s(m->ld, NULL, NULL);
	pairs_clear(&m->conn);
	pairs_clear(&m->servers);
	pairs_clear(&m->props);
	drv_err_clear(&m->errs);
	free(m->errs.items);
	free(m->base);
	free(m);
	return DRV_OK;
}
