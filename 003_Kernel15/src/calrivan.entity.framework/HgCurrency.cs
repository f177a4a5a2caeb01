/*
 * Currency keyed by its name, with a Chinese name, a symbol, two rates, an IsMain text flag and a
 * publish time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 货币及汇率
    /// </summary>
    public class HgCurrency
    {
        [Key]
        public string CurrencyName { get; set; }
        public string CurrencyNameCN { get; set; }
        public string Symbol { get; set; }
        /// <summary>
        /// Both rates are nullable decimals, so a currency row can exist with no rate stored.
        /// </summary>
        public decimal? MiddleRate { get; set; }
        public decimal? SystemRate { get; set; }
        public string IsMain { get; set; }
        public DateTime PubTime { get; set; }
    }
}
