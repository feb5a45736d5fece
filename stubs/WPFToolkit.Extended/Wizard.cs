/*
 * Stand-in for the Extended WPF Toolkit's Wizard and WizardPage, written from RennoNia's callers
 * only. The wizard holds WizardPage items and shows the current one under its Title and
 * Description, with Back, Next, Cancel, Finish and Help buttons (Themes/Generic.xaml).
 */
using System;
using System.Windows;
using System.Windows.Controls;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Xceed.Wpf.Toolkit
{
    public class WizardPage : ContentControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(WizardPage));
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(WizardPage));
        public static readonly DependencyProperty NextPageProperty =
            DependencyProperty.Register("NextPage", typeof(WizardPage), typeof(WizardPage));
        public static readonly DependencyProperty PreviousPageProperty =
            DependencyProperty.Register("PreviousPage", typeof(WizardPage), typeof(WizardPage));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }
        public WizardPage NextPage
        {
            get { return (WizardPage)GetValue(NextPageProperty); }
            set { SetValue(NextPageProperty, value); }
        }
        public WizardPage PreviousPage
        {
            get { return (WizardPage)GetValue(PreviousPageProperty); }
            set { SetValue(PreviousPageProperty, value); }
        }
    }

    public class Wizard : ItemsControl
    {
        static Wizard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(typeof(Wizard)));
        }

        public Wizard()
        {
            // Runs after every Loaded handler, so a page change is seen by those who listen.
            Loaded += (s, e) => Dispatcher.BeginInvoke(new Action(() =>
            {
                if (CurrentPage == null && Items.Count > 0)
                {
                    SetCurrentValue(CurrentPageProperty, Items[0]);
                }
            }));
        }

        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register("CurrentPage", typeof(WizardPage), typeof(Wizard),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((Wizard)d).RaiseEvent(new RoutedEventArgs(PageChangedEvent, d))));
        public static readonly DependencyProperty CancelButtonClosesWindowProperty = Register("CancelButtonClosesWindow", true);
        public static readonly DependencyProperty CanSelectPreviousPageProperty = Register("CanSelectPreviousPage", true);
        public static readonly DependencyProperty CanSelectNextPageProperty = Register("CanSelectNextPage", true);
        public static readonly DependencyProperty CanCancelProperty = Register("CanCancel", true);
        public static readonly DependencyProperty CanFinishProperty = Register("CanFinish", true);
        public static readonly DependencyProperty CanHelpProperty = Register("CanHelp", true);
        public static readonly DependencyProperty BackButtonContentProperty = Register("BackButtonContent", (object)"< Back");
        public static readonly DependencyProperty NextButtonContentProperty = Register("NextButtonContent", (object)"Next >");
        public static readonly DependencyProperty CancelButtonContentProperty = Register("CancelButtonContent", (object)"Cancel");
        public static readonly DependencyProperty FinishButtonContentProperty = Register("FinishButtonContent", (object)"Finish");
        public static readonly DependencyProperty HelpButtonContentProperty = Register("HelpButtonContent", (object)"Help");
        public static readonly DependencyProperty BackButtonVisibilityProperty = Register("BackButtonVisibility", Visibility.Visible);
        public static readonly DependencyProperty NextButtonVisibilityProperty = Register("NextButtonVisibility", Visibility.Visible);
        public static readonly DependencyProperty CancelButtonVisibilityProperty = Register("CancelButtonVisibility", Visibility.Visible);
        public static readonly DependencyProperty FinishButtonVisibilityProperty = Register("FinishButtonVisibility", Visibility.Visible);
        public static readonly DependencyProperty HelpButtonVisibilityProperty = Register("HelpButtonVisibility", Visibility.Visible);

        private static DependencyProperty Register<T>(string name, T defaultValue)
        {
            return DependencyProperty.Register(name, typeof(T), typeof(Wizard), new PropertyMetadata(defaultValue));
        }

        public static readonly RoutedEvent PageChangedEvent = RegisterEvent("PageChanged");
        public static readonly RoutedEvent CancelEvent = RegisterEvent("Cancel");
        public static readonly RoutedEvent FinishEvent = RegisterEvent("Finish");
        public static readonly RoutedEvent HelpEvent = RegisterEvent("Help");

        private static RoutedEvent RegisterEvent(string name)
        {
            return EventManager.RegisterRoutedEvent(name, RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Wizard));
        }

        public event RoutedEventHandler PageChanged
        {
            add { AddHandler(PageChangedEvent, value); }
            remove { RemoveHandler(PageChangedEvent, value); }
        }
        public event RoutedEventHandler Cancel
        {
            add { AddHandler(CancelEvent, value); }
            remove { RemoveHandler(CancelEvent, value); }
        }
        public event RoutedEventHandler Finish
        {
            add { AddHandler(FinishEvent, value); }
            remove { RemoveHandler(FinishEvent, value); }
        }
        public event RoutedEventHandler Help
        {
            add { AddHandler(HelpEvent, value); }
            remove { RemoveHandler(HelpEvent, value); }
        }

        public WizardPage CurrentPage
        {
            get { return (WizardPage)GetValue(CurrentPageProperty); }
            set { SetValue(CurrentPageProperty, value); }
        }
        public bool CancelButtonClosesWindow
        {
            get { return (bool)GetValue(CancelButtonClosesWindowProperty); }
            set { SetValue(CancelButtonClosesWindowProperty, value); }
        }
        public bool CanSelectPreviousPage
        {
            get { return (bool)GetValue(CanSelectPreviousPageProperty); }
            set { SetValue(CanSelectPreviousPageProperty, value); }
        }
        public bool CanSelectNextPage
        {
            get { return (bool)GetValue(CanSelectNextPageProperty); }
            set { SetValue(CanSelectNextPageProperty, value); }
        }
        public bool CanCancel
        {
            get { return (bool)GetValue(CanCancelProperty); }
            set { SetValue(CanCancelProperty, value); }
        }
        public bool CanFinish
        {
            get { return (bool)GetValue(CanFinishProperty); }
            set { SetValue(CanFinishProperty, value); }
        }
        public bool CanHelp
        {
            get { return (bool)GetValue(CanHelpProperty); }
            set { SetValue(CanHelpProperty, value); }
        }
        public object BackButtonContent
        {
            get { return GetValue(BackButtonContentProperty); }
            set { SetValue(BackButtonContentProperty, value); }
        }
        public object NextButtonContent
        {
            get { return GetValue(NextButtonContentProperty); }
            set { SetValue(NextButtonContentProperty, value); }
        }
        public object CancelButtonContent
        {
            get { return GetValue(CancelButtonContentProperty); }
            set { SetValue(CancelButtonContentProperty, value); }
        }
        public object FinishButtonContent
        {
            get { return GetValue(FinishButtonContentProperty); }
            set { SetValue(FinishButtonContentProperty, value); }
        }
        public object HelpButtonContent
        {
            get { return GetValue(HelpButtonContentProperty); }
            set { SetValue(HelpButtonContentProperty, value); }
        }
        public Visibility BackButtonVisibility
        {
            get { return (Visibility)GetValue(BackButtonVisibilityProperty); }
            set { SetValue(BackButtonVisibilityProperty, value); }
        }
        public Visibility NextButtonVisibility
        {
            get { return (Visibility)GetValue(NextButtonVisibilityProperty); }
            set { SetValue(NextButtonVisibilityProperty, value); }
        }
        public Visibility CancelButtonVisibility
        {
            get { return (Visibility)GetValue(CancelButtonVisibilityProperty); }
            set { SetValue(CancelButtonVisibilityProperty, value); }
        }
        public Visibility FinishButtonVisibility
        {
            get { return (Visibility)GetValue(FinishButtonVisibilityProperty); }
            set { SetValue(FinishButtonVisibilityProperty, value); }
        }
        public Visibility HelpButtonVisibility
        {
            get { return (Visibility)GetValue(HelpButtonVisibilityProperty); }
            set { SetValue(HelpButtonVisibilityProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Back and Next act whenever a neighbouring page exists. CanSelectPreviousPage,
            // CanSelectNextPage, CanCancel, CanFinish and CanHelp are stored but never read in
            // this stub. The toolkit's Wizard uses them to disable the matching buttons.
            OnClick("PART_BackButton", () => MoveTo(CurrentPage.PreviousPage ?? PageAt(-1)));
            OnClick("PART_NextButton", () => MoveTo(CurrentPage.NextPage ?? PageAt(1)));
            OnClick("PART_CancelButton", () =>
            {
                RaiseEvent(new RoutedEventArgs(CancelEvent, this));
                if (CancelButtonClosesWindow)
                {
                    Window.GetWindow(this).Close();
                }
            });
            OnClick("PART_FinishButton", () =>
            {
                RaiseEvent(new RoutedEventArgs(FinishEvent, this));
                Window.GetWindow(this).Close();
            });
            OnClick("PART_HelpButton", () => RaiseEvent(new RoutedEventArgs(HelpEvent, this)));
        }

        private void OnClick(string partName, Action action)
        {
            Button button = GetTemplateChild(partName) as Button;
            if (button != null)
            {
                button.Click += (s, e) => action();
            }
        }

        /// <summary>The page offset pages away from the current one in item order, or null.</summary>
        private WizardPage PageAt(int offset)
        {
            int index = Items.IndexOf(CurrentPage) + offset;
            return index >= 0 && index < Items.Count ? Items[index] as WizardPage : null;
        }

        private void MoveTo(WizardPage page)
        {
            if (page != null)
            {
                SetCurrentValue(CurrentPageProperty, page);
            }
        }
    }
}
