/*
 * Describes where a cropped photo of a given type is saved and which sized file it produces;
 * GetPhotoTypeEntity maps a type name to a fresh instance built by Create, each holding a folder
 * pattern and exactly one target file name and size.
 */
using System.Collections.Generic;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 像片类型（裁剪后保存的目录及像片尺寸）
    /// </summary>
    public class PhotoTypeEntity
    {
        /// <summary>
        /// The list starts empty rather than null so Create can add its target straight away.
        /// </summary>
        public PhotoTypeEntity()
        {
            this.PhotoNameList = new List<TargetPhotoName>();
        }

        public string PhotoTypeName { get; set; }
        public string PhotoFolder { get; set; }
        public string SourceImageUrl { get; set; }
        public List<TargetPhotoName> PhotoNameList { get; set; }

        /// <summary>
        /// 按类型名称（不区分大小写）取像片类型，每次返回新对象；未知类型返回 null。
        /// PhotoFolder 相对于网站根目录，{0}=企业编码，{1}=对象编号；
        /// 像片名与读取方一致：AccountController/HomeBiz（User.jpg）、ResPaperBiz（Paper_200.jpg）、
        /// ProTrainBiz/ResLectuerBiz/ResLessonBiz（RsPro_200.jpg）
        /// </summary>
        public static PhotoTypeEntity GetPhotoTypeEntity(string key)
        {
            // A null key becomes "" and outer spaces are dropped, so null and unknown names both
            // reach default, while " RsLesson " resolves to the rslesson case.
            switch ((key ?? "").Trim().ToLower())
            {
                case "user":
                    return Create("user", "UploadFiles/{0}/UserImage/{1}", "User.jpg", 200, 200);
                case "rspaper":
                    return Create("rspaper", "UploadFiles/{0}/PaperImg/{1}", "Paper_200.jpg", 200, 150);
                case "rspro":
                    return Create("rspro", "UploadFiles/{0}/RsProImg/{1}", "RsPro_200.jpg", 200, 150);
                case "rslesson":
                    // Shares the file name RsPro_200.jpg with rspro and lectuer; only the folder
                    // differs, and lectuer is 200 by 200 while rspro and rslesson are 200 by 150.
                    return Create("rslesson", "UploadFiles/{0}/RsLessonImg/{1}", "RsPro_200.jpg", 200, 150);
                case "lectuer":
                    return Create("lectuer", "UploadFiles/{0}/ResLectuerImg/{1}", "RsPro_200.jpg", 200, 200);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Fills name and folder and adds a single TargetPhotoName, leaving SourceImageUrl null;
        /// for "rspaper" this gives folder "UploadFiles/{0}/PaperImg/{1}" and one target
        /// Paper_200.jpg at 200 by 150.
        /// </summary>
        private static PhotoTypeEntity Create(string photoTypeName, string photoFolder, string photoName, int photoWidth, int photoHeight)
        {
            PhotoTypeEntity entity = new PhotoTypeEntity();
            // Stores the lower-case name passed by the switch, not the caller's spelling, so
            // "USER" yields PhotoTypeName "user".
            entity.PhotoTypeName = photoTypeName;
            entity.PhotoFolder = photoFolder;
            entity.PhotoNameList.Add(new TargetPhotoName()
            {
                PhotoName = photoName,
                PhotoWidth = photoWidth,
                PhotoHeight = photoHeight
            });
            return entity;
        }
    }
}
