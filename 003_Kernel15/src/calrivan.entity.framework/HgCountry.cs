/*
 * Country entity keyed by its two-letter code. It also holds the three-letter code, an
 * abbreviation, and local and English names.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 国家
    /// </summary>
    public class HgCountry
    {
        [Key]
        public string DoubleCharacterCode { get; set; }
        public string ThreeCharacterCode { get; set; }
        public string Abbreviation { get; set; }
        public string Name { get; set; }
        public string EnglishName { get; set; }
    }
}
