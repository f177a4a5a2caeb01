/*
 * Holds one page of items together with its paging numbers, and builds such pages from LINQ
 * queries, from in-memory sequences or from raw SQL through Entity Framework's Database. Page
 * indexes start at 1. A pageSize of 0 or less means one page that holds every row. The total row
 * count is always queried separately from the page rows.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace calrivan.control
{
    /// <summary>
    /// 分页数据列表：当前页的数据及分页信息
    /// </summary>
    public class PagedList<T> : List<T>
    {
        public PagedList(IEnumerable<T> items, int pageIndex, int pageSize, int totalItemCount)
        {
            AddRange(items);
            CurrentPageIndex = pageIndex;
            PageSize = pageSize;
            TotalItemCount = totalItemCount;
        }

        public int CurrentPageIndex { get; set; }
        public int PageSize { get; set; }
        public int TotalItemCount { get; set; }

        public int TotalPageCount
        {
            // For example, 45 items with PageSize 10 give Ceiling(4.5) = 5 pages, and PageSize 0
            // gives 1.
            get { return PageSize <= 0 ? 1 : (int)Math.Ceiling(TotalItemCount / (double)PageSize); }
        }
    }

    public static class PagedListExtensions
    {
        public static PagedList<T> ToPagedList<T>(this IQueryable<T> source, int pageIndex, int pageSize)
        {
            // Indexes below 1 are raised to 1. A page past the end is not clamped and just yields
            // no items.
            if (pageIndex < 1) pageIndex = 1;
            int total = source.Count();
            // With pageSize 3 and pageIndex 2, this skips 3 rows and takes 3.
            IEnumerable<T> items = pageSize > 0 ? source.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList() : source.ToList();
            return new PagedList<T>(items, pageIndex, pageSize, total);
        }

        public static PagedList<T> ToPagedList<T>(this IEnumerable<T> source, int pageIndex, int pageSize)
        {
            // The sequence is wrapped with AsQueryable, so Count walks it in memory before the
            // page is taken.
            return source.AsQueryable().ToPagedList(pageIndex, pageSize);
        }

        /// <summary>
        /// 分页查询任意SQL：按 orderBy 排序取第 pageIndex 页（pageSize 为0时取全部数据）
        /// </summary>
        public static PagedList<T> ProcedurePager<T>(this Database database, string sql, string orderBy, int pageIndex, int pageSize)
        {
            if (pageIndex < 1) pageIndex = 1;
            // The query is wrapped as a subquery aliased pager, so the count covers exactly the
            // rows the page query sees.
            int total = database.SqlQuery<int>("select count(*) from (" + sql + ") pager").Single();
            string query = "select * from (" + sql + ") pager";
            if (!string.IsNullOrWhiteSpace(orderBy))
                query += " order by " + orderBy;
            if (pageSize > 0)
                query += " limit " + pageSize + " offset " + (pageIndex - 1) * pageSize;
            return new PagedList<T>(database.SqlQuery<T>(query).ToList(), pageIndex, pageSize, total);
        }
    }
}
