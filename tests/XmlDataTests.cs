using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Xunit;

namespace RennoNia.Tests
{
    public class XmlDataTests
    {
        /// <summary>
        /// Runs MainModel.DownloadXmlData and names the event it ends with.
        /// </summary>
        private static string DownloadXmlData()
        {
            // TrySetResult lets only the first event that fires decide the outcome. Any later
            // event is ignored instead of throwing.
            var outcome = new TaskCompletionSource<string>();
            Action completed = () => outcome.TrySetResult("Completed");
            Action error = () => outcome.TrySetResult("Error");
            Action needUpdate = () => outcome.TrySetResult("NeedUpdate");
            MainModel.DownloadXmlCompleted += completed;
            MainModel.DownloadXmlError += error;
            MainModel.DownloadXmlNeedUpdate += needUpdate;
            try
            {
                MainModel.DownloadXmlData();
                // If no event arrives within 60 seconds, the assertion fails with this message.
                // The finally block still unsubscribes.
                Assert.True(outcome.Task.Wait(TimeSpan.FromSeconds(60)), "no XML event");
                return outcome.Task.Result;
            }
            finally
            {
                // The events are static, so handlers left attached would pile up across tests and
                // fire into finished completion sources.
                MainModel.DownloadXmlCompleted -= completed;
                MainModel.DownloadXmlError -= error;
                MainModel.DownloadXmlNeedUpdate -= needUpdate;
            }
        }

        [Fact]
        public void DownloadXmlData_ReadsBothServedLists()
        {
            // The server is disposed before the asserts below. They read lists that MainModel
            // already holds, not the server.
            using (new StandInServer(Repo.Server))
            {
                Assert.Equal("Completed", DownloadXmlData());
            }

            // The series names must come back in exactly this order.
            Assert.Equal(new[] { "LV-7000 SERIES", "LV OPTION CD" }, MainModel.XmlProductList.SeriesList.Select(s => s.SeriesName));
            Assert.Equal("SS094", MainModel.XmlUrlList["Root", "SS094"].ProductCode);
            // Looked up by "Root" alone, the entry has no product code. Looked up by "Root" and
            // "SS094", it carries SS094.
            Assert.Null(MainModel.XmlUrlList["Root"].ProductCode);
        }

        /// <summary>
        /// A list given as null is the served one.
        /// </summary>
        [Theory]
        [InlineData("<URLList><Version>2.0</Version></URLList>", null, "NeedUpdate")]
        [InlineData("<URLList>", null, "Error")]
        [InlineData(null, "<ProductList>", "Error")]
        public void DownloadXmlData_NewerOrMalformedList_AsksForAnUpdateOrRaisesTheError(string urlList, string productList, string expected)
        {
            string folder = Repo.NewTempFolder();
            Directory.CreateDirectory(Path.Combine(folder, "xml"));
            File.WriteAllText(Path.Combine(folder, "xml", "XmlUrlList.xml"), urlList ?? File.ReadAllText(Path.Combine(Repo.Server, "xml", "XmlUrlList.xml")));
            File.WriteAllText(Path.Combine(folder, "xml", "XmlProductList.xml"), productList ?? File.ReadAllText(Path.Combine(Repo.Server, "xml", "XmlProductList.xml")));

            // A list declaring version 2.0 is expected to end in NeedUpdate. A list cut off after
            // its opening tag is expected to end in Error, whichever of the two lists it is.
            using (new StandInServer(folder))
            {
                Assert.Equal(expected, DownloadXmlData());
            }
            Directory.Delete(folder, true);
        }

        [Theory]
        [InlineData("http://127.0.0.1:{0}")]
        [InlineData("not a URL")]
        public void DownloadXmlData_NoServerOrAnInvalidUrl_RaisesTheError(string serverUrl)
        {
            // The first case targets a free port with nothing listening on it. "not a URL" has no
            // placeholder, so string.Format returns it unchanged.
            StandInServer.PointProgramAt(string.Format(serverUrl, StandInServer.FreePort()));

            Assert.Equal("Error", DownloadXmlData());
        }

        /// <summary>
        /// The series of the served product list that holds the product of this code.
        /// </summary>
        internal static XmlSeries ServedSeries(string productCode)
        {
            // The file is read and deserialized directly, so the serial-number tests need neither
            // a server nor MainModel.
            using (var file = File.OpenRead(Path.Combine(Repo.Server, "xml", "XmlProductList.xml")))
            {
                var list = (XmlProductList)new XmlSerializer(typeof(XmlProductList)).Deserialize(file);
                // Single throws unless exactly one series holds a product with this code.
                return list.SeriesList.Single(s => s.ProductList.Any(p => p.ProductCode == productCode));
            }
        }

        [Fact]
        public void SerialNumber_GivesTheProductAndTheLastSuffixNotAboveItsLetter()
        {
            XmlSeries series = ServedSeries("SS001");

            XmlProduct product;
            XmlSuffix suffix;
            // The serial is lowercase and is still expected to verify, giving product SS001 and
            // suffix D.
            Assert.True(SerialNumber.Verify("lva01xe1234", series, out product, out suffix));

            Assert.Equal("SS001", product.ProductCode);
            Assert.Equal("D", suffix.SuffixCode);
        }

        [Theory]
        [InlineData("LVA01XE123")]
        [InlineData("LVA01XE1000")]
        [InlineData("LVZ01XE1234")]
        [InlineData("LVA01XA1234")]
        public void SerialNumber_RejectsFormatLastGroupUnknownProductAndLowLetter(string serial)
        {
            XmlSeries series = ServedSeries("SS001");

            XmlProduct product;
            XmlSuffix suffix;
            Assert.False(SerialNumber.Verify(serial, series, out product, out suffix));
            Assert.Null(product);
            Assert.Null(suffix);
        }
    }
}
