/*
 * Supplies an ASE data source enumerator whose GetDataSources call always throws rather than
 * returning a table of servers.
 */
using System;
using System.Data.Common;
using Sybase.Data.AseClient;

namespace Sybase.Data.AseClient
{
	class AseDataSourceEnumerator : DbDataSourceEnumerator
	{
		public override System.Data.DataTable GetDataSources()
		{
			throw new Exception ("The method or operation is not implemented.");
		}
	}
}
