/*
 * MainModel's downloader. As a WebClient it reads the XML lists (OpenReadAsync). DownloadSoftwareAsync
 * returns at once and, on a pool thread, downloads each software's files in order, checks each
 * file against the MD5 of the URL list and reports through the events. The first failure raises
 * DownloadFileError and stops; a retry calls again with the items not yet Complete. The client is
 * disposed right after the call, so the work uses clients of its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;

namespace RennoNia
{
    public class HttpManager : WebClient
    {
        #region Event
        public event Action<Software> DownloadSoftwareStart;
        public event Action<Software> DownloadSoftwareCompleted;
        /// <summary>
        /// Bytes of the files finished so far in this call.
        /// </summary>
        public event Action<long> DownloadEachFileCompleted;
        public event Action DownloadAllFilesCompleted;
        public event Action DownloadFileError;
        #endregion

        #region メソッド
        public void DownloadSoftwareAsync(List<Software> softwareList, string downloadFolder)
        {
            ThreadPool.QueueUserWorkItem(state => DownloadSoftware(softwareList, downloadFolder));
        }

        private void DownloadSoftware(List<Software> softwareList, string downloadFolder)
        {
            long downloadedSize = 0;
            foreach (Software software in softwareList)
            {
                if (DownloadSoftwareStart != null)
                {
                    DownloadSoftwareStart(software);
                }

                var files = new List<XmlFile>(software.XmlSoftware.FileList ?? new List<XmlFile>());
                if (software.XmlSoftwareManual != null && software.XmlSoftwareManual.FileList != null)
                {
                    files.AddRange(software.XmlSoftwareManual.FileList);
                }

                try
                {
                    foreach (XmlFolder folder in software.XmlSoftware.FolderList ?? new List<XmlFolder>())
                    {
                        Directory.CreateDirectory(Path.Combine(downloadFolder, folder.FolderName));
                    }

                    foreach (XmlFile file in files)
                    {
                        downloadedSize += DownloadAndCheck(file, Path.Combine(downloadFolder, file.FileName));
                        if (DownloadEachFileCompleted != null)
                        {
                            DownloadEachFileCompleted(downloadedSize);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MainModel.WriteLog("<<ERROR>> " + ex.Message);
                    if (DownloadFileError != null)
                    {
                        DownloadFileError();
                    }
                    return;
                }

                if (DownloadSoftwareCompleted != null)
                {
                    DownloadSoftwareCompleted(software);
                }
            }

            if (DownloadAllFilesCompleted != null)
            {
                DownloadAllFilesCompleted();
            }
        }

        /// <summary>
        /// Downloads one file, making its folders, and returns its size once its MD5 matches.
        /// </summary>
        private static long DownloadAndCheck(XmlFile file, string filePath)
        {
            MainModel.WriteLog("Download " + file.URL);
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(file.URL, filePath);
            }

            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(filePath))
            {
                string hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
                if (!hash.Equals(file.MD5, StringComparison.OrdinalIgnoreCase))
                {
                    throw new WebException("MD5 does not match : " + file.FileName);
                }
                return stream.Length;
            }
        }
        #endregion
    }
}
