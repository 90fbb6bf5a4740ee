/*
 * Adds no behaviour of its own and only passes the bulk copy and batch size to the base.
 */
namespace Sybase.Data.AseClient
{
    internal class AseBulkCopyBusinessNonBulk : AseBulkCopyBusiness
    {

        internal AseBulkCopyBusinessNonBulk(AseBulkCopy bulkCopy, int batchSize)
            : base(bulkCopy, batchSize)
        {

        }

        //finalize
        ~AseBulkCopyBusinessNonBulk()
        {

        }
    }
}
