/*
 * Turns the deserialized series list into bindable Product items for the series picker and filters
 * them by typed text. SetProperties copies the series, sorts them by name and refills ProductList.
 * Setting FilterText installs ProductFilter on the collection's default view and refreshes it, so
 * the same ObservableCollection instance stays bound while its visible subset changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace RennoNia
{
    /// <summary>
    /// Display wrapper for one XmlSeries; Series keeps the source entry alongside the display
    /// values.
    /// </summary>
    public class Product
    {
        #region プロパティ
        public string SeriesName { get; set; }
        public string Image { get; set; }
        public XmlSeries Series { get; set; }
        #endregion

        #region コンストラクタ
        public Product()
        {
            SeriesName = "";
            Image = "";
        }

        public Product(XmlSeries source)
        {
            SetProperties(source);
        }
        #endregion

        #region メソッド
        public void SetProperties(XmlSeries source)
        {
            // Turns the two-character sequence backslash n in the XML name into a real line break,
            // so "AB\nCD" shows on two lines; the filter also searches this converted text.
            SeriesName = source.SeriesName.Replace("\\n", "\n");
            Image = source.Image;
            Series = source;
        }
        #endregion
    }

    public class ProductViewModel
    {
        #region プロパティ・メンバ変数
        public Product SelectedProduct { get; set; }
        public ObservableCollection<Product> ProductList { get; private set; }

        private string _FilterText = "";
        public string FilterText
        {
            get { return _FilterText; }
            set
            {
                _FilterText = value;
                UpdateFilter();
            }
        }
        #endregion

        #region コンストラクタ
        public ProductViewModel()
        {
            FilterText = "";
            SelectedProduct = new Product();
            ProductList = new ObservableCollection<Product>();
        }

        public ProductViewModel(XmlProductList source)
        {
            FilterText = "";
            SelectedProduct = new Product();
            ProductList = new ObservableCollection<Product>();
            SetProperties(source);
        }
        #endregion

        #region メソッド
        public void SetProperties(XmlProductList source)
        {
            List<XmlSeries> xmlSeriesList = new List<XmlSeries>();

            foreach (XmlSeries series in source.SeriesList)
            {
                xmlSeriesList.Add(series);
            }

            // String.Compare is culture-sensitive, so the order follows the current culture's
            // rules rather than raw character codes.
            xmlSeriesList.Sort(
                delegate(XmlSeries item1, XmlSeries item2)
                {
                    return String.Compare(item1.SeriesName, item2.SeriesName);
                }
            );

            // The collection is cleared and refilled rather than replaced, so the default view and
            // its filter stay attached to the same instance.
            ProductList.Clear();

            foreach (XmlSeries series in xmlSeriesList)
            {
                ProductList.Add(new Product(series));
            }
        }

        private bool ProductFilter(object sender)
        {
            // Both the filter text and the series name are upper-cased, so the match ignores case,
            // and an empty filter text matches every item.
            Product item = sender as Product;

            if (item == null)
            {
                return false;
            }

            // フィルダ文字列がseriesNameに含まれている
            if (item.SeriesName.ToUpper().Contains(FilterText.ToUpper()))
            {
                return true;
            }

            return false;
        }

        private void UpdateFilter()
        {
            var productFilteredView
                = CollectionViewSource.GetDefaultView(ProductList);

            // In the constructors FilterText is assigned before ProductList exists, so no view is
            // available then and this check skips filtering.
            if (productFilteredView != null)
            {
                productFilteredView.Filter = this.ProductFilter;
                productFilteredView.Refresh();
            }
        }
        #endregion
    }
}
