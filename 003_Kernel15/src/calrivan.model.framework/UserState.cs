/*
 * Holds one user's state for the session: the HgUser record, lazily loaded department,
 * permissions, menu tree and preferences, an extension dictionary and the current controller and
 * action. Each lazy property builds its value on first read and keeps it in its field, so later
 * reads do not query again. CheckUserRight decides access by matching controller and action names,
 * ignoring case, against the user's permissions; administrators are checked against the full
 * permission cache. GetUserMenuTreeList copies up to three levels of the cached menu tree, keeping
 * nodes whose MenuCode is among the user's permission codes.
 */
using calrivan.entity.framework;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace calrivan.model.framework
{
    /// <summary>
    /// 当前用户状态实体类型
    /// </summary>
    public partial class UserState
    {
        public string QQImage { get; set; }
        public bool IsQQLogin { get; set; }
        /// <summary>
        /// Set by the HgUser constructor or by LoadUser; with the parameterless constructor it
        /// stays null, while CheckUserRight and GetUserMenuTreeList read User.IsAdmin.
        /// </summary>
        private HgUser _user = null;

        /// <summary>
        /// 用户对象
        /// </summary>
        public HgUser User
        {
            get
            {
                return _user;
            }
            set
            {
                _user = value;
            }
        }

        private HgDept _dept = null;

        /// <summary>
        /// 用户所在部门对象
        /// </summary>
        public HgDept Dept
        {
            get
            {
                // If InitDept finds no department, _dept stays null and every read tries again.
                if (_dept == null)
                    InitDept();
                return _dept;
            }
            set
            {
                _dept = value;
            }
        }

        /// <summary>
        /// 当前用户的权限列表
        /// </summary>
        private List<HgPermission> _userPermissionList = null;

        /// <summary>
        /// 用户菜单列表
        /// </summary>
        private List<TreeDictionary<HgMenu>> _userMenuList = null;

        /// <summary>
        /// 用户所有参数列表
        /// </summary>
        private List<HgUserPreference> _userPreferenceList = null;

        /// <summary>
        /// 当前用户菜单列表
        /// </summary>
        public List<TreeDictionary<HgMenu>> UserMenuList
        {
            get
            {
                // Built once per instance; permission or menu changes made later are not picked up
                // by this instance.
                if (_userMenuList == null)
                {
                    _userMenuList = GetUserMenuTreeList();
                }
                return _userMenuList;
            }
        }

        /// <summary>
        /// 用户权限列表
        /// </summary>
        public List<HgPermission> UserPermissionList
        {
            get
            {
                if (_userPermissionList == null)
                {
                    _userPermissionList = GetUserPermissionList();
                }
                return _userPermissionList;
            }
        }

        /// <summary>
        /// 用户所有参数列表
        /// </summary>
        public List<HgUserPreference> UserPreferenceList
        {
            get
            {
                if (_userPreferenceList == null)
                {
                    _userPreferenceList = GetUserPreferenceList();
                }
                return _userPreferenceList;
            }
            // Replacing the list bypasses loading; setting null makes the next read reload from
            // the database.
            set
            {
                _userPreferenceList = value;
            }
        }

        /// <summary>
        /// 用户扩展数据
        /// 主要保存用户所需的一些session信息
        /// </summary>
        private Dictionary<string, object> _userExtendData = new Dictionary<string, object>();

        /// <summary>
        /// 用户扩展数据对象
        /// </summary>
        public Dictionary<string, object> UserExtendData
        {
            get
            {
                return _userExtendData;
            }
            set
            {
                _userExtendData = value;
            }
        }

        /// <summary>
        /// Default to empty strings, not null.
        /// </summary>
        private string controller = string.Empty;
        private string action = string.Empty;

        public string Controller
        {
            get { return controller; }
            set { controller = value; }
        }

        public string Action
        {
            get { return action; }
            set { action = value; }
        }

        public string EnterpirseCode
        {
            get
            {
                // Read from the site each time instead of being stored in this object.
                return WebSite.CurrentEnterpriseCode;
            }
        }

        /// <summary>
        /// 检查权限
        /// </summary>
        /// <param name="controllerName"></param>
        /// <param name="actionName"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public bool CheckUserRight(string controllerName, string actionName, string url = null)
        {
            // Home/Index is always allowed, ignoring case (e.g. "Home", "INDEX"), and is checked
            // before User is read.
            if (controllerName.ToLower() == "home" && actionName.ToLower() == "index")
            {
                return true;
            }

            List<HgPermission> userPermissionList = null;
            // Administrators are matched against every permission in the cache; other users only
            // against their own list.
            if (User.IsAdmin)
            {
                userPermissionList = FrameworkCacheStrategy.PermissionCache.GetPermissionList();
            }
            else
            {
                userPermissionList = UserPermissionList;
            }

            // Permissions with an empty ControllerName never match; controller and action names
            // are compared in lower case, so "Order"/"List" matches "order"/"list".
            var check = (from p in userPermissionList
                         where
                         !string.IsNullOrEmpty(p.ControllerName) &&
                         p.ControllerName.ToLower() == controllerName.ToLower() &&
                         p.ActionName.ToLower() == actionName.ToLower()
                         select p).FirstOrDefault();

            if (check != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 默认用户
        /// </summary>
        public UserState()
        {
        }

        /// <summary>
        /// 加载指定用户
        /// </summary>
        /// <param name="userId"></param>
        public UserState(int userId)
        {
            // If no row has this id, User stays null; GetUserCookie checks for that.
            LoadUser(userId);
        }

        /// <summary>
        /// 加载指定用户
        /// </summary>
        /// <param name="user"></param>
        public UserState(HgUser user)
        {
            _user = user;
            // Defaults to false; QQLogin sets it to true after construction.
            this.IsQQLogin = false;
        }

        //============================私有方法区=========================

        /// <summary>
        /// 加载用户
        /// </summary>
        /// <param name="userId"></param>
        public void LoadUser(int userId)
        {
            using (var entities = new EntityFrameworkContainer())
            {
                var user = entities.HgUser.FirstOrDefault(s => s.UserId == userId);
                if (user != null)
                    _user = user;
            }
        }

        private void InitDept()
        {
            // No user, or a DeptId below 1 such as 0, leaves Dept unset without a query.
            if (User == null || User.DeptId < 1)
                return;
            using (var entities = new EntityFrameworkContainer())
            {
                // Find looks the department up by key and assigns it through the Dept setter.
                var dept = entities.HgDept.Find(User.DeptId);
                if (dept != null)
                    this.Dept = dept;
            }
        }

        /// <summary>
        /// 获取当前用户的菜单列表
        /// </summary>
        /// <returns></returns>
        private List<TreeDictionary<HgMenu>> GetUserMenuTreeList()
        {
            List<TreeDictionary<HgMenu>> re = new List<TreeDictionary<HgMenu>>();
            // Administrators get the cache's menu list as returned, with no filtering.
            if (User.IsAdmin)
            {
                re = FrameworkCacheStrategy.MenuCache.GetMenuList();
            }
            else
            {
                List<TreeDictionary<HgMenu>> menus = FrameworkCacheStrategy.MenuCache.GetMenuList();
                foreach (var menuNode in menus)
                {
                    // A node is kept only if some permission's PermissionCode equals its MenuCode;
                    // a rejected node drops its whole subtree, so a permitted grandchild under an
                    // unpermitted child is hidden.
                    if (!(UserPermissionList.Where(m => m.PermissionCode == menuNode.Content.MenuCode).Count() > 0))
                        continue;
                    // New nodes are built from each node's Content, so the cached tree is not
                    // changed; child keys are copied from the source dictionaries, and levels
                    // below the third are not copied.
                    var admineMenu = new TreeDictionary<HgMenu>(menuNode.Content);
                    re.Add(admineMenu);
                    foreach (var childMenuNode in menuNode.Children)
                    {
                        if (!(UserPermissionList.Where(m => m.PermissionCode == childMenuNode.Value.Content.MenuCode).Count() > 0))
                            continue;
                        var childMenu = new TreeDictionary<HgMenu>(childMenuNode.Value.Content);
                        admineMenu.Children.Add(childMenuNode.Key, childMenu);
                        foreach (var threeMenuNode in childMenuNode.Value.Children)
                        {
                            if (!(UserPermissionList.Where(m => m.PermissionCode == threeMenuNode.Value.Content.MenuCode).Count() > 0))
                                continue;
                            childMenu.Children.Add(threeMenuNode.Key, new TreeDictionary<HgMenu>(threeMenuNode.Value.Content));
                        }
                    }
                }
            }
            return re;
        }

        /// <summary>
        /// 获取用户所有参数
        /// </summary>
        /// <returns></returns>
        private List<HgUserPreference> GetUserPreferenceList()
        {
            List<HgUserPreference> re = new List<HgUserPreference>();
            using (var entities = new EntityFrameworkContainer())
            {
                // ToList runs the query before the context is disposed; a user with no preferences
                // gets an empty list.
                re = entities.HgUserPreference.Where(u => u.UserId == User.UserId).ToList();
            }
            return re;
        }

        //============================公共方法区=========================

        /// <summary>
        /// 根据参数项获取用户参数信息
        /// </summary>
        /// <param name="preferenceItem"></param>
        /// <returns></returns>
        public HgUserPreference GetUserPreference(string preferenceItem)
        {
            // Searches the cached list and returns null when no entry matches; the UserId filter
            // also drops other users' entries if a list was set through the UserPreferenceList
            // setter.
            var re = this.UserPreferenceList.Where(u => u.PreferenceItem == preferenceItem && u.UserId == this.User.UserId).FirstOrDefault();
            return re;
        }
    }
}
