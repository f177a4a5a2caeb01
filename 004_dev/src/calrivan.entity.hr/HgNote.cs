/*
 * A learner's note on a lesson at a play time; with no [Key] attribute, EF takes Id as the key by
 * naming convention.
 */
namespace calrivan.entity.hr
{
    /// <summary>
    /// 视频学习笔记
    /// </summary>
    public class HgNote
    {
        public int Id { get; set; }

        public int LessionId { get; set; }

        public int MemberId { get; set; }

        public string NoteContent { get; set; }

        public string PlayTime { get; set; }

        public string NoteCustomer1 { get; set; }
    }
}
