/*
 * Equality comparer for HgPhotoBankUse rows that treats two uses as the same when PhotoBankId and
 * UseColumn both match, whatever their other fields hold.
 */
using System.Collections.Generic;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 图片引用比较器（按图片编号及引用字段比较）
    /// </summary>
    public class PhotoBankViewEntityCompare : IEqualityComparer<HgPhotoBankUse>
    {
        public bool Equals(HgPhotoBankUse x, HgPhotoBankUse y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            // string.Equals here is ordinal and case-sensitive, and two null UseColumn values
            // count as equal.
            return x.PhotoBankId == y.PhotoBankId
                && string.Equals(x.UseColumn, y.UseColumn);
        }

        public int GetHashCode(HgPhotoBankUse obj)
        {
            if (obj == null)
                return 0;
            // A null UseColumn hashes to 0, in line with Equals treating two null columns as
            // equal.
            int columnHash = obj.UseColumn == null ? 0 : obj.UseColumn.GetHashCode();
            return obj.PhotoBankId.GetHashCode() ^ columnHash;
        }
    }
}
