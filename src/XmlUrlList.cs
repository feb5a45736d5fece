/*
 * Maps the URL list XML, a URLList root of software entries that each carry their files, folders,
 * size and setup file, and looks entries up by code. Both indexers scan SoftwareList in document
 * order and return the first match, or null when nothing matches. The single-source
 * Software.SetProperties overload turns that null into a hidden entry.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RennoNia
{
    /// <summary>
    /// 製品一式のURL定義クラス
    /// </summary>
    [XmlRoot(ElementName = "URLList")]
    public class XmlUrlList
    {
        #region プロパティ
        [XmlElement(ElementName = "Version")]
        public string Version { get; set; }

        [XmlElement(ElementName = "Software")]
        public List<XmlSoftware> SoftwareList { get; set; }

        #endregion

        #region メソッド
        /// <summary>
        /// ソフトウェアコードから
        /// XmlSoftware を検索して返す
        /// </summary>
        public XmlSoftware this[string softwareCode]
        {
            // ProductCode is ignored here, so when several entries share a software code, the
            // first one in the XML wins whatever product it is tagged with.
            get
            {
                foreach (var item in SoftwareList)
                {
                    if (item.SoftwareCode == softwareCode)
                    {
                        return item;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// ソフトウェアコードと製品コードから
        /// XmlSoftware を検索して返す
        /// </summary>
        public XmlSoftware this[string softwareCode, string productCode]
        {
            get
            {
                foreach (var item in SoftwareList)
                {
                    // Both codes must be exactly equal. An entry with no ProductCode element holds
                    // null and never matches a given product code.
                    if (item.SoftwareCode == softwareCode && item.ProductCode == productCode)
                    {
                        return item;
                    }
                }

                return null;
            }
        }
        #endregion
    }

    /// <summary>
    /// URL情報
    /// </summary>
    public class XmlSoftware
    {
        #region プロパティ
        [XmlElement(ElementName = "SoftwareCode")]
        public string SoftwareCode { get; set; }

        [XmlElement(ElementName = "ProductCode")]
        public string ProductCode { get; set; }

        [XmlElement(ElementName = "Version")]
        public string Version { get; set; }

        [XmlElement(ElementName = "SetupFile")]
        public string SetupFile { get; set; }

        /// <summary>
        /// Kept as text and parsed to a number only when a Software entry is filled.
        /// </summary>
        [XmlElement(ElementName = "Size")]
        public string Size { get; set; }

        [XmlElement(ElementName = "File")]
        public List<XmlFile> FileList { get; set; }

        [XmlElement(ElementName = "Folder")]
        public List<XmlFolder> FolderList { get; set; }

        #endregion
    }

    /// <summary>
    /// 各ファイルクラス
    /// </summary>
    public class XmlFile
    {
        #region プロパティ
        /// <summary>
        /// The property is named FileName but reads the FilePath element.
        /// </summary>
        [XmlElement(ElementName = "FilePath")]
        public string FileName { get; set; }

        [XmlElement(ElementName = "URL")]
        public string URL { get; set; }

        [XmlElement(ElementName = "MD5")]
        public string MD5 { get; set; }

        #endregion
    }

    /// <summary>
    /// 各フォルダクラス
    /// </summary>
    public class XmlFolder
    {
        #region プロパティ
        [XmlElement(ElementName = "FolderName")]
        public string FolderName { get; set; }
        #endregion
    }
}
