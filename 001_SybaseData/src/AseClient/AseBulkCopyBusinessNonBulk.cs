/*
 * This is the non-bulk copy path; its constructor only passes the copy object and batch size on to
 * the base class.
 */
namespace Sybase.Data.AseClient
{
    /// <summary>
    /// perform non-bulk copy
    /// </summary>
    internal class AseBulkCopyBusinessNonBulk : AseBulkCopyBusiness
    {
        internal AseBulkCopyBusinessNonBulk(AseBulkCopy bulkCopy, int batchSize) : base(bulkCopy, batchSize) 
        {
        }

		~AseBulkCopyBusinessNonBulk()
		{
		}

    }
}//end namespace
