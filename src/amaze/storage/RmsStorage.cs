/*
 * Stores each StorageApi key as a text file named Consts.APPLICATION_DIR plus the key's
 * STORAGE_ITEMS entry. Serializable objects are turned into bytes and then into UTF-8 strings. put
 * overwrites the file with all objects concatenated into one line, add appends one such line, and
 * putByLine writes one line per object. get(Keys) returns the lines as an array sized by a first
 * counting pass, and get(Keys, Serializable) joins all lines and deserializes them into the object
 * passed in. Read and write failures are caught and reported as 0, null or false.
 */
using System;
using System.Text;
using System.IO;
using com.renvavo.amaze.engine;
using System.Collections;

namespace com.renvavo.amaze.storage
{
    public class RmsStorage : StorageApi
    {
        /// <summary>
        /// Created empty by the constructor and read only by updateRecordsLocations.
        /// </summary>
        private Hashtable recordsByTypes = null;

        public RmsStorage()
        {
            recordsByTypes = new Hashtable();
            init();
        }

        private void init()
        {
        }

        public int GetNumOfRecords(string rms)
        {
            FileStream fileStream = null;
            int size = 0;
            int cnt = 0;
            try
            {
                // OpenOrCreate makes a missing file come into being empty, so it counts as 0
                // records. Any caught exception also leaves the result at 0.
                fileStream = new FileStream(rms, FileMode.OpenOrCreate);
                using (StreamReader sr = new StreamReader(fileStream))
                {
                    while (sr.Peek() >= 0)
                    {
                        string line = sr.ReadLine(); cnt++;
                    }
                    sr.Close();
                }
                size = cnt;
                fileStream.Close();
                fileStream = null;

            }
            catch (ArgumentException)
            {
            }
            catch (IOException)
            {
            }
            catch (System.Security.SecurityException)
            {
            }
            return size;
        }

        public System.Drawing.Image getImage(string name)
        {
            try
            {
                // Any failure while loading the bitmap, such as a missing or unreadable file,
                // returns null.
                System.Drawing.Bitmap bmImg = new System.Drawing.Bitmap(name);
                return bmImg;
            }
            catch (Exception)
            {
            }
            return null;
        }

        public override bool isExists(Keys key)
        {
            string rmsName = Consts.APPLICATION_DIR + STORAGE_ITEMS[(int)key];
            FileInfo file = new FileInfo(rmsName);
            // A zero-length file counts as absent, the same as a missing one.
            return file.Exists && file.Length > 0;
        }

        public bool isExists(String fullPath)
        {
            FileInfo file = new FileInfo(fullPath);
            return file.Exists && file.Length > 0;
        }

