/*
 * Holds one edition, keyed by an int EditionId. Its MngEditionApp collection lists the apps it
 * includes through the composite-keyed link table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.manage
{
    /// <summary>
    /// 版本（应用组合）
    /// </summary>
    public class MngEdition
    {
        /// <summary>
        /// The collection starts as an empty HashSet, so a new edition can take app links before it
        /// is saved.
        /// </summary>
        public MngEdition()
        {
            this.MngEditionApp = new HashSet<MngEditionApp>();
        }

        [Key]
        public int EditionId { get; set; }
        public string EditionName { get; set; }
        public bool IsActive { get; set; }
        public DateTime? CreateTime { get; set; }
        public string Creator { get; set; }

        public virtual ICollection<MngEditionApp> MngEditionApp { get; set; }
    }
}
