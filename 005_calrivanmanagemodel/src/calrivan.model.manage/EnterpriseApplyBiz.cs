/*
 * Runs the lifecycle of an enterprise account application: saving it, listing it page by page,
 * pre-examining it, deleting it, verifying it by code, and changing its mail address. Verification
 * is the longest path. It finds the application by verify code and checks expiry and
 * enterprise-code uniqueness. It then creates the enterprise with a free rental and the apps of
 * the free edition, saves everything at once, creates a per-enterprise database and sends a
 * success mail. The data-changing methods each open their own context and return an OperateResult,
 * turning exceptions into error results. Both mail senders fill templates from a placeholder
 * dictionary and store the mail row only after a send reports no error.
 */
using calrivan.control;
using calrivan.entity.framework;
using calrivan.entity.manage;
using calrivan.model.framework;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace calrivan.model.manage
{
    /// <summary>
    /// Holds only static methods and no fields, so nothing is shared between calls beyond the
    /// database each method opens.
    /// </summary>
    public class EnterpriseApplyBiz
    {
        /// <summary>
        /// 保存帐号申请数据
        /// </summary>
        /// <param name="accountApply"></param>
        /// <returns></returns>
        public static OperateResult SaveApplyObject(MngAccountApply accountApply)
        {
            // Starts as a success result and is replaced wholesale by the delegated save's result
            // when both checks pass.
            OperateResult result = new OperateResult();
            try
            {
                // A null application is rejected before the save implementation is touched, so no
                // partial work is attempted.
                if (accountApply == null)
                {
                    result.HasError = true;
                    result.Message = "申请数据丢失,请重新进行此操作";
                    return result;
                }
                // The save is delegated to whatever IAccountApply AccountApply.Instance returns; a
                // null instance is reported as an error instead of being dereferenced.
                IAccountApply accountBiz = AccountApply.Instance;
                if (accountBiz == null)
                {
                    result.HasError = true;
                    result.Message = "申请处理接口程序丢失, 无法处理此操作, 请与系统管理员联系";
                    return result;
                }
                result = accountBiz.SaveAccountApply(accountApply);
            }
            catch (Exception ex)
            {
                // Any exception from the delegated save becomes an error result, so callers check
                // HasError rather than catching.
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 分页获取帐号申请记录
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public static PagedList<MngAccountApply> GetAccountApplyViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (EntityManageContainer dbContext = new EntityManageContainer())
            {
                // Each filter entry is appended as text: the first gets " where " and the rest "
                // and ". For example, filters A and B give "select MngAccountApply.* from
                // MngAccountApply  where A and B"; a null or empty filter gives an unfiltered
                // select.
                StringBuilder query = new StringBuilder();
                query.Append("select MngAccountApply.* from MngAccountApply ");
                bool first = true;
                if (filter != null)
                {
                    foreach (var filterQuery in filter)
                    {
                        if (first)
                            query.Append(" where ").Append(filterQuery);
                        else
                            query.Append(" and ").Append(filterQuery);
                        first = false;
                    }
                }
                // Newest applications come first by descending ApplyId; the sort clause is passed
                // separately because ProcedurePager does the paging from the base query, sort,
                // page index and page size.
                string sortQuery = "ApplyId desc";
                return dbContext.Database.ProcedurePager<MngAccountApply>(query.ToString(), sortQuery, pageIndex, pageSize);
            }
        }


        /// <summary>
        /// 预审批帐号申请（不合适的申请可以预审批返回给申请人进行重新提交）
        /// </summary>
        /// <param name="accountApply">帐号申请对象</param>
        /// <param name="userOperator">操作用户</param>
        /// <returns></returns>
        public static OperateResult ExamineAccountApply(MngAccountApply accountApply, UserState userOperator)
        {
            OperateResult result = new OperateResult();
            try
            {
                // A null accountApply throws here and is returned through the catch as an error
                // result; a blank ExamineResult is reported per field through PutValue instead of
                // Message.
                if (string.IsNullOrWhiteSpace(accountApply.ExamineResult))
                {
                    result.HasError = true;
                    result.PutValue("ExamineResult", "不允许为空");
                }

                // Returning before the context is opened means nothing is written when validation
                // fails.
                if (result.HasError)
                    return result;
                using (EntityManageContainer dbContext = new EntityManageContainer())
                {
                    // userOperator and its User must be non-null; otherwise the exception surfaces
                    // as an error result through the catch.
                    accountApply.ApplyState = EnumAccountApplyState.预审批;
                    accountApply.Examiner = userOperator.User.RealName;
                    accountApply.ExamineTime = DateTime.Now;
                    // Attaching the passed object as Unchanged and flagging only four properties
                    // makes SaveChanges update just ExamineResult, ApplyState, ExamineTime and
                    // Examiner. Other columns of the object are not written even if they are
                    // empty, and its key must match an existing row.
                    var entry = dbContext.Entry(accountApply);
                    entry.State = System.Data.Entity.EntityState.Unchanged;
                    entry.Property(s => s.ExamineResult).IsModified = true;
                    entry.Property(s => s.ApplyState).IsModified = true;
                    entry.Property(s => s.ExamineTime).IsModified = true;
                    entry.Property(s => s.Examiner).IsModified = true;
                    dbContext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 删除申请记录(只在此操作及创建账户后进行, 一般请不要删除)
        /// </summary>
        /// <param name="applyId">申请记录唯一标识</param>
        /// <param name="userOperator"></param>
        /// <returns></returns>
        public static OperateResult DeleteAccountApply(int applyId, UserState userOperator)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityManageContainer dbContext = new EntityManageContainer())
                {
                    // Find looks the row up by primary key; a missing row produces an error
                    // message that includes the requested id.
                    MngAccountApply apply = dbContext.MngAccountApply.Find(applyId);
                    if (apply == null)
                    {
                        result.HasError = true;
                        result.Message = "未发现编号为【" + applyId + "】的申请记录";
                        return result;
                    }
                    // Remove marks the found row for deletion and SaveChanges issues the delete in
                    // this context.
                    dbContext.MngAccountApply.Remove(apply);
                    dbContext.SaveChanges();
                }

            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 验证帐号申请, 成功后系统将自动开户
        /// </summary>
        /// <param name="verifyCode"></param>
        /// <returns></returns>
        public static OperateResult VerifyAccountApply(string verifyCode)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityManageContainer dbContext = new EntityManageContainer())
                {
                    //获取申请记录
                    var apply = dbContext.MngAccountApply.Where(a => a.VerifyCode == verifyCode).SingleOrDefault();
                    // SingleOrDefault throws if several applications share one verify code, and
                    // that exception becomes an error result through the catch.
                    if (apply == null)
                    {
                        // Only ErrorCode is set, with no Message, so callers can tell the "no such
                        // application" case apart from other failures.
                        result.HasError = true;
                        result.ErrorCode = "NoApply";
                        return result;
                    }
                    //如果已经验证过
                    if (apply.IsVerify)
                    {
                        // An already verified application is answered as success with the
                        // application attached, so a repeated verification creates no second
                        // enterprise.
                        result.ResultObject = apply;
                        return result;
                    }
                    //验证是否过期
                    if (apply.VerifyOuttime < DateTime.Now)
                    {
                        // Because VerifyOuttime is nullable, a null expiry compares as false and
                        // never counts as expired; only a past expiry time stops verification.
                        result.HasError = true;
                        result.Message = "当前的申请已过有效期，请重新提交帐号申请";
                        return result;
                    }
                    //验证企业编号是否已存在
                    int enterpriseCount = dbContext.MngEnterprise.Count(e => e.EnterpriseCode == apply.EnterpriseCode);
                    // Any existing enterprise with the same EnterpriseCode stops verification
                    // before anything is created.
                    if (enterpriseCount > 0)
                    {
                        result.HasError = true;
                        result.Message = "已存在相同的企业编号，无法进行此操作，请重新提交帐号申请";
                        return result;
                    }
                    //获取分类编号
                    string sql = "select CatalogId from HgCatalog where ParentCatalogId=0 and TypeCode = @typeCode";
                    // Picks the root catalog with TypeCode "enterprise"; FirstOrDefault yields 0
                    // when no such row exists, and that 0 is stored as the enterprise's CatalogId.
                    int catalogId = dbContext.Database.SqlQuery<int>(sql, new SqlParameter("@typeCode", "enterprise")).FirstOrDefault();
                    //创建企业帐户
                    MngEnterprise enterprise = new MngEnterprise()
                    {
                        AccountType = EnumEnterpriseAccountType.免费试用用户,
                        CatalogId = catalogId,
                        Contact = apply.Contact,
                        CreateTime = DateTime.Now,
                        Creator = apply.Contact,
                        Email = apply.Email,
                        EnterpriseCode = apply.EnterpriseCode,
                        EnterpriseName = apply.EnterpriseName,
                        EnterpriseState = EnumEnterpriseState.未分配,
                        LimitUserNum = 0,
                        Mobile = apply.Mobile,
                        Remarks = apply.Remarks,
                        Rental = 0,
                        RentalEndTime = DateTime.Now.AddYears(10),
                        RentalTime = DateTime.Now,
                        Telphone = apply.Telphone,
                        TryoutEndTime = DateTime.Now.AddDays(15)
                    };
                    //添加租用记录
                    MngEnterpriseRental rental = new MngEnterpriseRental()
                    {
                        CreateTime = DateTime.Now,
                        Creator = apply.Contact,
                        EentalEndTime = enterprise.RentalEndTime,
                        LimitUserNum = 0,
                        OrderCode = "",
                        PayAccount = "无",
                        PayType = "免费",
                        Rental = 0,
                        RentalState = EnumRentalState.已支付,
                        UserId = 0
                    };

                    // The enterprise is a free-trial account whose trial ends 15 days after
                    // verification and whose rental runs ten years with zero fee and zero user
                    // limit. The rental copies that ten-year end time. Adding it to the
                    // enterprise's collection lets one SaveChanges insert both.
                    enterprise.MngEnterpriseRental.Add(rental);
                    //查找免费版版本，获取免费版版本可用的APP并添加到符合企业中去
                    var edition = dbContext.MngEdition.Where(e => e.EditionName.Contains("免费版")).FirstOrDefault();
                    // The first edition whose name contains 免费版 supplies the app list; each of its
                    // apps is copied as an MngEnterpriseApp carrying only AppCode, and with no
                    // such edition the enterprise gets no apps.
                    if (edition != null)
                    {
                        var editionApps = dbContext.MngEditionApp.Where(e => e.EditionId == edition.EditionId).ToList();
                        foreach (var editionApp in editionApps)
                        {
                            enterprise.MngEnterpriseApp.Add(new MngEnterpriseApp { AppCode = editionApp.AppCode });
                        }
                    }
                    // The application is tracked by this same context, so its verified flag and
                    // time are saved by the same SaveChanges as the enterprise, rental and apps.
                    apply.IsVerify = true;
                    apply.VerifyTime = DateTime.Now;

                    dbContext.MngEnterprise.Add(enterprise);
                    // After this save the enterprise's generated EnterpriseId is available for the
                    // database step. Because that step runs afterwards, a failure there leaves the
                    // enterprise and the verified flag already stored.
                    dbContext.SaveChanges();
                    //添加企业数据库记录
                    var dbName = "HR" + apply.EnterpriseCode;
                    // The database name is "HR" plus the enterprise code. If that name exists, a
                    // random number from 100 to 998 is appended (Next excludes its upper bound).
                    // For example, code ABC gives HRABC, or something like HRABC457 when HRABC is
                    // taken.
                    if (DatabaseBiz.CheckDatabase(dbName))
                    {
                        // Seeding from a new Guid's hash keeps Random instances created close
                        // together from producing the same suffix.
                        System.Random ran = new Random(Guid.NewGuid().GetHashCode());
                        dbName = dbName + ran.Next(100, 999);
                    }
                    // The result is replaced by the database creation result; the last three
                    // arguments are passed as null.
                    result = EnterpriseBiz.CreateEnterpriseDatabase(enterprise.EnterpriseId, dbName, null, null, null);
                    if (result.HasError)
                    {
                        // ErrorCode "Database" marks the case where the account exists but storage
                        // creation failed, and the original message is wrapped in the explanation.
                        result.ErrorCode = "Database";
                        result.Message = "您的帐号申请已通过，但是在分配数据存储空间时出现以下错误："
                            + result.Message + "，请与系统管理人员联系并处理此问题。";
                        return result;
                    }
                    //发送申请成功邮件
                    SendApplySuccessMail(apply);
                    // The success mail's own OperateResult is ignored, so a mail failure does not
                    // turn a finished verification into an error. The returned result is the
                    // database step's, carrying the application.
                    result.ResultObject = apply;
                }

            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 发送申请验证帐号邮件(重新发送)
        /// </summary>
        /// <param name="apply">帐号申请对象</param>
        /// <returns></returns>
        public static OperateResult SendAccountVerifyMail(MngAccountApply apply)
        {
            OperateResult result = new OperateResult();
            try
            {
                // Notify types and mail rows live in the database named by
                // WebSite.ManageDatabaseName and are reached through EntityFrameworkContainer, not
                // the EntityManageContainer used elsewhere.
                using (EntityFrameworkContainer dbContext = new EntityFrameworkContainer(WebSite.ManageDatabaseName))
                {
                    // The type code is compared case-insensitively by lowering both sides;
                    // SingleOrDefault throws if two types match, and the catch turns that into an
                    // error result.
                    HgNotifyType notifyType = dbContext.HgNotifyType
                                                    .Where(n => n.TypeCode.ToLower() == "EnterpriseApplyVerify".ToLower())
                                                    .SingleOrDefault();
                    if (notifyType == null)
                    {
                        result.HasError = true;
                        result.Message = "未发现编码为[EnterpriseApplyVerify]的通知类型";
                        return result;
                    }
                    //获取需要替换的参数
                    var templatePara = GetApplyNotifyTemplatePara(apply);
                    //发起一个企业申请验证的邮件
                    HgNotifyMail notifyMail = new HgNotifyMail();
                    // Title and content are filled from the same placeholder dictionary built from
                    // the application's current values.
                    notifyMail.Content = NotifyBiz.ReplaceNotifyTemplate(notifyType.MailContentTemplate, templatePara);
                    notifyMail.CreateTime = DateTime.Now;
                    notifyMail.Creator = apply.Contact;
                    notifyMail.DisplayName = apply.Contact;
                    notifyMail.IsSend = false;
                    notifyMail.IsSuccess = false;
                    notifyMail.MallAddress = apply.Email;
                    notifyMail.NotifyType = "EnterpriseApplyVerify";
                    // A null VerifyOuttime throws on .Value, so this mail requires an expiry time
                    // on the application.
                    notifyMail.Outtime = apply.VerifyOuttime.Value;
                    notifyMail.RelativeId = apply.ApplyId;
                    notifyMail.Title = NotifyBiz.ReplaceNotifyTemplate(notifyType.MailTitleTemplate, templatePara);
                    // The send happens first, and the mail row is added and saved only when it
                    // reports no error. A failed send therefore leaves no HgNotifyMail record, and
                    // its result is what the caller receives.
                    var opResult = NotifyBiz.SendNotify(notifyMail, WebSite.ManageDatabaseName);
                    if (!opResult.HasError)
                    {
                        dbContext.HgNotifyMail.Add(notifyMail);
                        dbContext.SaveChanges();
                    }
                    result = opResult;
                }

            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 发送申请审核成功邮件
        /// </summary>
        /// <param name="apply">帐号申请对象</param>
        /// <returns></returns>
        public static OperateResult SendApplySuccessMail(MngAccountApply apply)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityFrameworkContainer dbContext = new EntityFrameworkContainer(WebSite.ManageDatabaseName))
                {
                    // Looks up the EnterpriseApplySuccess type with the same case-insensitive
                    // match and duplicate behaviour as the verify mail.
                    HgNotifyType notifyType = dbContext.HgNotifyType
                                                        .Where(n => n.TypeCode.ToLower() == "EnterpriseApplySuccess".ToLower())
                                                        .SingleOrDefault();
                    if (notifyType == null)
                    {
                        result.HasError = true;
                        result.Message = "未发现编码为[EnterpriseApplySuccess]的通知类型";
                        return result;
                    }
                    //获取需要替换的参数
                    var templatePara = GetApplySuccessNotifyTemplatePara(apply);
                    //发起一个企业申请成功的邮件
                    HgNotifyMail notifyMail = new HgNotifyMail();
                    // When called from verification, the application is already flagged verified
                    // with VerifyTime set, so the verification-status and verified-time
                    // placeholders are filled.
                    notifyMail.Content = NotifyBiz.ReplaceNotifyTemplate(notifyType.MailContentTemplate, templatePara);
                    notifyMail.CreateTime = DateTime.Now;
                    notifyMail.Creator = apply.Contact;
                    notifyMail.DisplayName = apply.Contact;
                    notifyMail.IsSend = false;
                    notifyMail.IsSuccess = false;
                    notifyMail.MallAddress = apply.Email;
                    notifyMail.NotifyType = "EnterpriseApplyVerify";
                    // VerifyOuttime.Value throws when the expiry is null, and that exception is
                    // turned into this method's error result.
                    notifyMail.Outtime = apply.VerifyOuttime.Value;
                    notifyMail.RelativeId = apply.ApplyId;
                    notifyMail.Title = NotifyBiz.ReplaceNotifyTemplate(notifyType.MailTitleTemplate, templatePara);
                    // As with the verify mail, the record is saved only after a send that reports
                    // no error, and the send result is returned.
                    var opResult = NotifyBiz.SendNotify(notifyMail, WebSite.ManageDatabaseName);
                    if (!opResult.HasError)
                    {
                        dbContext.HgNotifyMail.Add(notifyMail);
                        dbContext.SaveChanges();
                    }
                    result = opResult;
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 设置帐号申请邮件地址, 并重新发送验证邮件
        /// </summary>
        /// <param name="verifyCode">帐号申请时的验证码</param>
        /// <param name="newMail">新的电子邮件</param>
        /// <returns></returns>
        public static OperateResult SetNewAccountApplyMail(string verifyCode, string newMail)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityManageContainer dbContext = new EntityManageContainer())
                {
                    // Finds the application by verify code; SingleOrDefault throws on duplicate
                    // codes, and that exception becomes an error result.
                    var apply = dbContext.MngAccountApply.Where(a => a.VerifyCode == verifyCode).SingleOrDefault();
                    if (apply == null)
                    {
                        result.HasError = true;
                        result.Message = "指定的【VerifyCode】编码错误或不存在，请重新进行此操作";
                        return result;
                    }
                    // The new address is saved before the resend and is not validated here, so it
                    // stays stored even if the resend fails.
                    apply.Email = newMail;
                    dbContext.SaveChanges();
                    // SendAccountVerifyMail opens its own context and only reads values from the
                    // application, which already carries the new address.
                    result = SendAccountVerifyMail(apply);
                }

            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }


        #region 邮件内容参数
        /// <summary>
        /// 获取申请时邮件参数
        /// </summary>
        /// <param name="apply"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetApplyNotifyTemplatePara(MngAccountApply apply)
        {
            //构造需要填入的参数
            var templatePara = new Dictionary<string, string>()
                    {
                        {"[访问域名]", WebSite.WebRootPath},
                        {"[企业编码]",apply.EnterpriseCode},
                        {"[企业名称]",apply.EnterpriseName},
                        {"[联系人]",apply.Contact},
                        {"[手机号码]",apply.Mobile},
                        {"[电话号码]",apply.Telphone},
                        {"[电子邮件]",apply.Email},
                        {"[申请时间]",apply.CreateTime==null?"":apply.CreateTime.Value.ToString("yyyy年MM月dd日 HH点mm分")},
                        {"[申请说明]",apply.Remarks},
                        {"[验证过期时间]",apply.VerifyOuttime==null?"":apply.VerifyOuttime.Value.ToString("yyyy年MM月dd日 HH点mm分")},
                        {"[验证通过时间]",apply.VerifyTime==null?"":apply.VerifyTime.Value.ToString("yyyy年MM月dd日 HH点mm分")},
                        {"[验证码]",apply.VerifyCode},
                        {"[验证链接地址]",WebSite.WebRootPath + "/EntApply/VerifyApply?verifyCode=" + apply.VerifyCode},
                        {"[查询进度地址]",WebSite.WebRootPath + "/EntApply/ApplyStatus?verifyCode=" + apply.VerifyCode},
                        {"[验证状态]",apply.IsVerify?"已通过验证":"未验证"}
                    };
            // Keys are the bracketed placeholders the templates contain. Null dates become empty
            // strings, while other fields pass through as they are, possibly null. Both links are
            // the site root plus a fixed path plus the verify code, for example root +
            // "/EntApply/VerifyApply?verifyCode=" + code.
            return templatePara;
        }

        /// <summary>
        /// 获取申请审核通过时邮件参数
        /// </summary>
        /// <param name="apply"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetApplySuccessNotifyTemplatePara(MngAccountApply apply)
        {
            //构造需要填入的参数
            var templatePara = new Dictionary<string, string>()
                    {
                        {"[访问域名]", WebSite.WebRootPath},
                        {"[企业编码]",apply.EnterpriseCode},
                        {"[企业名称]",apply.EnterpriseName},
                        {"[联系人]",apply.Contact},
                        {"[手机号码]",apply.Mobile},
                        {"[电话号码]",apply.Telphone},
                        {"[电子邮件]",apply.Email},
                        {"[申请时间]",apply.CreateTime==null?"":apply.CreateTime.Value.ToString("yyyy年MM月dd日 HH点mm分")},
                        {"[申请说明]",apply.Remarks},
                        {"[验证过期时间]",apply.VerifyOuttime==null?"":apply.VerifyOuttime.Value.ToString("yyyy年MM月dd日 HH点mm分")},
                        {"[验证通过时间]",apply.VerifyTime==null?"":apply.VerifyTime.Value.ToString("yyyy年MM月dd日 HH点mm分")},
                        {"[验证码]",apply.VerifyCode},
                        {"[验证链接地址]",WebSite.WebRootPath + "/EntApply/VerifyApply?verifyCode=" + apply.VerifyCode},
                        {"[查询进度地址]",WebSite.WebRootPath + "/EntApply/ApplyStatus?verifyCode=" + apply.VerifyCode},
                        {"[验证状态]",apply.IsVerify?"已通过验证":"未验证"}
                    };
            // Produces the same keys and values as GetApplyNotifyTemplatePara; the two differ only
            // in which mail's templates they are used to fill.
            return templatePara;
        } 
        #endregion
    }
}
