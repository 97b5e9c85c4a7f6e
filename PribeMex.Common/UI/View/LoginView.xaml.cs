/*
 * Code-behind for the login window: it attaches the window to a native owner handle, loads the
 * logo and help images from embedded resources, shows each placeholder hint only while its input
 * box is empty, and opens clicked hyperlinks in a new process.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Navigation;
using PribeMex.Common.Helpers;

namespace PribeMex.Common.UI.View;

public partial class LoginView
{
    public LoginView(IntPtr owner)
    {
        // Giving the WPF window a native owner keeps it in front of that host window.
        var interop = new WindowInteropHelper(this) { Owner = owner};
        InitializeComponent();
        LogoImage.Source = ImageHelper.PngImageSource(".Resources.DeepSpace Transparent Background.png");
        HelpImage.Source = ImageHelper.PngImageSource(".Resources.help.png");
    }

    private void PasswordChanged(object sender, RoutedEventArgs args)
    {
        var box = (PasswordBox) sender;
        if (box is { Password.Length: > 0 })
        {
            PasswordHintTb.Visibility = Visibility.Collapsed;
        }
        else
        {
            PasswordHintTb.Visibility = Visibility.Visible;
        }
    }

    private void UsernameChanged(object sender, RoutedEventArgs args)
    {
        var box = (TextBox)sender;
        if (box!=null && box.Text.Length>0)
        {
            UsernameHintTb.Visibility = Visibility.Collapsed;
        }
        else
        {
            UsernameHintTb.Visibility = Visibility.Visible;
        }
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
        e.Handled = true;
    }
}
