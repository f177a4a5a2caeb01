/*
 * Maintains bank accounts attached to a relation by RelationId and RelationType. EditErpBank
 * validates, then inserts or fully updates one account. If that account is flagged default, it
 * hands over to SetUpDefaultBank, which reloads the account and rewrites IsDefault for every
 * account of the same relation so that only the chosen one is true. Listing puts the default
 * account first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calrivan.entity.erp;
using calrivan.model.framework;
using calrivan.tools;

namespace calrivan.model.erp
{
    /// <summary>
    /// 银行账户（客户的账户、本企业的收款账户）
    /// </summary>
    public class BankBiz
    {
        public static List<ErpBank> GetBankByRelationId(int relationId, string relationType)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Default accounts sort before the others, with ties broken by ascending BankId;
                // for example, ids 3 and 8 with 8 default give 8, 3.
                return db.ErpBank.Where(b => b.RelationId == relationId && b.RelationType == relationType).OrderByDescending(b => b.IsDefault).ThenBy(b => b.BankId).ToList();
            }
        }

        public static ErpBank GetBank(int bankId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                return db.ErpBank.Find(bankId);
            }
        }

        public static OperateResult DelBankByBankId(int bankId, UserState user)
        {
            OperateResult result = new OperateResult();
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Only a missing id produces an error result; exceptions from the delete are not
                // caught here.
                ErpBank bank = db.ErpBank.Find(bankId);
                if (bank == null)
                {
                    result.HasError = true;
                    result.Message = "银行账户不存在";
                    return result;
                }
                db.ErpBank.Remove(bank);
                db.SaveChanges();
            }
            return result;
        }

        /// <summary>
        /// 新增或修改银行账户（开户行、账号必填），设为默认时取消同一关联对象其他账户的默认
        /// </summary>
        public static OperateResult EditErpBank(ErpBank bank, UserState user)
        {
            OperateResult result = new OperateResult();
            if (string.IsNullOrWhiteSpace(bank.BankName)) result.PutValue("BankName", "开户银行不允许为空");
            if (string.IsNullOrWhiteSpace(bank.AccountNo)) result.PutValue("AccountNo", "银行账号不允许为空");
            if (result.MapData.Count > 0)
            {
                result.HasError = true;
                return result;
            }
            try
            {
                using (EntityErpContainer db = new EntityErpContainer())
                {
                    // An empty RelationType becomes customer before saving, and that stored value
                    // is what SetUpDefaultBank later matches.
                    if (string.IsNullOrEmpty(bank.RelationType)) bank.RelationType = "customer";
                    if (bank.BankId == 0)
                    {
                        bank.CreateTime = DateTime.Now;
                        bank.Creator = user.User.RealName;
                        db.ErpBank.Add(bank);
                    }
                    else
                    {
                        // Every column except CreateTime and Creator is written from the passed
                        // object, null values included.
                        var entry = db.Entry(bank);
                        entry.State = System.Data.Entity.EntityState.Modified;
                        entry.Property(b => b.CreateTime).IsModified = false;
                        entry.Property(b => b.Creator).IsModified = false;
                    }
                    db.SaveChanges();
                }
                // The result of the default reset replaces the save result, so a failure there is
                // what the caller sees even though the account itself was saved.
                if (bank.IsDefault)
                    result = SetUpDefaultBank(bank.RelationType, bank.BankId);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 设为默认账户：同一关联对象、同一类型的其他账户不再默认
        /// </summary>
        public static OperateResult SetUpDefaultBank(string relationType, int bankId)
        {
            OperateResult result = new OperateResult();
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpBank bank = db.ErpBank.Find(bankId);
                // The relation type must match the stored one; a mismatch is reported the same way
                // as a missing account.
                if (bank == null || bank.RelationType != relationType)
                {
                    result.HasError = true;
                    result.Message = "银行账户不存在";
                    return result;
                }
                // Only bankId ends up true. For example, accounts 5, 7 and 9 of one relation with
                // bankId 7 become false, true, false in one SaveChanges.
                foreach (ErpBank item in db.ErpBank.Where(b => b.RelationId == bank.RelationId && b.RelationType == relationType))
                    item.IsDefault = item.BankId == bankId;
                db.SaveChanges();
            }
            return result;
        }
    }
}
