/*
 * Holds the upgrade settings as static properties, so every wizard page reads and writes the same
 * values. LoadSetting fills them from the appSettings of the Web.config in a chosen site folder.
 * It reports problems through an OperateResult instead of throwing. SiteFolder and VersionCode are
 * set as soon as the file is found, before any parsing, so they remain set even if loading later
 * fails. Nothing is cleared first, so a key missing from the file keeps whatever value was there
 * before.
 */
using System;
using System.IO;
using Microsoft.Web.Administration;
using System.Xml;
using Utiliy;

namespace Upgrade.Biz
{
    /// <summary>
    /// 升级程序配置项
    /// </summary>
    public static class UpgradeSetting
    {
        /// <summary>
        /// 网站安装目录
        /// </summary>
        public static string SiteFolder { get; set; }

        /// <summary>
        /// 网站名称
        /// </summary>
        public static string Site { get; set; }

        /// <summary>
        /// 网站端口
        /// </summary>
        public static string Port { get; set; }

        /// <summary>
        /// 网站主机
        /// </summary>
        public static string Host { get; set; }

        /// <summary>
        /// 版本代码
        /// </summary>
        public static string VersionCode { get; set; }

        /// <summary>
        /// 网站目录
        /// </summary>
        public static string WebFolder { get; set; }

        /// <summary>
        /// 数据库服务器
        /// </summary>
        public static string DatabaseServer { get; set; }

        /// <summary>
        /// 数据库名
        /// </summary>
        public static string DatabaseName { get; set; }

        /// <summary>
        /// 数据登录名
        /// </summary>
        public static string UserName { get; set; }

        /// <summary>
        /// 数据库登录密码
        /// </summary>
        public static string Password { get; set; }

        /// <summary>
        /// 数据库文件路径
        /// </summary>
        public static string DatabaseFilePath { get; set; }

        /// <summary>
        /// 从web配置文件中加载升级配置
        /// </summary>
        /// <param name="webFolder">web站点目录</param>
        /// <param name="versionCode">被升级的小草版本</param>
        /// <returns></returns>
        public static OperateResult LoadSetting(string webFolder, string versionCode)
        {
            // A fresh result with no error set is what callers get back on success.
            OperateResult returnValue = new OperateResult();
            try
            {
                string selectWebConfigFile = Path.Combine(webFolder, "Web.config");
                // A folder without Web.config returns at once and leaves every property unchanged.
                if (!File.Exists(selectWebConfigFile))
                {
                    returnValue.HasError = true;
                    returnValue.Message = "所选择的目录错误，未发现Web.Config文件";
                    return returnValue;
                }
                SiteFolder = webFolder;
                VersionCode = versionCode;
                XmlDocument doc = new XmlDocument();
                doc.Load(selectWebConfigFile);
                // If there is no appSettings section, this node is null and reading ChildNodes
                // throws; the catch below turns that into an error result.
                XmlNode appSettingNode = doc.SelectSingleNode("/configuration/appSettings");
                foreach (XmlNode node in appSettingNode.ChildNodes)
                {
                    // Skips comments, whitespace and any element other than add, such as clear or
                    // remove.
                    if (node.NodeType != XmlNodeType.Element || node.Name != "add") continue;
                    if (node.Attributes["key"] == null || node.Attributes["value"] == null) continue;
                    string key = node.Attributes["key"].Value;
                    string value = node.Attributes["value"].Value;
                    // Maps config keys to properties: DatabaseUser goes to UserName and
                    // DatabasePwd goes to Password. Unknown keys are ignored. If a key repeats,
                    // the last one wins.
                    switch (key)
                    {
                        case "DatabaseServer":
                            DatabaseServer = value;
                            break;
                        case "DatabaseUser":
                            UserName = value;
                            break;
                        case "DatabasePwd":
                            Password = value;
                            break;
                        case "DatabaseName":
                            DatabaseName = value;
                            break;
                        case "DatabaseFilePath":
                            DatabaseFilePath = value;
                            break;
                    }
                }
                // DatabaseFilePath is optional, while the other four are required. For example, a
                // file with every key except DatabasePwd fails here, though the values it did read
                // are already stored.
                if (string.IsNullOrEmpty(DatabaseServer) || string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(Password) || string.IsNullOrEmpty(DatabaseName))
                {
                    returnValue.HasError = true;
                    returnValue.Message = "所选择的目录错误，未发现Web.Config文件";
                    return returnValue;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a malformed XML file, is returned through the
                // ToOperateResult extension instead of being thrown.
                returnValue = ex.ToOperateResult();
            }
            return returnValue;
        }
    }
}
