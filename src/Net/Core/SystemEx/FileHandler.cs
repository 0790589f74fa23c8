/*
 * Lists the file names in one folder, either all of them or only those with a given extension, and
 * copies files. Both listing methods reuse one internal list, clear it first and return a separate
 * array. Dispose drops the folder and the list, so any listing call made after it throws
 * NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Net.Core.SystemEx
{
    public class FileHandler : IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Set once in the constructor, so every listing reads the same folder.
        /// </summary>
        private DirectoryInfo directoryInfo = null;

        private List<string> fileContainer = null;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// 目標資料夾
        /// </summary>
        /// <param name="targetFolder"></param>
        public FileHandler(string targetFolder)
        {
            directoryInfo = new DirectoryInfo(targetFolder);
            fileContainer = new List<string>();
        }

        ~FileHandler()
        {
            Dispose(false);
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// 取得指定目錄下的檔案名稱，如(檔案名稱.副檔名)
        /// </summary>
        /// <param name="extension">指定的副檔名</param>
        /// <returns></returns>
        public string[] GetFiles(string extension) //如(.jpg、.txt)
        {
            // The folder is read again on each call, so files added between calls show up.
            FileInfo[] fileArray = directoryInfo.GetFiles();
            fileContainer.Clear();
            foreach (FileInfo file in fileArray)
            {
                // The match is exact and case-sensitive and includes the dot, so ".jpg" matches
                // "a.jpg" but not "a.JPG".
                if (file.Extension == extension)
                {
                    fileContainer.Add(file.Name);
                }
            }
            // ToArray makes a copy, so clearing the list on a later call does not change arrays
            // already returned.
            return fileContainer.ToArray();
        }

        public string[] GetFiles()
        {
            FileInfo[] fileArray = directoryInfo.GetFiles();
            fileContainer.Clear();
            foreach (FileInfo file in fileArray)
            {
                fileContainer.Add(file.Name);
            }
            return fileContainer.ToArray();
        }

        public void CopyTo(string srcPath, string destPath)
        {
            // The third argument allows an existing destination file to be overwritten.
            File.Copy(srcPath, destPath, true);
        }
        #endregion Public Methods

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Members

        #region Protected Methods

        /// <summary>
        /// The fields are set to null even when called from the finalizer, where disposing is
        /// false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && fileContainer != null)
            {
                fileContainer.Clear();
            }
            directoryInfo = null;
            fileContainer = null;
        }

        #endregion Protected Methods
    }
}
