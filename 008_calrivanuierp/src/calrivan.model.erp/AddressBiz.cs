/*
 * Reads and saves shipping addresses owned by a relation, which is a customer unless RelationType
 * says otherwise. EditAddress validates the required fields, then inserts or partly updates the
 * row in one context. Only after that save, when the address is flagged default, it calls
 * UpdateAddressSetOtherIsNotDefault in a second context, so the new AddressId is already known.
 * Errors come back as OperateResult values rather than exceptions: field errors go into MapData by
 * field name, and database exceptions are converted by ToOperateResult.
 */
using System;
using System.Linq;
using calrivan.entity.erp;
using calrivan.model.framework;
using calrivan.tools;

namespace calrivan.model.erp
{
    /// <summary>
    /// 收货地址
    /// </summary>
    public class AddressBiz
    {
        /// <summary>
        /// Returns null when no address has this key.
        /// </summary>
        public static ErpAddress GetAddressById(int addressId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                return db.ErpAddress.Find(addressId);
            }
        }

        /// <summary>
        /// 新增或修改地址（收货人、国家、地址必填），设为默认时取消同一客户其他地址的默认；MapData 的 AddressId 为地址编号
        /// </summary>
        public static OperateResult EditAddress(ErpAddress address, UserState user)
        {
            OperateResult result = new OperateResult();
            if (string.IsNullOrWhiteSpace(address.Contact)) result.PutValue("Contact", "收货人不允许为空");
            if (string.IsNullOrWhiteSpace(address.Country)) result.PutValue("Country", "国家不允许为空");
            if (string.IsNullOrWhiteSpace(address.Address)) result.PutValue("Address", "地址不允许为空");
            // All three checks run before returning, so the caller gets one message per empty
            // field; for example, an empty Contact and Country give two MapData entries.
            if (result.MapData.Count > 0)
            {
                result.HasError = true;
                return result;
            }
            try
            {
                using (EntityErpContainer db = new EntityErpContainer())
                {
                    if (string.IsNullOrEmpty(address.RelationType)) address.RelationType = "customer";
                    if (address.AddressId == 0)
                    {
                        address.CreateTime = DateTime.Now;
                        address.Creator = user.User.RealName;
                        db.ErpAddress.Add(address);
                    }
                    else
                    {
                        address.OperateTime = DateTime.Now;
                        address.Operator = user.User.RealName;
                        // Update path: the passed object is attached as modified, and the creation
                        // columns are excluded so they keep their stored values.
                        var entry = db.Entry(address);
                        entry.State = System.Data.Entity.EntityState.Modified;
                        entry.Property(a => a.CreateTime).IsModified = false;
                        entry.Property(a => a.Creator).IsModified = false;
                        //表单没有提交的字段（null）及默认标记（另由设为默认修改）保持原值
                        foreach (string name in entry.CurrentValues.PropertyNames.Where(n => entry.CurrentValues[n] == null))
                            entry.Property(name).IsModified = false;
                        // IsDefault is written only when true. Passing false leaves the stored
                        // flag unchanged, so an address stops being default only when another
                        // address becomes default.
                        entry.Property(a => a.IsDefault).IsModified = address.IsDefault;
                    }
                    db.SaveChanges();
                }
                // This runs after SaveChanges so that a newly inserted address has its generated
                // AddressId to exclude from the reset.
                if (address.IsDefault)
                    UpdateAddressSetOtherIsNotDefault(address.AddressId, address.RelationId, address.RelationType);
                result.PutValue("AddressId", address.AddressId);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 取消同一关联对象其他地址的默认
        /// </summary>
        public static OperateResult UpdateAddressSetOtherIsNotDefault(int addressId, int relationId, string relationType)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityErpContainer db = new EntityErpContainer())
                {
                    // Only the other default addresses with the same RelationId and RelationType
                    // are touched, and all of them go out in one SaveChanges.
                    foreach (ErpAddress other in db.ErpAddress.Where(a => a.RelationId == relationId && a.RelationType == relationType && a.AddressId != addressId && a.IsDefault))
                        other.IsDefault = false;
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }
    }
}
