/*
 * Entity for a user's favorite: who set it, which item through RelatId with FavoriteType, a
 * boolean state and the time it was set.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 用户关注
    /// </summary>
    public class ResFavorite
    {
        [Key]
        public int FavoriteId { get; set; }

        public int FavoriteUserId { get; set; }

        public int RelatId { get; set; }

        public string FavoriteType { get; set; }

        public bool FavoriteState { get; set; }

        public DateTime FavoriteTime { get; set; }
    }
}
