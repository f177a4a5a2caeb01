namespace calrivan.tools
{
    /// <summary>
    /// 企业缓存
    /// </summary>
    public interface IEnterpriseCache
    {
        /// <summary>
        /// 加载企业缓存
        /// </summary>
        /// <param name="enterpriseCode">指定企业缓存</param>
        /// <returns>成功或者失败</returns>
        bool LoadEnterpriseCache(string enterpriseCode);
    }
}
