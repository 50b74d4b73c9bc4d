/*
 * Holds the product name, target firmware versions and USB IDs, all read as strings from the
 * Common.resfile resource set when the object is constructed. It also writes firmware images,
 * stored in that resource set as numbered byte chunks, out to files on disk. ParseFWFile builds
 * such a file from a size key and a chunk-key prefix, and DeleteTemporaryFWFile removes it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using System.Threading;

namespace MelriZa
{
    public class UpdateInfo
    {
        private string sHsFwVer;
        private string sDgFwVer;
        private string sHsVID;
        private string sHsPID;
        private string sDgVID;
        private string sDgPID;
        private string strProductName;

        public string headset_target_version
        {
            get { return sHsFwVer; }
            set { sHsFwVer = value; }
        }

        public string dongle_target_version
        {
            get { return sDgFwVer; }
            set { sDgFwVer = value; }
        }

        public string headset_VID
        {
            get { return sHsVID; }
            set { sHsVID = value; }
        }

        public string headset_PID
        {
            get { return sHsPID; }
            set { sHsPID = value; }
        }

        public string dongle_VID
        {
            get { return sDgVID; }
            set { sDgVID = value; }
        }

        public string dongle_PID
        {
            get { return sDgPID; }
            set { sDgPID = value; }
        }

        public string product_name
        {
            get {
                // Under a zh-CN UI culture with Common.englishver false, the getter returns a
                // fixed localized name and ignores any value that was set. In every other case it
                // returns the stored name.
                if(Common.englishver==false && System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "zh-CN")
                {
                    return "旋风黑鲨V2极速版";
                }
                return strProductName;
            }
            set { strProductName = value; }
        }

        //For resource keywords
        private const string PRODUCTNAME = "Product Name";
        private const string HSFWVERSION = "Headset FW Version";
        private const string DGFWVERSION = "Dongle FW Version";
        private const string HSVID = "Headset VID";
        private const string HSPID = "Headset PID";
        private const string DGVID = "Dongle VID";
        private const string DGPID = "Dongle PID";
        /// <summary>
        /// These public key names are what callers pass to ParseFWFile as file_size and fw_sector.
        /// </summary>
        public string HSFWSECTOR = "HS FW Sector";
        public string HSFWSIZE = "HS FW Size";
        public string DGFWSECTOR = "DG FW Sector";
        public string DGFWSIZE = "DG FW Size";
        public int updating_stage;

        public UpdateInfo()
        {
            // GetObject returns null for a missing key, so ToString throws and construction fails
            // if any of the seven keys is absent.
            ResourceSet res_set = new ResourceSet(Common.resfile);
            strProductName = res_set.GetObject(PRODUCTNAME).ToString();
            sHsFwVer = res_set.GetObject(HSFWVERSION).ToString();
            sDgFwVer = res_set.GetObject(DGFWVERSION).ToString();
            sHsVID = res_set.GetObject(HSVID).ToString();
            sHsPID = res_set.GetObject(HSPID).ToString();
            sDgVID = res_set.GetObject(DGVID).ToString();
            sDgPID = res_set.GetObject(DGPID).ToString();
            res_set.Close();
        }

        public bool ParseFWFile(string fw_path, string file_size, string fw_sector)
        {
            FileStream fs = null;
            BinaryWriter bw = null;
            ResourceSet fw_rs = null;
            try
            {
                // FileMode.Create truncates any existing file at fw_path before writing.
                fs = new FileStream(fw_path, FileMode.Create);
                bw = new BinaryWriter(fs);
                fw_rs = new ResourceSet(Common.resfile);
                // Convert.ToInt64 turns a null result from a missing size key into 0. That skips
                // the loop and leaves an empty file.
                Int64 fw_size = Convert.ToInt64(fw_rs.GetObject(file_size));
                Int64 written_size = 0;
                int count = 0;

                // Chunks are read under the keys prefix+index, such as "HS FW Sector0" and then
                // "HS FW Sector1", until the bytes written reach fw_size. With fw_size 10000 and
                // 4096-byte chunks, three chunks are read and 12288 bytes are written, because the
                // last chunk is written whole.
                while (written_size < fw_size)
                {
                    // A missing chunk key yields null, and data.Length then throws, which lands in
                    // the catch and returns false.
                    byte[] data = (byte[])fw_rs.GetObject(fw_sector + (count++));

                    written_size += data.Length;
                    bw.Write(data);
                }
                //Close all file stream
                fs.Close();
                bw.Close();
                fw_rs.Close();

                return true;
            }
            catch (Exception e)
            {
                // On failure the streams are closed, and a partial file may remain at fw_path.
                Console.WriteLine(e.Message);
                bw?.Close();
                fs?.Close();
                fw_rs?.Close();
                return false;
            }
        }

        public void DeleteTemporaryFWFile(string fw_path)
        {
            // The method does nothing when the file is absent, so it can be called after
            // ParseFWFile has failed or never ran.
            FileInfo fi = new System.IO.FileInfo(fw_path);
            if (fi.Exists)
                fi.Delete();
        }
    }
}
