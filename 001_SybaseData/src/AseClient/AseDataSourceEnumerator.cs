/*
 * Provides a data source enumerator whose GetDataSources throws a plain Exception on every call,
 * so it never returns a table.
 */
using System;
using System.Data.Common;

namespace Sybase.Data.AseClient
{
    /// <summary>
    /// Summary description for AseDataSourceEnumerator.
    /// </summary>
    internal class AseDataSourceEnumerator : DbDataSourceEnumerator
    {
        public override System.Data.DataTable GetDataSources()
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
