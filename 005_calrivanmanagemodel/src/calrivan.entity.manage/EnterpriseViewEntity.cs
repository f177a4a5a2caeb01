/*
 * Enterprise record extended with its catalog's name and id path.
 */
namespace calrivan.entity.manage
{
    /// <summary>
    /// 企业视图（企业及其目录）
    /// </summary>
    public class EnterpriseViewEntity : MngEnterprise
    {
        public string CatalogName { get; set; }
        public string CatalogIdPath { get; set; }
    }
}
