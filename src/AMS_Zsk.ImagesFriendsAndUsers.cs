/*
 * Handles mobile-app requests: image uploads for user and child records, accepting and editing
 * friend rows in sj_ky, saving chat records, and writing sj_wkzx entry and exit rows. Each
 * endpoint reads values from Context.Request and adds any validation text to the shared strMsg
 * field. Storage is touched only while strMsg stays empty. Each endpoint then sets strCode,
 * resultKind and resultMsg, which a JString callback turns into the JSON response. UpImgFile saves
 * the upload, shrinks it with ZoomImg and writes the URLs to a record. IsUnderFolder keeps its
 * paths inside the image root, and SqlStr escapes every value spliced into SQL.
 */
using System;
using System.Linq;
using System.Text;
using JDBGeneral;
using JGeneral;
using Newtonsoft.Json;
using System.Data;
using System.Collections;
using System.Web;
using System.IO;
using eroParam;
using dbll;
using db;
using System.Drawing;
using JDBGeneralComm;
using System.Data.OleDb;
using Newtonsoft.Json.Linq;

namespace AppMobile
{
    public partial class AMS_Zsk
    {
        /// <summary>
        /// Uses only the first posted file. It saves the file as name_ori beside a name_prev
        /// thumbnail under lt/img/, then records both public URLs. For lx face or cover, the URLs
        /// go into the user's dm_app_user row. For lx et_face_img, they go into a matching
        /// dm_app_user_mx row by direct SQL. Example: lx=face, userid=u1, file a.jpg produces
        /// lt/img/faceu1a_ori.jpg and lt/img/faceu1a_prev.jpg. The URLs end in
        /// lt/img/faceu1a_prev.jpg and lt/img/faceu1a_ori.jpg.
        /// </summary>
        public string UpImgFile()
        {            
            try
            {
                string userid = Context.Request.Form["userid"];                
                string appid = Context.Request.Form["appid"];                
                string app_ip = Context.Request.Form["app_ip"];                
                // Unlike the other fields, id is read from the combined request collection, so it
                // may come from the query string as well as the form.
                string id = Context.Request["id"];//lt - 儿童档案id、sj-et - 收寄id
                string lx = Context.Request.Form["lx"];
                string dir = string.Empty;
                string url = string.Empty;
                //数据验证
                if (string.IsNullOrEmpty(userid))
                    strMsg += "app用户不能为空；";
                if (string.IsNullOrEmpty(lx))
                    strMsg += "图片应用类型不能为空；";
                //图片存储路径
                string importUrl = "lt/";
                    importUrl += "img/";

                // Public URL base that mirrors the disk path built from importUrl, so every saved
                // file has a URL ending in the same lt/img/ suffix.
                string getUrl1 = getRootUrl() + "lt/img/";
                
                // face and cover images are keyed by the user, all other types by the record id.
                // dir has no trailing separator, so lx plus the key becomes a prefix of the file
                // name rather than a subfolder.
                if (lx == "face" || lx == "cover")
                    dir = getCurrMedir() + importUrl + lx + userid;
                else
                    dir = getCurrMedir() + importUrl + lx + id;
                HttpFileCollection files = Context.Request.Files;

                string imgName = string.Empty;
                string imgExtName = string.Empty;
                string thumb_Img = string.Empty;
                string ori_Img = string.Empty;
                HttpPostedFile f = null;
                // An empty file collection only records a message. f stays null, but the save
                // block is skipped because strMsg is then non-empty.
                if (files.Count == 0)
                    strMsg += "上传图片不能为空；";
                else
                {
                    f = files[0];
                    imgName = Path.GetFileNameWithoutExtension(f.FileName);
                    imgExtName = Path.GetExtension(f.FileName);
                    // Both targets share the upload's base name and extension. Re-uploading a file
                    // with the same name under the same lx and key writes to the same two paths.
                    thumb_Img = dir + imgName + "_prev" + imgExtName;
                    ori_Img = dir + imgName + "_ori" + imgExtName;
                    // The test is a substring match on the extension with exact case variants
                    // only. .png, .PNG, .jpg and .JPG pass; .jpeg and .Jpg are rejected.
                    if (!imgExtName.Contains("png") && !imgExtName.Contains("PNG") && !imgExtName.Contains("jpg") && !imgExtName.Contains("JPG"))
                        strMsg += "只支持pgn和jpg格式文件";
                    string imgRoot = getCurrMedir() + importUrl;
                    // GetFullPath resolves any .. segments in the file name or id first. The
                    // upload is refused unless both resolved targets stay inside the lt/img/ root,
                    // so a name cannot place files elsewhere on disk.
                    if (!IsUnderFolder(imgRoot, thumb_Img) || !IsUnderFolder(imgRoot, ori_Img))
                        strMsg += "图片路径不正确；";
                }
                // strMsg is the error flag here. Any message added above skips all disk and
                // database work and is returned in resultMsg.
                if (string.IsNullOrEmpty(strMsg))
                {
                    // strCode is 200 before processing starts. Later failures, such as an
                    // over-long name or a missing user, still return 200 and report the problem in
                    // strMsg.
                    strCode = "200";
                   
                    url = dir + f.FileName;
                    //存放封面图片和缩略图
                    string imgUrlOri = string.Empty;
                    string thu = string.Empty;
                    string ori = string.Empty;
                    if (lx == "face" || lx == "cover")
                    {
                        imgUrlOri = getUrl1 + lx + userid + f.FileName;
                        thu = getUrl1 + lx + userid + imgName + "_prev" + imgExtName;
                        ori = getUrl1 + lx + userid + imgName + "_ori" + imgExtName;
                    }
                    else
                    {
                        imgUrlOri = getUrl1 + lx + id + f.FileName;
                        thu = getUrl1 + lx + id + imgName + "_prev" + imgExtName;
                        ori = getUrl1 + lx + id + imgName + "_ori" + imgExtName;
                    }
                    // The 200-character limit is checked on the public URLs before any file is
                    // written. A refused name leaves both disk and database unchanged.
                    if (thu.Length > 200 || ori.Length > 200)
                    {
                        strMsg += "文件名称超长啦；";
                    }
                    else
                    {
                        int width = 0;
                        int height = 0;
                        // Contains is used, so any type with face in it gets the 640x480 bound,
                        // including et_face_img. cover and other types get 800x600.
                        if (lx.Contains("face"))
                        {
                            width = 640;
                            height = 480;
                        }
                        else
                        {
                            width = 800;
                            height = 600;
                        }
                        //原始图片另存
                        f.SaveAs(ori_Img);
                        //生成缩略图
                        Bitmap img = new Bitmap(ori_Img);
                        // Mode 4 fits the image inside the box and keeps its aspect ratio. A
                        // 1600x900 upload with a 640x480 box has scales 0.4 and 0.533; the smaller
                        // one wins, giving a 640x360 thumbnail.
                        Image mg = ZoomImg(img, width, height, 4);
                        // The whole thumbnail path is tested, not just the extension, and png is
                        // checked before jpg. A path containing png anywhere is encoded as PNG.
                        if (thumb_Img.Contains("png") || thumb_Img.Contains("PNG"))
                            mg.Save(thumb_Img, System.Drawing.Imaging.ImageFormat.Png);
                        else if (thumb_Img.Contains("jpg") || thumb_Img.Contains("JPG"))
                        {
                            mg.Save(thumb_Img, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                        // A Bitmap loaded from a file keeps that file locked until disposed.
                        // Releasing img frees ori_Img, and mg is the separate image that ZoomImg
                        // returned for the caller to own.
                        img.Dispose();
                        mg.Dispose();
                        //更新记录
                        if (lx == "face" || lx == "cover")
                        {
                            // The row is loaded by userid alone. The two URL fields are chosen by
                            // lx, so a face upload leaves the cover fields untouched, and the
                            // reverse.
                            dm_app_user objUser = dbll.bDmappuser.GetModel(userid);
                            if (objUser != null)
                            {
                                try
                                {
                                    if (lx == "face")
                                    {
                                        objUser.face_img = thu;
                                        objUser.face_img_ori = ori;
                                    }
                                    else if (lx == "cover")
                                    {
                                        objUser.cover_img = thu;
                                        objUser.cover_img_ori = ori;
                                    }
                                    else
                                        resultKind = 4;
                                }
                                catch (Exception ex)
                                {
                                    strMsg += ex.Message;
                                    resultKind = 4;
                                }
                                // Update runs only when setting the URL fields did not set
                                // resultKind to 4 in the catch just above.
                                if (resultKind != 4)
                                {
                                    // The record is saved, and the thumbnail URL goes back in
                                    // resultMsg as the client's new image address.
                                    dbll.bDmappuser.Update(objUser);
                                    //成功
                                    resultKind = 1;
                                    resultMsg = thu;
                                }
                            }
                            else
                            {                         
                                strMsg += "objUser is null";
                            }
                            strCode = "200";
                        }
                        else if (lx == "et_face_img")
                        {
                            // Only the active (zt=0) et row for this user whose sfid equals the
                            // request id is changed. Each spliced value passes through SqlStr so
                            // embedded quotes stay inside the literals.
                            string sql = "update " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx set face_img='" + SqlStr(thu) + "',face_img_ori='" + SqlStr(ori) + "' where userid='" + SqlStr(userid) + "' and ywlx='et' and sfid='" + SqlStr(id) + "' and zt=0";
                            int i = DbHelper.ExecuteSql(sql);
                            // Zero affected rows means no matching child record was found. The
                            // saved files stay on disk, and the client gets resultKind 4 with an
                            // explanatory message.
                            if (i == 0)
                            {
                                strCode = "200";
                                resultKind = 4;
                                strMsg = "没有找到对应的儿童身份";
                            }
                            else
                            {
                                //成功
                                strCode = "200";
                                resultKind = 1;
                                resultMsg = thu;
                            }
                        }
                    }
                }
                else
                {
                    // Validation text is copied into resultMsg so the client also sees it inside
                    // the data payload.
                    resultMsg = strMsg;
                    strCode = "200";
                }
            }
            catch (Exception ex)
            {
                // An exception replaces any collected messages with its own text and leaves
                // strCode as it was at that point.
                strMsg = ex.Message;
            }
            string result = getResult().TrimEnd(new char[] { ',' });
            return JString.CallBackCode(strCode, strMsg, "data", result);
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal: O'Neil
        /// becomes O''Neil. null is passed through, and concatenating it into a query yields an
        /// empty literal.
        /// </summary>
        private static string SqlStr(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Both paths are normalised by GetFullPath, which resolves .. segments. The root gets a
        /// trailing separator so that C:\img\ does not match C:\img2\x. The prefix test ignores
        /// case. Example: C:\site\lt\img\..\web.config resolves to C:\site\lt\web.config and fails
        /// against C:\site\lt\img\.
        /// </summary>
        private static bool IsUnderFolder(string baseDir, string path)
        {
            string root = Path.GetFullPath(baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        #region 图像处理方法
        /// <summary>
        /// Loads the source from disk and computes the output size and source rectangle from _mode.
        /// It draws with high-quality interpolation onto a transparent bitmap and saves as JPEG
        /// whatever the thumbnailPath extension is. Save errors are rethrown as
        /// ApplicationException carrying the original message, and the finally block releases both
        /// images and the Graphics.
        /// </summary>
        public void MakeThumbnail(string originalImagePath, string thumbnailPath, int _W, int _H, int _mode)
        {
            Image originalImage = Image.FromFile(originalImagePath);

            int toWidth = _W;
            int toHeight = _H;
            int x = 0;
            int y = 0;
            int ow = originalImage.Width;
            int oh = originalImage.Height;

            switch (_mode)
            {
                // Despite the label, only height is recomputed here, following the width by the
                // source ratio. A 1000x500 source with _W 200 becomes 200x100; integer division
                // truncates any fraction.
                case 1://指定高宽缩放（可能变形）
                    toHeight = originalImage.Height * _W / originalImage.Width;
                    break;
                // Width follows the given height by the source ratio. A 1000x500 source with _H
                // 100 becomes 200x100.
                case 2://指定宽，高按比例
                    toWidth = originalImage.Width * _H / originalImage.Height;
                    break;
                // Crops a centred region with the target's aspect ratio, then scales it to exactly
                // _W x _H. For 1000x500 into 200x200, the source ratio 2 exceeds 1, so a 500x500
                // square starting at x=250 is used.
                case 3://指定高宽裁减
                    if ((double)originalImage.Width / (double)originalImage.Height > (double)toWidth / (double)toHeight)
                    {
                        oh = originalImage.Height;
                        ow = originalImage.Height * toWidth / toHeight;
                        y = 0;
                        x = (originalImage.Width - ow) / 2;
                    }
                    else
                    {
                        ow = originalImage.Width;
                        // Here toHeight still equals _H, so this is the source width scaled by the
                        // target's height-to-width ratio.
                        oh = originalImage.Width * _H / toWidth;
                        x = 0;
                        y = (originalImage.Height - oh) / 2;
                    }
                    break;
                // Picks the smaller of the two scale factors so the whole image fits inside _W x
                // _H without distortion. For 800x400 into 200x200, the factors are 0.25 and 0.5,
                // giving 200x100.
                case 4://指定高宽缩放（不变形，以大图为基）
                    decimal temp = 0;
                    decimal _tempW = (decimal)_W / (decimal)originalImage.Width;
                    decimal _tempH = (decimal)_H / (decimal)originalImage.Height;
                    if (_tempW < _tempH)
                        temp = _tempW;
                    else
                        temp = _tempH;
                    toHeight = Convert.ToInt32(originalImage.Height * temp);
                    toWidth = Convert.ToInt32(originalImage.Width * temp);
                    break;
                // Any other mode keeps toWidth and toHeight at _W and _H and draws the full source
                // into them, so the image is stretched to that exact size.
                default:
                    break;
            }
            //新建一个bmp图片
            System.Drawing.Image bitmap = new System.Drawing.Bitmap(toWidth, toHeight);

            //新建一个画板
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap);

            //设置高质量插值法
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;

            //设置高质量,低速度呈现平滑程度
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            //清空画布并以透明背景色填充
            g.Clear(Color.Transparent);

            //在指定位置并且按指定大小绘制原图片的指定部分
            g.DrawImage(originalImage, new Rectangle(0, 0, toWidth, toHeight),
                new Rectangle(x, y, ow, oh),
                GraphicsUnit.Pixel);

            try
            {
                //以jpg格式保存缩略图
                bitmap.Save(thumbnailPath, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            catch (System.Exception e)
            {
                throw new System.ApplicationException("成生缩略图错误：" + e.Message);
            }
            finally
            {
                originalImage.Dispose();
                bitmap.Dispose();
                g.Dispose();
            }
        }

        /// <summary>
        /// Applies the same mode rules as MakeThumbnail to an in-memory bitmap and returns the new
        /// image instead of saving it. The caller owns both the source and the result and disposes
        /// them, as UpImgFile does.
        /// </summary>
        public System.Drawing.Image ZoomImg(System.Drawing.Bitmap originalImage, int _W, int _H, int _mode)
        {
            int toWidth = _W;
            int toHeight = _H;
            int x = 0;
            int y = 0;
            int ow = originalImage.Width;
            int oh = originalImage.Height;

            switch (_mode)
            {
                // Modes 1 to 3 use integer arithmetic, so computed sizes and offsets are truncated
                // toward zero.
                case 1://指定高宽缩放（可能变形）
                    toHeight = originalImage.Height * _W / originalImage.Width;
                    break;
                case 2://指定宽，高按比例
                    toWidth = originalImage.Width * _H / originalImage.Height;
                    break;
                case 3://指定高宽裁减
                    if ((double)originalImage.Width / (double)originalImage.Height > (double)toWidth / (double)toHeight)
                    {
                        oh = originalImage.Height;
                        ow = originalImage.Height * toWidth / toHeight;
                        y = 0;
                        x = (originalImage.Width - ow) / 2;
                    }
                    else
                    {
                        ow = originalImage.Width;
                        oh = originalImage.Width * _H / toWidth;
                        x = 0;
                        y = (originalImage.Height - oh) / 2;
                    }
                    break;
                case 4://指定高宽缩放（不变形，以大图为基）
                    decimal temp = 0;
                    decimal _tempW = (decimal)((decimal)_W / (decimal)originalImage.Width);
                    decimal _tempH = (decimal)((decimal)_H / (decimal)originalImage.Height);
                    if (_tempW < _tempH)
                        temp = _tempW;
                    else
                        temp = _tempH;
                    // Convert.ToInt32 on a decimal rounds to the nearest integer and sends halves
                    // to the even neighbour: 332.5 becomes 332, 333.5 becomes 334.
                    toHeight = Convert.ToInt32(originalImage.Height * temp);
                    toWidth = Convert.ToInt32(originalImage.Width * temp);
                    break;
                default:
                    break;
            }
            //新建一个bmp图片
            System.Drawing.Image bitmap = new System.Drawing.Bitmap(toWidth, toHeight);
            //新建一个画板
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap);

            //设置高质量插值法
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;

            //设置高质量,低速度呈现平滑程度
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            //清空画布并以透明背景色填充
            g.Clear(Color.Transparent);

            //在指定位置并且按指定大小绘制原图片的指定部分
            g.DrawImage(originalImage, new Rectangle(0, 0, toWidth, toHeight),
                new Rectangle(x, y, ow, oh),
                GraphicsUnit.Pixel);
            // The new image is returned undisposed; the source bitmap passed in is left open as
            // well.
            return bitmap;
        }

        #endregion

        /// <summary>
        /// Decodes a base64 image carrying a ;base64, marker and shrinks it with ZoomImage to at
        /// most 540 wide by 860 high. It saves the result as PNG at ~/Photo/folderName/key.png and
        /// returns the relative URL Photo/folderName/key.png. Input without the marker returns an
        /// empty string and touches no file. Decoding errors propagate to the caller.
        /// </summary>
        public static string Base64toHttpUrl(HttpRequest request, string base64, string key, string folderName, bool ys)
        {
            string Url = string.Empty;
            if (base64.IndexOf(";base64,") > -1)
            {
                // The fixed offset of 22 is the length of a data:image/png;base64, prefix.
                // TrimStart below drops a leading comma if one remains.
                string base64Str = base64.IndexOf(";base64,") > -1 ? base64.Substring(22, base64.Length - 22) : base64;

                byte[] arr = Convert.FromBase64String(base64Str.TrimStart(',')); using (MemoryStream ms = new MemoryStream(arr))
                {
                    Bitmap bmp = new Bitmap(ms);

                    // ZoomImage takes height first, so this is an 860-high by 540-wide bound.
                    // ZoomImage also disposes bmp when it succeeds.
                    Bitmap bit = ZoomImage(bmp, 860, 540);

                    // folderName may contain backslashes for nested folders; the URL below
                    // converts them to forward slashes.
                    string folderPath = request.MapPath("~") + "\\Photo\\" + folderName + "\\";

                    // CreateDirectory builds every missing level. If Photo itself is absent,
                    // creating folderPath also creates Photo.
                    if (!Directory.Exists(request.MapPath("~") + "\\Photo\\"))
                    {
                        Directory.CreateDirectory(folderPath);
                    }
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }

                    string currrent = request.Url.Host;//当前域名
                    int port = request.Url.Port;

                    bit.Save(folderPath + key + ".png", System.Drawing.Imaging.ImageFormat.Png);
                    // The returned URL is relative to the site root and uses the same key and
                    // folder as the file on disk.
                    Url = "Photo/" + folderName.Replace("\\", "/") + "/" + key + ".png";
                }
            }
            return Url;
        }



        /// <summary>
        /// Shrinks only when the source exceeds either bound, keeping its aspect ratio; smaller
        /// images are redrawn at their own size. The parameters are height then width. On success,
        /// the source is disposed and the new bitmap returned. If anything throws, the source comes
        /// back unchanged.
        /// </summary>
        private static Bitmap ZoomImage(Bitmap bitmap, int destHeight, int destWidth)
        {
            try
            {
                System.Drawing.Image sourImage = bitmap;
                int width = 0, height = 0;
                //按比例缩放           
                int sourWidth = sourImage.Width;
                int sourHeight = sourImage.Height;
                if (sourHeight > destHeight || sourWidth > destWidth)
                {
                    // Compares aspect ratios by cross-multiplying, avoiding division. For 1000x800
                    // into 540 wide and 860 high, 1000*860 exceeds 800*540, so width becomes 540
                    // and height 540*800/1000 = 432.
                    if ((sourWidth * destHeight) > (sourHeight * destWidth))
                    {
                        width = destWidth;
                        height = (destWidth * sourHeight) / sourWidth;
                    }
                    else
                    {
                        height = destHeight;
                        width = (sourWidth * destHeight) / sourHeight;
                    }
                }
                else
                {
                    width = sourWidth;
                    height = sourHeight;
                }
                Bitmap destBitmap = new Bitmap(width, height);
                Graphics g = Graphics.FromImage(destBitmap);
                g.Clear(Color.Transparent);
                //设置画布的描绘质量         
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(sourImage, new Rectangle(0, 0, width, height), 0, 0, sourImage.Width, sourImage.Height, GraphicsUnit.Pixel);
                g.Dispose();
                //设置压缩质量         
                System.Drawing.Imaging.EncoderParameters encoderParams = new System.Drawing.Imaging.EncoderParameters();
                long[] quality = new long[] { 100 };
                System.Drawing.Imaging.EncoderParameter encoderParam = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                encoderParams.Param[0] = encoderParam;
                // sourImage is the caller's bitmap, so the caller must not use it after a
                // successful return.
                sourImage.Dispose();
                return destBitmap;
            }
            catch
            {
                return bitmap;
            }
        }

        /// <summary>
        ///  客户端处理好友申请结果 （1-通过；2-拒绝；3-发出好友请求的用户）
        /// </summary>
        /// <returns></returns>
        public string validKangyou()
        {
            // Accepts a friend request. sjid names the incoming sj_ky row, which must be addressed
            // to userid. The method writes userid's own row toward the requester with the remark
            // name and eleven permission flags, and marks the incoming row as verified and passed.
            // Both writes are joined into one SQL string.
            try
            {
                string userid = Context.Request["userid"];//用户为 sj_ky中除自己userid外的用户
                string appip = Context.Request["app_ip"];
                string mc = Context.Request["add_mc"];
                string wfcid = Context.Request["sjid"];
                string ymc = Context.Request["ymc"];

                if (string.IsNullOrEmpty(ymc))
                    strMsg += "好友备注名称不能为空；";
                if (string.IsNullOrEmpty(wfcid))
                    strMsg += "验证好友身份不能为空；";
                if (string.IsNullOrEmpty(userid))
                    strMsg += "用户身份不能为空；";
                if (string.IsNullOrEmpty(appip))
                    strMsg += "app_ip不能为空；";
                //权限
                bool qx = false;
                bool qx_yeq_brtk = false;
                bool qx_yeq_bkt = false;
                bool qx_ymb_brtk = false;
                bool qx_ymb_bkt = false;
                bool qx_kyq_brtk = false;
                bool qx_kyq_bkt = false;
                bool qx_rz_brtk = false;
                bool qx_rz_bkt = false;
                bool qx_xc_brtk = false;
                bool qx_xc_bkt = false;

                // Each of the eleven permission fields is required. A value of 1 means true and
                // any other non-empty value false. Every missing field adds the same message
                // again.
                if (string.IsNullOrEmpty(Context.Request["qx"]))
                    strMsg += "权限不能为空";
                else
                    qx = Context.Request["qx"] == "1" ? true : false;
                if (string.IsNullOrEmpty(Context.Request["qx_yeq_brtk"]))
                    strMsg += "权限不能为空";
                else
                    qx_yeq_brtk = Context.Request["qx_yeq_brtk"] == "1" ? true : false;
                if (string.IsNullOrEmpty(Context.Request["qx_yeq_bkt"]))
                    strMsg += "权限不能为空";
                else
                    qx_yeq_bkt = Context.Request["qx_yeq_bkt"] == "1" ? true : false;
                if (string.IsNullOrEmpty(Context.Request["qx_ymb_brtk"]))
                    strMsg += "权限不能为空";
                else
                    qx_ymb_brtk = Context.Request["qx_ymb_brtk"] == "1" ? true : false;
                if (string.IsNullOrEmpty(Context.Request["qx_ymb_bkt"]))
                    strMsg += "权限不能为空";
                else
                    qx_ymb_bkt = Context.Request["qx_ymb_bkt"] == "1" ? true : false;
                if (string.IsNullOrEmpty(Context.Request["qx_kyq_brtk"]))
                    strMsg += "权限不能为空";
                else
                    qx_kyq_brtk = Context.Request["qx_kyq_brtk"] == "1" ? true : false;
                if (string.IsNullOrEmpty(Context.Request["qx_kyq_bkt"]))
                    strMsg += "权限不能为空";
                else
                    qx_kyq_bkt = Context.Request["qx_kyq_bkt"] == "1" ? true : false;
                if (string.IsNullOrEmpty(Context.Request["qx_rz_brtk"]))
                    strMsg += "权限不能为空";
                else
                    qx_rz_brtk = Context.Request["qx_rz_brtk"] == "1" ? true : false;
                if (string.IsNullOrEmpty(Context.Request["qx_rz_bkt"]))
                    strMsg += "权限不能为空";
                else
                    qx_rz_bkt = Context.Request["qx_rz_bkt"] == "1" ? true : false;
                if (string.IsNullOrEmpty(Context.Request["qx_xc_brtk"]))
                    strMsg += "权限不能为空";
                else
                    qx_xc_brtk = Context.Request["qx_xc_brtk"] == "1" ? true : false;
                if (string.IsNullOrEmpty(Context.Request["qx_xc_bkt"]))
                    strMsg += "权限不能为空";
                else
                    qx_xc_bkt = Context.Request["qx_xc_bkt"] == "1" ? true : false;

                if (string.IsNullOrEmpty(strMsg))
                {
                    sj_ky objWFC = bSjky.GetModel(wfcid);
                    // The incoming request must target the current user. Otherwise the thrown
                    // message is caught below, resultKind becomes 0 and nothing is written.
                    if (objWFC == null || objWFC.dfid != userid) throw new Exception("该好友申请不是发给当前用户的；");
                    string dfid = objWFC.userid;
                    // An existing row from userid toward the requester is reused so its fields are
                    // overwritten; otherwise a new row is built. In either case sjid is replaced
                    // with a new table id.
                    sj_ky obj = bSjky.GetModel(userid, dfid);//当前userid不是对方对自己的请求
                    if (obj == null)
                        obj = new sj_ky();
                    obj.sjid = JImportData.GetTableid();
                    obj.userid = userid;
                    obj.dfid = objWFC.userid;
                    obj.ymc = ymc;
                    // The request date is copied from the incoming row, so both directions share
                    // the same sqrq.
                    obj.sqrq = objWFC.sqrq;
                    obj.app_ip = appip;
                    obj.add_mc = mc;
                    obj.fqr_wo = false;
                    obj.yz = true;
                    obj.yzrq = System.DateTime.Now;
                    obj.tg = true;
                    obj.zt = 0;

                    obj.qx = qx;
                    obj.qx_yeq_brtk = qx_yeq_brtk;
                    obj.qx_yeq_bkt = qx_yeq_bkt;
                    obj.qx_ymb_brtk = qx_ymb_brtk;
                    obj.qx_ymb_bkt = qx_ymb_bkt;
                    obj.qx_kyq_brtk = qx_kyq_brtk;
                    obj.qx_kyq_bkt = qx_kyq_bkt;
                    obj.qx_rz_brtk = qx_rz_brtk;
                    obj.qx_rz_bkt = qx_rz_bkt;
                    obj.qx_xc_brtk = qx_xc_brtk;
                    obj.qx_xc_bkt = qx_xc_bkt;

                    //更新对方-好友请求忽略更新对方的yzrq（还有yz）
                    objWFC.tg = true;
                    objWFC.yz = true;
                    objWFC.yzrq = System.DateTime.Now;

                    StringBuilder sb = new StringBuilder();
                    // Both statements are joined with ' ; ' and added as a single list item, so
                    // they reach the database as one batch.
                    sb.Append(bSjky.InsertUpdateSqlForValue(obj)).Append(" ; ")
                        .Append(bSjky.UpdateSql(objWFC)).Append(" ; ");
                    
                    ArrayList al = new ArrayList();
                    al.Add(sb.ToString());
                    string rableid = string.Empty;
                    // When ExecuteSqlTranVal reports failure, the text it placed in rableid is
                    // added to strMsg and no success fields are set.
                    if (!DbHelper.ExecuteSqlTranVal(al, ref rableid))
                        strMsg += rableid;
                    else
                    {
                        DbHelper.ExecuteSqlTran(al);

                        strCode = "200";
                        strMsg = "好友验证通过";
                        resultKind = 1;
                        resultMsg = "你们已经成为好友，现在可以交流了！";
                    }
                }
                else
                {
                    strCode = "200";
                }
            }
            catch (Exception ex)
            {
                resultKind = 0;
                strMsg += ex.Message;
            }

            // resultKind and resultMsg are written into _json as a small object by string
            // concatenation. Trailing commas are trimmed before the callback wraps it.
            _json.Append("{\"resultKind\":\"" + resultKind + "\",\"resultMsg\":\"" + resultMsg.TrimEnd(',') + "\"}");
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' }));
        }


        /// <summary>
        /// Edits a friend row owned by userid. lb=bz changes only the remark name ymc; lb=qx
        /// replaces all eleven permission flags; any other lb is rejected. ymc is required in both
        /// cases because the general check runs before the lb branch. The app ip key here is appip,
        /// not app_ip.
        /// </summary>
        public string updateHyxx()
        {
            try
            {
                string ty = Context.Request["lb"];
                string userid = Context.Request["userid"];
                string appip = Context.Request["appip"];
                string wfcid = Context.Request["sjid"];
                string ymc = Context.Request["ymc"];
                if (string.IsNullOrEmpty(ymc))
                    strMsg += "好友备注名称不能为空；";
                if (string.IsNullOrEmpty(wfcid))
                    strMsg += "验证好友身份不能为空；";
                if (string.IsNullOrEmpty(userid))
                    strMsg += "用户身份不能为空；";
                if (string.IsNullOrEmpty(appip))
                    strMsg += "app_ip不能为空；";
                //权限
                bool qx = false;
                bool qx_yeq_brtk = false;
                bool qx_yeq_bkt = false;
                bool qx_ymb_brtk = false;
                bool qx_ymb_bkt = false;
                bool qx_kyq_brtk = false;
                bool qx_kyq_bkt = false;
                bool qx_rz_brtk = false;
                bool qx_rz_bkt = false;
                bool qx_xc_brtk = false;
                bool qx_xc_bkt = false;

                if (ty == "bz")
                {
                    if (string.IsNullOrEmpty(ymc))
                        strMsg += "好友备注名称不能为空！";
                }
                else if (ty == "qx")
                {
                    if (string.IsNullOrEmpty(Context.Request["qx"]))
                        strMsg += "权限不能为空";
                    else
                        qx = Context.Request["qx"] == "1" ? true : false;
                    if (string.IsNullOrEmpty(Context.Request["qx_yeq_brtk"]))
                        strMsg += "权限不能为空";
                    else
                        qx_yeq_brtk = Context.Request["qx_yeq_brtk"] == "1" ? true : false;
                    if (string.IsNullOrEmpty(Context.Request["qx_yeq_bkt"]))
                        strMsg += "权限不能为空";
                    else
                        qx_yeq_bkt = Context.Request["qx_yeq_bkt"] == "1" ? true : false;
                    if (string.IsNullOrEmpty(Context.Request["qx_ymb_brtk"]))
                        strMsg += "权限不能为空";
                    else
                        qx_ymb_brtk = Context.Request["qx_ymb_brtk"] == "1" ? true : false;
                    if (string.IsNullOrEmpty(Context.Request["qx_ymb_bkt"]))
                        strMsg += "权限不能为空";
                    else
                        qx_ymb_bkt = Context.Request["qx_ymb_bkt"] == "1" ? true : false;
                    if (string.IsNullOrEmpty(Context.Request["qx_kyq_brtk"]))
                        strMsg += "权限不能为空";
                    else
                        qx_kyq_brtk = Context.Request["qx_kyq_brtk"] == "1" ? true : false;
                    if (string.IsNullOrEmpty(Context.Request["qx_kyq_bkt"]))
                        strMsg += "权限不能为空";
                    else
                        qx_kyq_bkt = Context.Request["qx_kyq_bkt"] == "1" ? true : false;
                    if (string.IsNullOrEmpty(Context.Request["qx_rz_brtk"]))
                        strMsg += "权限不能为空";
                    else
                        qx_rz_brtk = Context.Request["qx_rz_brtk"] == "1" ? true : false;
                    if (string.IsNullOrEmpty(Context.Request["qx_rz_bkt"]))
                        strMsg += "权限不能为空";
                    else
                        qx_rz_bkt = Context.Request["qx_rz_bkt"] == "1" ? true : false;
                    if (string.IsNullOrEmpty(Context.Request["qx_xc_brtk"]))
                        strMsg += "权限不能为空";
                    else
                        qx_xc_brtk = Context.Request["qx_xc_brtk"] == "1" ? true : false;
                    if (string.IsNullOrEmpty(Context.Request["qx_xc_bkt"]))
                        strMsg += "权限不能为空";
                    else
                        qx_xc_bkt = Context.Request["qx_xc_bkt"] == "1" ? true : false;
                }
                else
                    strMsg += "提供的类别不正确！";
                if (string.IsNullOrEmpty(strMsg))
                {
                    sj_ky obj = bSjky.GetModel(wfcid);
                    // The row must belong to the caller. Otherwise the exception is caught, and
                    // resultKind 0 and the message are returned.
                    if (obj == null || obj.userid != userid) throw new Exception("该好友记录不属于当前用户；");
                    if (ty == "bz")
                        obj.ymc = ymc;
                    else
                    {
                        obj.qx = qx;
                        obj.qx_yeq_brtk = qx_yeq_brtk;
                        obj.qx_yeq_bkt = qx_yeq_bkt;
                        obj.qx_ymb_brtk = qx_ymb_brtk;
                        obj.qx_ymb_bkt = qx_ymb_bkt;
                        obj.qx_kyq_brtk = qx_kyq_brtk;
                        obj.qx_kyq_bkt = qx_kyq_bkt;
                        obj.qx_rz_brtk = qx_rz_brtk;
                        obj.qx_rz_bkt = qx_rz_bkt;
                        obj.qx_xc_brtk = qx_xc_brtk;
                        obj.qx_xc_bkt = qx_xc_bkt;
                    }


                    bSjky.Update(obj);

                    strCode = "200";
                    strMsg = "好友信息更新完成";
                    resultKind = 1;

                }
                else
                {
                    // A validation failure returns resultKind 4 with the collected messages in
                    // resultMsg; strCode keeps its prior value.
                    resultKind = 4;
                    resultMsg = strMsg;
                }
            }
            catch (Exception ex)
            {
                resultKind = 0;
                strMsg += ex.Message;
                resultMsg = strMsg;
            }

            return JString.AppCallBackCode(strCode, strMsg, "data", getResult(_json.ToString(), 1).TrimEnd(new char[] { ',' }));
        }

        /// <summary>
        /// Returns true when an active (zt=0), verified and passed friend row exists from userid
        /// toward dfid. Only that direction is checked, and GetSingle returning null means no row.
        /// </summary>
        private bool IfexistsKangyou(string userid, string dfid)
        {
            string sql = "select sjid from " + DbHelper._DataBaseComm + ".dbo.sj_ky where zt=0 and yz=1 and tg=1 and userid='" + SqlStr(userid) + "' and dfid='" + SqlStr(dfid) + "'";
            object obj = DbHelper.GetSingle(sql);
            if (obj == null)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Matches pending (yz=0) requests from userid to dfid that are less than 30 days old.
        /// DATEDIFF(day, ...) counts date boundaries, so a request made at 23:59 yesterday already
        /// counts as one day.
        /// </summary>
        private bool IfexistsKangyouWaitforvalid(string userid, string dfid)
        {
            string sql = "select sjid from " + DbHelper._DataBaseComm + ".dbo.sj_ky where zt=0 and yz=0  and userid='" + SqlStr(userid) + "' and dfid='" + SqlStr(dfid) + "' and DATEDIFF(day,sqrq,getdate())<30";
            object obj = DbHelper.GetSingle(sql);
            if (obj == null)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Deserializes the ltjl value as JSON into an sj_ltjl record and adds it. JSON text of
        /// null yields a null object and code 400. Malformed JSON throws, and its message is added
        /// to strMsg with strCode unchanged.
        /// </summary>
        public string ltjlSave()
        {
            try
            {
                //聊天记录
                string ltjl = Context.Request["ltjl"];                
                if (string.IsNullOrEmpty(ltjl))
                    strMsg += "没有传入正确的聊天记录；";
                else
                {
                    sj_ltjl newItem = JsonConvert.DeserializeObject<sj_ltjl>(ltjl);                    
                    if (newItem != null)
                    {
                        bSjltjl.Add(newItem);
                        strCode = "200";
                        strMsg = "聊天数据保存完毕！";
                    }
                    else
                    {
                        strCode = "400";
                        strMsg = "没有成功提取聊天数据！";
                    }
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' }));
        }
        public string getAppuser()
        {
            try
            {
                string userid = Context.Request["userid"];
                
                // A missing userid passes null through SqlStr, which concatenates as an empty
                // literal and matches only rows with an empty userid. All columns of the matching
                // rows are serialised by DataTableToJson.
                DataTable dt = DbHelper.Query("select * from " + DbHelper._DataBaseDm + ".dbo.dm_app_user where userid='" + SqlStr(userid) + "'").Tables[0];
                dt.Dispose();
                if (dt != null)
                {
                    _json.Append(JString.DataTableToJson(dt));
                    strCode = "200";
                }
                else
                {
                    strCode = "400";
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' }));
        }

        /// <summary>
        /// Parses the chator JSON into an sj_wkzx entry row with zt 0. Each listed key must be
        /// present, because an absent key makes jo[...] null and ToString throws. in_time is parsed
        /// by DateTime.Parse using the server's current culture.
        /// </summary>
        public string wkzxIn()
        {
            try
            {
                sj_wkzx newItem = new sj_wkzx();
                string json = Context.Request["chator"].ToString();
                JObject jo = JObject.Parse(json);

                newItem.zxid = jo["zxid"].ToString();
                newItem.userid = jo["userid"].ToString();
                newItem.in_time = DateTime.Parse(jo["in_time"].ToString());
                newItem.in_clientid = jo["clientid"].ToString();
                newItem.in_ip = jo["clientip"].ToString();
                newItem.in_port = jo["clientport"].ToString();
                newItem.in_type = jo["usertype"].ToString();
                newItem.in_model = jo["clientmodel"].ToString();
                newItem.in_add_mc = jo["clientaddmc"].ToString();
                // zt 0 marks the new entry as active; wkzxOut later stamps out_time on the same
                // zxid.
                newItem.zt = 0;

                if (newItem != null)
                {
                    bSjwkzx.Add(newItem);
                    strCode = "200";
                }
                else
                {
                    strCode = "400";
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' }));
        }

        public string wkzxOut()
        {
            try
            {
                //控制中心进入唯一id
                string zxid = Context.Request["zxid"].ToString();

                // An absent zxid already throws on the ToString call above, so this check only
                // catches an empty value.
                if (string.IsNullOrEmpty(zxid))
                    strMsg += "zxid不能为空；";
                if (string.IsNullOrEmpty(strMsg))
                {
                    // out_time comes from the database server's clock, not the web server's. The
                    // affected-row count is ignored, so an unknown zxid also returns 200.
                    string sql = "update " + DbHelper._DataBaseComm + ".dbo.sj_wkzx set out_time=getdate() where zxid='" + SqlStr(zxid) + "'";
                    DbHelper.ExecuteSql(sql);

                    strCode = "200";
                }
                else
                {
                    strCode = "400";
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' }));
        }
    }
}
