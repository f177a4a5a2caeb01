/*
 * Holds one learner who has begun a course, with login, real name, user code, email, department
 * name and DeptIdPath. BeginTime is nullable and UserId is an int, while activity ids elsewhere
 * are long.
 */
using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 已参加课程学习的学员
    /// </summary>
    public class HasStudyUserInfo
    {
        public DateTime? BeginTime { get; set; }

        public int UserId { get; set; }

        public string LoginName { get; set; }

        public string RealName { get; set; }

        public string UserCode { get; set; }

        public string Email { get; set; }

        public string DeptIdPath { get; set; }

        public string DeptName { get; set; }
    }
}
