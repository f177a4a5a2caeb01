/*
 * Loads one store by key with Find, or returns null; its context is disposed before the caller
 * uses the result.
 */
using calrivan.entity.erp;

namespace calrivan.model.erp
{
    /// <summary>
    /// 仓库
    /// </summary>
    public partial class StoreBiz
    {
        public static ErpStore GetStoreById(int storeId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                return db.ErpStore.Find(storeId);
            }
        }
    }
}
