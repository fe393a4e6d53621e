/*
 * Lists the certificates installed on this computer (CertificationCenter.InstalledCertificates):
 * owner, company and whether each has expired. Theme and culture changes redraw it while it is
 * open, and closeEvent tells the settings page that opened it when it has closed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DaldeLor;
using DaldeLor.CertificationCenter;
using DaldeLor.Help;
using DaldeLor.Logic;

namespace ELTETO
{
    /// <summary>
    /// Interaction logic for CertificatesWindow.xaml
    /// </summary>
    public partial class CertificatesWindow : Window
    {
        public event CertificatesWindowDidClose closeEvent = null;

        public CertificatesWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DSPCultures.GetInstance().cultureChangeEvent += CertificatesWindow_cultureChangeEvent;
            ThemeMonitor.GetInstance().changeEvent += CertificatesWindow_changeEvent;

            updateTheme();
            updateLabels();
        }

        /// <summary>
        /// Drops the subscriptions, then lets the opener clear its reference.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            DSPCultures.GetInstance().cultureChangeEvent -= CertificatesWindow_cultureChangeEvent;
            ThemeMonitor.GetInstance().changeEvent -= CertificatesWindow_changeEvent;

            if (closeEvent != null)
                closeEvent();
        }

        private void CertificatesWindow_changeEvent()
        {
            updateTheme();
        }

        private void CertificatesWindow_cultureChangeEvent()
        {
            updateLabels();
        }

        private void updateTheme()
        {
            Color fontColor = ThemeMonitor.GetInstance().CurrentTheme == Theme.Day ? Constants.kEltarenColorFontDay : Constants.kEltarenColorFontNight;
            titleTextBlock.Foreground = new SolidColorBrush(fontColor);
            backgroundImage.Source = new BitmapImage(new Uri("/Resources/background" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));
        }

        /// <summary>
        /// Rebuilds the titles and the rows, whose expired column is localized text.
        /// </summary>
        private void updateLabels()
        {
            Title = DSPDevice.GetDeviceName() + " - " + LocalizerStrings.LocalizeString("Certificates", "Certificates");
            titleTextBlock.Text = LocalizerStrings.LocalizeString("Installed certificates", "Certificates window title");
            ownerColumn.Header = LocalizerStrings.LocalizeString("Owner", "Certificate owner column");
            companyColumn.Header = LocalizerStrings.LocalizeString("Company", "Certificate company column");
            expiredColumn.Header = LocalizerStrings.LocalizeString("Expired", "Expired");

            string yes = LocalizerStrings.LocalizeString("Yes", "Certificate expired");
            string no = LocalizerStrings.LocalizeString("No", "Certificate not expired");
            certificatesListView.ItemsSource = CertificationCenter.GetInstace().InstalledCertificates.Cast<Certificate>()
                .Select(certificate => new { certificate.Owner, certificate.Company, Expired = certificate.IsExpired() ? yes : no }).ToList();
        }
    }
}
