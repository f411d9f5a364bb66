/*
 * Dialog showing one application's last update result, with its version, short message and long
 * description, plus buttons to copy that text, open the application's support URL, or close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Forms;


namespace QBWebConnector
{
  /// <summary>
  /// Interaction logic for ShowLastResult.xaml
  /// </summary>
  public partial class ShowLastResult : Window
  {
    public String AppName; 
    public String AppSupportURL;
    

    public ShowLastResult()
    {
      InitializeComponent();

			Icon = BitmapFrame.Create(new Uri("pack://application:,,,/QBWebConnector;component//$this.Icon.ico"));
    }

    /// <summary>
    /// Call before the buttons are used, since they read the stored name and URL; a null or empty
    /// version is shown as "Not provided by service".
    /// </summary>
    public void set_lastResultWindow(string appversion, string appname, string appSupportURL, string slr, string llr)
    {
      lblHeader.Content += "'" + appname.ToString() + "'";
      // store the application name so that it can be accessed for copying to clippaboard.
      AppName = appname.ToString();

      // store the support url so that it can be accessed for launching browser.
      AppSupportURL = appSupportURL.ToString();

      if (appversion == null || appversion.Length <= 0) appversion = "Not provided by service";

      txtBxLastResult.Text = "Version:\r\n" + appversion + "\r\n\r\nMessage:\r\n" + slr + "\r\n\r\nDescription:\r\n" + llr;
    }

    private void btnCopyToClipboard_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // The true argument keeps the text on the clipboard after the program exits; clipboard
        // failures are ignored.
        System.Windows.Forms.Clipboard.SetDataObject(this.txtBxLastResult.Text, true);
      }
      catch (Exception)
      {
        
      }
      
    }

    private void btnContactApplicationSupport_Click(object sender, RoutedEventArgs e)
    {
      // A blank or whitespace-only URL shows a message instead of launching a browser.
      if (AppSupportURL.Trim().Equals("")) {
        System.Windows.MessageBox.Show("No support url available at this time");
        return;
      }
      URLHandler.LaunchBrowser(AppSupportURL);
    }

    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }
  }
}
