/*
 * Runs up to three batch jobs, each described by a text file in the working directory, the first
 * time the form is activated, and then closes the form. imgchange.txt lists images to fetch
 * through a URL template into HPIMG, each followed by a reduced copy. imgback.txt lists images to
 * fetch under a base URL into 图片, with reduced copies written to 图片/JPG. accesscompact.txt names
 * an Access database to compact through DAO. Each job deletes its file when it finishes, so a
 * later start does not repeat it. Progress goes to label1, and Application.DoEvents lets the label
 * repaint during the synchronous work.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Office.Interop.Access.Dao;
using System.Net;
using System.Data.OleDb;


namespace imagesize
{
    public partial class imgform : Form
    {
        public imgform()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Activated fires every time the form regains focus, so this flag keeps the jobs to a
        /// single run.
        /// </summary>
        private bool isFirst = true;

        /// <summary>
        /// Resolves both paths and checks that path starts with folder plus a trailing separator;
        /// e.g. with working directory C:\app, "HPIMG/../x.jpg" becomes C:\app\x.jpg and fails, and
        /// the added separator stops a sibling like HPIMG2 from matching. Paths that cannot be
        /// resolved also give false.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                string baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region down file from url

        /// <summary>
        /// Sends a GET to stUrl, then downloads the response's final URI (after any redirect) to
        /// savepath with WebClient; true only when DownloadFile completes, and any exception in
        /// either step yields false.
        /// </summary>
        public static bool DownFile(string stUrl, string savepath,string extendName=".jpg")
        {
            bool success = false;
            try
            {
                HttpWebRequest myWebRequest = WebRequest.Create(stUrl) as HttpWebRequest;
                myWebRequest.Method = "GET";
                using (WebResponse response = myWebRequest.GetResponse())
                {


                    try
                    {
                        HttpWebResponse HttpWResp = myWebRequest.GetResponse() as HttpWebResponse;
                        WebClient webClient = new WebClient();
                        webClient.DownloadFile(HttpWResp.ResponseUri.ToString(), savepath);

                        success = true;
                    }
                    catch (Exception)
                    {


                    }
                }
            }
            catch (Exception)
            {
            }
            return success;
        }

        

        #endregion



        #region 下载补充图片
        private void downloadimg()
        {

            // Read relative to the working directory with the system ANSI code page; only the
            // first two lines are used.
            StreamReader sr = new StreamReader("imgchange.txt", Encoding.Default);
            string logtxt;
            int logtxtIndex = 0;
            // Kept when the first line does not split into exactly three parts; a non-numeric part
            // makes Convert.ToInt32 throw.
            int width = 200; int height = 200; int quality = 90;//默认长宽像素
            while ((logtxt = sr.ReadLine()) != null)
            {

                if (logtxtIndex == 0)
                {
                    String[] SizeAry = logtxt.Split(',');
                    if (SizeAry.Length == 3)
                    {
                        width = Convert.ToInt32(SizeAry[0]);
                        height = Convert.ToInt32(SizeAry[1]);
                        quality = Convert.ToInt32(SizeAry[2]);
                    }
                }
                else if (logtxtIndex == 1)
                {
                    // The line must contain '#': the part before it is a URL template holding
                    // "repaceimg", the part after is a comma-separated entry list.
                    String[] allDataL1 = logtxt.Split('#');

                    string domain = allDataL1[0]; //获取网站域名

                    String[] allDataL2 = allDataL1[1].Split(',');
                    // Counts empty entries too, e.g. the one left by a trailing comma, so the "of
                    // N" total can exceed the real number.
                    string Lc = allDataL2.Length.ToString();//总条数
                    for (int n = 0; n < allDataL2.Length; n++)
                    {
                        if (allDataL2[n] != "")
                        {

                            
                            // Each entry must contain a '$'. For "pics/a.jpg$abc", "pics/a.jpg" is
                            // put into the template in place of "repaceimg", and the files are
                            // HPIMG/abc.jpg and HPIMG/zip_abc.jpg.
                            string[] component = allDataL2[n].Split('$');
                            string imgPath = component[0];//获取 路径  foodimg/20150702155009_771.jpg
                            string imgFileName = component[1]+".jpg";
                            string imgFileNameZip = "zip_" + component[1] + ".jpg";
                            string FloderPath = "HPIMG";
                            if (!Directory.Exists(FloderPath))
                                Directory.CreateDirectory(FloderPath); //如果不存在则创建文件夹
                            // Skips any entry whose '$' suffix would resolve outside HPIMG, e.g.
                            // one containing "../".
                            if (!IsInsideFolder(FloderPath, "HPIMG/" + imgFileName) || !IsInsideFolder(FloderPath, "HPIMG/" + imgFileNameZip))
                                continue;
                            // An existing original skips the entry completely, even if its zip_
                            // copy is missing.
                            Boolean existImgFilename = File.Exists("HPIMG/" + imgFileName);
                            if (existImgFilename == false)
                            {
                                String nC = Convert.ToString((n + 1));
                                // Every occurrence of "repaceimg" in the template is replaced by
                                // the entry's path.
                                string imgUrl = domain.Replace("repaceimg", imgPath);
                                label1.Text = "正在下载第" + nC + "条，共" + Lc + "条";
                                Application.DoEvents();
                                Boolean ifdownLoadSucc = imgform.DownFile(imgUrl, "HPIMG/" + imgFileName, ".jpg");
                                if (ifdownLoadSucc == true)
                                {
                                    label1.Text = "正在压缩第" + nC + "条，共" + Lc + "条";
                                    // Reads the downloaded original and writes the zip_ copy;
                                    // height is passed before width and the result is not checked.
                                    ImageManage.GetPicThumbnail("HPIMG/" + imgFileName, "HPIMG/" + imgFileNameZip, height, width, quality, false);
                                    Application.DoEvents();
                                }
                                else
                                {
                                    label1.Text = "下载失败：第" + nC + "条 ";
                                }
                                
                            }

                        }

                    }

                }
                logtxtIndex++;
                Application.DoEvents();
            }
            // Closed before the delete below, which would otherwise fail on the open file.
            sr.Close();
            if (File.Exists("imgchange.txt") == true)
            {
                System.IO.File.Delete("imgchange.txt");
            }
        }
        #endregion


        #region 压缩备份图片
        private void backimgzip()
        {

            // Same two-line layout as imgchange.txt, but entries are plain relative file names
            // with no '$'.
            StreamReader sr = new StreamReader("imgback.txt", Encoding.Default);
            string logtxt;
            int logtxtIndex = 0;
            int width = 200; int height = 200; int quality = 90;//默认长宽像素
            while ((logtxt = sr.ReadLine()) != null)
            {

                if (logtxtIndex == 0)
                {
                    String[] SizeAry = logtxt.Split(',');
                    if (SizeAry.Length == 3)
                    {
                        width = Convert.ToInt32(SizeAry[0]);
                        height = Convert.ToInt32(SizeAry[1]);
                        quality = Convert.ToInt32(SizeAry[2]);
                    }
                }
                else if (logtxtIndex == 1)
                {
                    // With either dimension at 100 or less the entry line is ignored, yet the file
                    // is still deleted below.
                    if (width > 100 && height > 100)
                    {
                        String[] allDataL1 = logtxt.Split('#');
                        string domain = allDataL1[0]; //获取网站域名

                        String[] allDataL2 = allDataL1[1].Split(',');
                        string Lc = allDataL2.Length.ToString();//总条数
                        for (int n = 0; n < allDataL2.Length; n++)
                        {
                            if (allDataL2[n] != "")
                            {


                                string FloderPathFrom = "图片";
                                string FloderPathTo = "图片/JPG";
                                if (!Directory.Exists(FloderPathFrom))
                                    Directory.CreateDirectory(FloderPathFrom); //如果不存在则创建文件夹

                                if (!Directory.Exists(FloderPathTo))
                                    Directory.CreateDirectory(FloderPathTo); //如果不存在则创建文件夹

                                // Skips names that would resolve outside 图片 or 图片/JPG.
                                if (!IsInsideFolder(FloderPathFrom, FloderPathFrom + "/" + allDataL2[n]) || !IsInsideFolder(FloderPathTo, FloderPathTo + "/new_" + allDataL2[n]))
                                    continue;


                                String nC = Convert.ToString((n + 1));
                                // An empty base URL disables downloading, so only files already in
                                // 图片 are reduced.
                                if (domain != "")
                                {
                                    if (!File.Exists(FloderPathFrom + "/" + allDataL2[n]))
                                    {
                                        // Plain concatenation, so the base URL must end with a
                                        // separator for entry "a.jpg" to form a valid address.
                                        string imgFromUrl = domain + allDataL2[n];

                                        label1.Text = "正在下载第" + nC + "条，共" + Lc + "条";
                                        Application.DoEvents();

                                        // The result is ignored; the File.Exists check below
                                        // decides whether a file is there to reduce.
                                        imgform.DownFile(imgFromUrl, FloderPathFrom + "/" + allDataL2[n], ".jpg");
                                    }
                                }
                                if (File.Exists(FloderPathFrom + "/" + allDataL2[n]) == true)//离线图片存在
                                {
                                    // An existing new_ copy is never redone.
                                    if (!File.Exists(FloderPathTo + "/new_" + allDataL2[n]))
                                    {

                                        label1.Text = "正在压缩第" + nC + "条，共" + Lc + "条";
                                        ImageManage.GetPicThumbnail(FloderPathFrom + "/" + allDataL2[n], FloderPathTo + "/new_" + allDataL2[n], height, width, quality, false);
                                        Application.DoEvents();
                                    }
                                }
                                
                            }

                        }

                    }
                }
                logtxtIndex++;
                Application.DoEvents();
            }
            sr.Close();
            if (File.Exists("imgback.txt") == true)
            {
                System.IO.File.Delete("imgback.txt");
            }
        }
        #endregion

        /// <summary>
        /// Runs the jobs in a fixed order: downloads, backup reductions, then database compaction;
        /// a file that is absent skips its job.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (File.Exists("imgchange.txt") == true)
            {
                downloadimg();
            }
            if (File.Exists("imgback.txt") == true)
            {
                backimgzip();
            }
            if (File.Exists("accesscompact.txt") == true)
            {
                compactAccessDB();
            }
        }

        #region 压缩数据库Access
        /// <summary>
        /// Only the first line is read, as the database path.
        /// </summary>
        public void compactAccessDB()
        {
            StreamReader sr = new StreamReader("accesscompact.txt", Encoding.Default);//数据库路径
            string logtxt;
            if ((logtxt = sr.ReadLine()) != null)
            {//压缩数据库
                String file = logtxt;
                // An empty path reports the error, then closes and deletes the job file before
                // returning, as the normal path does.
                if (file.Equals(""))
                {
                    label1.Text = "数据库路径不正确";
                    sr.Close();
                    File.Delete("accesscompact.txt");
                    return;
                }
                // The path must contain '.'; e.g. "data/db.mdb" gives "data/dbtmp.mdb" beside the
                // original.
                string tempName = file.Substring(0, file.LastIndexOf('.')) + "tmp.mdb";
                // CompactDatabase requires that its destination not already exist, so a leftover
                // from an earlier run is removed.
                if (File.Exists(tempName))
                {
                    File.Delete(tempName);
                }
                Microsoft.Office.Interop.Access.Dao.DBEngine dbe = new Microsoft.Office.Interop.Access.Dao.DBEngineClass();
                try
                {
                    // The compacted copy is written to the temporary file, then copied over the
                    // original and removed, so the original is replaced only after compaction
                    // succeeds.
                    dbe.CompactDatabase(file, tempName, null, null, ";pwd=YOUR_DB_PASSWORD");
                    File.Copy(tempName, file, true);
                    File.Delete(tempName);
                    label1.Text = "数据库修复成功：请重启软件";
                }
                catch (Exception ee)
                {

                    // On failure the original is untouched and the temporary file may remain; it
                    // is removed on the next run.
                    label1.Text = "ACCESS组件修复失败:" + ee.Message;
                }
            }
            // Also reached when the file is empty, so the job file is always closed and deleted
            // here.
            sr.Close();
            if (File.Exists("accesscompact.txt") == true)
            {
                System.IO.File.Delete("accesscompact.txt");
            }
        }
        #endregion

        private void imgform_Load(object sender, EventArgs e)
        {
        }

        private void btn_close_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs the jobs during the first activation so the form is already visible for progress
        /// text, then closes it, which ends Application.Run and the program.
        /// </summary>
        private void imgform_Activated(object sender, EventArgs e)
        {
            if (isFirst)
            {
                isFirst = false;
                this.button1_Click(null, null);
                this.Close();
            }
        }

    }
}
