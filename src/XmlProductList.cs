/*
 * XmlSerializer mapping for the product definition XML: a ProductList root holding series, each
 * series holding products, and each product holding suffixes and installer info. List properties
 * marked XmlElement read repeated elements placed directly in the parent, with no wrapper element,
 * and each list keeps the document order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RennoNia
{
    [XmlRoot(ElementName = "ProductList")]
    public class XmlProductList
    {
        #region 個別データ
        [XmlElement(ElementName = "Version")]
        public string Version { get; set; }

        [XmlElement(ElementName = "Series")]
        public List<XmlSeries> SeriesList { get; set; }
        #endregion
    }

    public class XmlSeries
    {
        #region 個別データ
        [XmlElement(ElementName = "SeriesName")]
        public string SeriesName { get; set; }

        [XmlElement(ElementName = "Image")]
        public string Image { get; set; }

        [XmlElement(ElementName = "Product")]
        public List<XmlProduct> ProductList { get; set; }
        #endregion
    }

    public class XmlProduct
    {
        #region 個別データ
        [XmlElement(ElementName = "ProductName")]
        public string ProductName { get; set; }

        [XmlElement(ElementName = "ProductCode")]
        public string ProductCode { get; set; }

        /// <summary>
        /// Compared exactly with the upper-cased first three characters of a serial number, so only
        /// an upper-case value here can match.
        /// </summary>
        [XmlElement(ElementName = "ProductID")]
        public string ProductID { get; set; }

        [XmlElement(ElementName = "InstallerInfo")]
        public XmlInstallerInfo InstallerInfo { get; set; }

        /// <summary>
        /// Serial checking picks the last suffix whose code is not above the serial's letter, so
        /// the order of this list decides which suffix wins.
        /// </summary>
        [XmlElement(ElementName = "Suffix")]
        public List<XmlSuffix> SuffixList { get; set; }
        #endregion
    }

    public class XmlInstallerInfo
    {
        #region 個別データ
        [XmlElement(ElementName = "Connection")]
        public string Connection { get; set; }

        [XmlElement(ElementName = "ImageSrc")]
        public string ImageSrc { get; set; }
        #endregion
    }

    public class XmlSuffix
    {
        #region 個別データ
        [XmlElement(ElementName = "SuffixCode")]
        public string SuffixCode { get; set; }

        /// <summary>
        /// Boolean elements accept the XML Schema forms true, false, 1 and 0.
        /// </summary>
        [XmlElement(ElementName = "SupportOCR")]
        public bool SupportOCR { get; set; }

        [XmlElement(ElementName = "SupportPresto")]
        public bool SupportPresto { get; set; }

        [XmlElement(ElementName = "OCROption")]
        public XmlOCROption OCROption { get; set; }
        #endregion
    }

    public class XmlOCROption
    {
        #region 個別データ
        [XmlElement(ElementName = "OfficeOutput")]
        public bool OfficeOutput { get; set; }

        [XmlElement(ElementName = "MultiZoneOCR")]
        public bool MultiZoneOCR { get; set; }

        [XmlElement(ElementName = "Barcode")]
        public bool Barcode { get; set; }
        #endregion
    }
}