        public override string[] get(Keys key)
        {
            string[] res = null;
            string rmsName = Consts.APPLICATION_DIR + STORAGE_ITEMS[(int)key];
            // The first pass sizes the array. A count of zero returns null rather than an empty
            // array.
            int numOfLines = GetNumOfRecords(rmsName);

            if (numOfLines == 0)
            {
                return null;
            }

            res = new string[numOfLines];

            FileStream fileStream = null;
            int c = 0;
            try
            {
                if (File.Exists(rmsName) == false)
                {
                    return null;
                }
                fileStream = new FileStream(rmsName, FileMode.Open);
                using (StreamReader sr = new StreamReader(fileStream))
                {
                    while (sr.Peek() >= 0)
                    {
                        // Each ReadLine drops its line terminator, so the array holds one stored
                        // line per element.
                        res[c] = sr.ReadLine();
                        c++;
                    }
                    sr.Close();
                }

                fileStream.Close();
                fileStream = null;

                return res;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override Serializable get(Keys key, Serializable obj)
        {
            string rec = getRecord(key);
            // A missing or empty record returns null and leaves obj untouched. Otherwise the text
            // is converted back to bytes, readObject fills the passed instance, and that same
            // instance is returned.
            if (rec == null || rec.Length == 0)
            {
                return null;
            }
            obj.readObject(com.renvavo.util.StringUtils.convertStrToUTF8Buff(rec));
            return obj;
        }

        private string getRecord(Keys key)
        {
            try
            {
                FileStream fileStream = null;
                string rmsName = Consts.APPLICATION_DIR + STORAGE_ITEMS[(int)key];
                StringBuilder b = new StringBuilder();

                try
                {
                    if (File.Exists(rmsName) == false)
                    {
                        return null;
                    }
                    fileStream = new FileStream(rmsName, FileMode.Open);
                    using (StreamReader sr = new StreamReader(fileStream))
                    {
                        while (sr.Peek() >= 0)
                        {
                            // Lines are joined with no separator. A file holding "abc" and "def"
                            // on two lines yields "abcdef", and the single trailing newline
                            // written by put is dropped.
                            b.Append(sr.ReadLine());
                        }
                        sr.Close();
                    }
                    fileStream.Close();
                    fileStream = null;
                    return b.ToString();
                }
                catch (Exception)
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override bool put(Keys key, Serializable[] serArr)
        {
            byte[] rec;
            StringBuilder b = new StringBuilder();
            // The serialized objects are concatenated with no separator and written as one line,
            // replacing any earlier content.
            for (int i = 0; i < serArr.Length; i++)
            {
                rec = serArr[i].writeObject();
                b.Append(com.renvavo.util.StringUtils.convertBuffToUTF8Str(rec));
            }

            /**
			 The important change: if the record does not exist, it will be created!
			 */
            return put(key, b.ToString());
        }

        public override bool putByLine(Keys key, Serializable[] serArr)
        {
            string fullPath = Consts.APPLICATION_DIR + STORAGE_ITEMS[(int)key];
            // A null or empty array deletes the record file and reports success.
            if (serArr == null || serArr.Length == 0)
            {
                if (File.Exists(fullPath))
                {
                    File.Delete(fullPath);
                }
                return true;
            }

            byte[] rec;
            string[] data = new string[serArr.Length];
            for (int i = 0; i < serArr.Length; i++)
            {
                rec = serArr[i].writeObject();
                data[i] = com.renvavo.util.StringUtils.convertBuffToUTF8Str(rec);
            }
            try
            {
                // Passing false to StreamWriter overwrites the file, and each object gets its own
                // line.
                using (StreamWriter outfile = new StreamWriter(fullPath, false))
                {
                    for (int i = 0; i < data.Length; i++)
                    {
                        outfile.WriteLine(data[i]);
                    }
                    outfile.Close();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }


        public override bool add(Keys key, Serializable[] serArr)
        {
            byte[] rec;
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < serArr.Length; i++)
            {
                rec = serArr[i].writeObject();
                b.Append(com.renvavo.util.StringUtils.convertBuffToUTF8Str(rec));
            }
            // Each call appends exactly one new line, which get(Keys) returns as one array
            // element.
            return add(key, b.ToString());
        }


        public void deleteDirectory(String directoryName)
        {
            try
            {
                // Deletes recursively, and any error is swallowed.
                Directory.Delete(directoryName, true);
            }
            catch (Exception)
            {
            }
        }

        public override void delete(Keys key)
        {
            delete((int)key);
        }

        public override void delete(int key)
        {
            // key must index STORAGE_ITEMS, which holds nine names for indexes 0 to 8.
            string fullPath = Consts.APPLICATION_DIR + STORAGE_ITEMS[key];
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }
        }

        public override void deleteFileByName(string folder, string name)
        {
            // The folder and name are joined as given, so folder must already end with a path
            // separator.
            string fullPath = folder + name;
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }
        }

        private bool put(Keys key, string data)
        {
            try
            {
                string fullPath = Consts.APPLICATION_DIR + STORAGE_ITEMS[(int)key];
                using (StreamWriter outfile = new StreamWriter(fullPath, false))
                {
                    outfile.WriteLine(data);
                    outfile.Close();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private bool add(Keys key, string data)
        {

            try
            {
                string fullPath = Consts.APPLICATION_DIR + STORAGE_ITEMS[(int)key];

                // AppendText creates the file if it is missing and otherwise appends at the end.
                using (StreamWriter outfile = File.AppendText(fullPath))
                {
                    outfile.WriteLine(data);
                    outfile.Close();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private void updateRecordsLocations()
        {
            string s = "";
            // Writes "index#value#" for types 0 to 8, such as "0#3#1#7#…", under
            // STORAGE_USAGE_KEY. An int must be stored under each of those keys for the cast to
            // succeed.
            for (int i = 0; i < 9; i++)
            {
                s += "" + i + "#" + ((int)recordsByTypes[i]) + "#";

            }
            put(Keys.STORAGE_USAGE_KEY, s);
        }
        #region Helpers

        private static byte[] intToDWord(int i)
        {
            byte[] b = new byte[4];
            // Big-endian order: 0x01020304 becomes {1, 2, 3, 4}.
            b[0] = (byte)((i >> 24) & 0xFF);
            b[1] = (byte)((i >> 16) & 0xFF);
            b[2] = (byte)((i >> 8) & 0xFF);
            b[3] = (byte)(i & 0xFF);
            return b;
        }

        public static int byteArrayToInt(byte[] b, int offset)
        {
            int value = 0;
            for (int i = 0; i < 4; i++)
            {
                int shift = (4 - 1 -  i) * 8;
                // The reverse of intToDWord, reading four bytes from offset. {0, 0, 1, 0} gives
                // 256. The mask keeps sign extension out of each byte.
                value += (b[i + offset] & 0x000000FF) << shift;
            }
            return value;
        }

        #endregion
    }
}
