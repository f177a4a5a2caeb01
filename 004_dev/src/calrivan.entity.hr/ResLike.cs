/*
 * A like by a user, keyed by LikeId; RelatId and LikeType identify the liked item, with a bool
 * LikeState and LikeTime.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 用户点赞
    /// </summary>
    public class ResLike
    {
        [Key]
        public int LikeId { get; set; }

        public int LikeUserId { get; set; }

        public int RelatId { get; set; }

        public string LikeType { get; set; }

        public bool LikeState { get; set; }

        public DateTime LikeTime { get; set; }
    }
}
