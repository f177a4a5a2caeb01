/*
 * Crops a region out of a source image and writes it as JPEG files, one for each target size
 * defined for a photo type. The crop box arrives in screen coordinates and is scaled back to the
 * original image with zoneRate. The source is first copied into memory; then each target is drawn
 * on a fresh white canvas and written into photoFolder under the target's name. Errors, including
 * an unknown type or missing file, are returned in the OperateResult.
 */
using System;
using System.Data.Entity;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using calrivan.entity.framework;
using calrivan.tools;
using calrivan.control;

namespace calrivan.model.framework
{
    public static class PhotoBiz
    {
        #region 头像和照片
        /// <summary>
        /// 按指定的像片类型裁剪并保存像片
        /// </summary>
        /// <param name="photoTypeName">像片类型名称</param>
        /// <param name="photoFolder">保存像片的目录（相对于网站物理根目录）</param>
        /// <param name="sourceImage">源图片地址，为空时使用sourceImageUrl</param>
        /// <param name="sourceImageUrl">源图片文件相对于网站根目录的路径</param>
        /// <param name="zoneRate">屏幕显示尺寸与图像原始尺寸的缩放比</param>
        /// <param name="pointX">裁剪框起始X轴位置</param>
        /// <param name="pointY">裁剪框起始Y轴位置</param>
        /// <param name="selectedWidth">裁剪框的长度</param>
        /// <param name="selectedHeight">裁剪框的高度</param>
        /// <returns></returns>
        public static OperateResult SaveObjectPhoto(string photoTypeName, string photoFolder, string sourceImage, string sourceImageUrl, decimal zoneRate, int pointX, int pointY, int selectedWidth, int selectedHeight)
        {
            OperateResult result = new OperateResult();

            MemoryStream outputStream = null;
            Image targetImage = null;
            Graphics graphicsImage = null;
            string sourceUrl = "";
            Image sourceImg = null;

            try
            {
                #region 安全校验

                // photoTypeName is trimmed before the lookup; an unknown type returns an error
                // before any file is touched.
                PhotoTypeEntity photoEntity = PhotoTypeEntity.GetPhotoTypeEntity(photoTypeName.Trim());
                if (photoEntity == null)
                {
                    result.HasError = true;
                    result.Message = "未发现【" + photoTypeName + "】类型的像片信息";
                    return result;
                }

                if (!String.IsNullOrEmpty(sourceImage))
                {
                    // sourceImage is a web path: the /UploadFiles segment is removed and the web
                    // root is replaced by the physical file path. There is no existence check in
                    // this branch, so a missing file shows up as an exception when it is opened,
                    // which is caught below.
                    sourceUrl = sourceImage.Replace("/UploadFiles", "").Replace(WebSite.WebRootPath, WebSite.FilePhysicalPath).Replace('/', Path.DirectorySeparatorChar);
                }
                else
                {
                    // The leading separator is trimmed because Path.Combine would otherwise treat
                    // the relative URL as rooted and drop WebPhysicalPath.
                    sourceUrl = Path.Combine(WebSite.WebPhysicalPath, sourceImageUrl.Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar));
                    if (!File.Exists(sourceUrl))
                    {
                        result.HasError = true;
                        result.Message = "源图片文件【" + sourceImageUrl + "】不存在";
                        return result;
                    }
                }

                using (Stream photoDataStream = new System.IO.FileStream(sourceUrl, System.IO.FileMode.Open, System.IO.FileAccess.Read))//：将图像的所有数据读到流对象中
                {
                    using (Image streamImg = Image.FromStream(photoDataStream))//： 可以从流对象中创建出图像
                    {
                        // Copied into a new Bitmap because an Image created from a stream needs
                        // that stream open for its whole lifetime. The copy stays usable after the
                        // file stream closes.
                        sourceImg = new Bitmap(streamImg);
                    }
                    photoDataStream.Close();
                }

                #endregion

                string photoPath = Path.Combine(WebSite.WebPhysicalPath, photoFolder);//2：指定本次操作的头像目录
                if (!Directory.Exists(photoPath))
                {
                    FileOperate.CreateDirectory(photoPath);//如果头像目录不存在,则创建目录
                }

                //按缩放比将裁剪框的位置和尺寸换算为原图上的位置和尺寸
                pointX = (int)(pointX / zoneRate);
                pointY = (int)(pointY / zoneRate);

                // Dividing by zoneRate maps screen pixels to original pixels, and the int cast
                // truncates. For example, zoneRate 0.5 turns pointX 100 into 200 and selectedWidth
                // 150 into 300. A zoneRate of 0 throws DivideByZeroException, which ends up as an
                // error result.
                selectedWidth = (int)(selectedWidth / zoneRate);
                selectedHeight = (int)(selectedHeight / zoneRate);

                int photoWidth, photoHeight;
                byte[] bt;
                string photoSavePath;
                foreach (TargetPhotoName targetPhotoName in photoEntity.PhotoNameList)
                {
                    photoWidth = targetPhotoName.PhotoWidth;//：设置图像框的宽度
                    photoHeight = targetPhotoName.PhotoHeight;//：设置图像框的长度

                    #region 剪裁图片

                    targetImage = new Bitmap(photoWidth, photoHeight);//3.1：创建指定大小尺寸的画布   

                    graphicsImage = Graphics.FromImage(targetImage);//创建指定大小尺寸的画布    
                    graphicsImage.InterpolationMode = InterpolationMode.High;//设置高质量插值算法 
                    graphicsImage.SmoothingMode = SmoothingMode.HighQuality;////设置呈现模式高质量

                    // The whole selection is stretched to fill the canvas, so a selection whose
                    // aspect ratio differs from the target's comes out distorted. The white
                    // background only shows where the selection reaches past the source image.
                    graphicsImage.Clear(Color.White); //设置背景色

                    //rectangle 结构体，参数：起X,起Y,长度,高度;//3.2：抓一个其实点在（0,0）长宽为photo.Width 和photo.heigt的矩形
                    graphicsImage.DrawImage(sourceImg, new Rectangle(0, 0, photoWidth, photoHeight), new Rectangle(pointX, pointY, selectedWidth, selectedHeight), GraphicsUnit.Pixel);
                    //从photo中抓一个矩形，相对于photo的（x1，y1）长和宽分别是相对于photo的参数，在graphicsImage中画出来

                    #endregion

                    //4：将修剪好的图片数据保存成文件

                    outputStream = new MemoryStream();
                    targetImage.Save(outputStream, ImageFormat.Jpeg);//将图像数据以jpeg格式保存到流中

                    // Rewound so that the Read below copies the JPEG bytes from the start.
                    outputStream.Position = 0; //调整图像柱状图像流的光标位置到起始位置
                    targetImage.Dispose();

                    bt = new byte[outputStream.Length];
                    outputStream.Read(bt, 0, (int)outputStream.Length);
                    photoSavePath = photoPath + "/" + targetPhotoName.PhotoName;

                    // FileMode.Create overwrites any file of the same name. Files written for
                    // earlier targets stay in place even if a later target fails.
                    using (FileStream fs = new FileStream(photoSavePath, FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(bt, 0, bt.Length);
                        fs.Flush();
                    }

                    outputStream.Dispose();


                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            finally
            {
                if (sourceImg != null)
                    sourceImg.Dispose();
                if (targetImage != null)
                    targetImage.Dispose();
                if (graphicsImage != null)
                    graphicsImage.Dispose();
            }
            return result;
        }
        #endregion
    }
}
