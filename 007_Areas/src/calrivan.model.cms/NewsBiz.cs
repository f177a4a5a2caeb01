using System.Collections.Generic;
using System.Linq;
using calrivan.entity.cms;

namespace calrivan.model.cms
{
    /// <summary>
    /// 新闻业务
    /// </summary>
    public static class NewsBiz
    {
        /// <summary>
        /// 获取最新的若干条新闻，排除已显示的新闻
        /// </summary>
        /// <param name="count">条数</param>
        /// <param name="excludeIds">已显示的新闻编号</param>
        /// <returns></returns>
        public static List<NewsViewEntity> GetTopNewsView(int count, int[] excludeIds)
        {
            using (EntityCmsContainer context = new EntityCmsContainer())
            {
                return context.CmsNews.Where(n => !excludeIds.Contains(n.NewId)).OrderByDescending(n => n.NewId).Take(count)
                    .ToList().Select(NewsViewEntity.CloneNews).ToList();
            }
        }
    }
}
