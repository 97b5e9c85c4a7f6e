/*
 * Backs a login window. The login command reads the password straight from a PasswordBox, stores
 * the chosen region on ServerConnection, requests a token through a new AuthenticationConnector,
 * and closes the window on success. Any failure leaves the window open, keeps Token as it was, and
 * shows the error in a dialog owned by the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prisalix.UI.Helpers;
using Ookii.Dialogs.Wpf;
using PribeMex.Common.Helpers;
using PribeMex.Common.RestClient;

namespace PribeMex.Common.UI.ViewModel
{
    public class LoginViewModel
    {
        private readonly Window _window;
        internal AuthenticationConnector Authentication;

        public List<string> Regions { get; set; }
        public string SelectedRegion { get; set; }
        public string Username { get; set; }
        public RelayCommand<PasswordBox> LoginCommand { get; set; }
        public RelayCommand<Window> CancelCommand { get; set; }
        public string Token { get; private set; }

        public LoginViewModel(Window window)
        {
            _window = window;
            LoginCommand = new RelayCommand<PasswordBox>(Authenticate);
            CancelCommand = new RelayCommand<Window>(Close);
        }

        private void Close(Window window)
        {
            _window.Close();
        }

        private void Authenticate(PasswordBox passwordBox)
        {
            // The window holding the PasswordBox, wherever the layout nests it.
            var window = Window.GetWindow(passwordBox);

            try
            {
                // A missing region is raised as an ordinary exception, so it reaches the general
                // catch and is shown like any other login error.
                if (SelectedRegion == null)
                {
                    throw new Exception("Please select a region");
                }

                ServerConnection.SelectedRegion = SelectedRegion;

                // Created on each attempt, with the base address of the region chosen now.
                Authentication = new AuthenticationConnector(ServerConnection.GetSelectedRegionBaseAddress());

                Token = Authentication.GetToken(Username, passwordBox.Password);
                // Reached only when GetToken returns without throwing, so Token is always set
                // before the window closes.
                Close(window);
            }
            catch (LoginException e)
            {
                DisplayErrorMessage(e.Message);
            }
            catch (AggregateException e)
            {
                // For an AggregateException, the message comes from the innermost cause of its
                // first inner exception; with no inner exceptions, the wrapper's own message is
                // shown.
                var errorMessage =
                    e.InnerExceptions.FirstOrDefault()?.GetBaseException().Message ??
                    e.Message;

                DisplayErrorMessage(errorMessage);
            }
            catch (Exception e)
            {
                DisplayErrorMessage(e.Message);
            }
        }

        /// <summary>
        /// Shows the message in a modal task dialog with a single OK button, owned by the login
        /// window.
        /// </summary>
        private void DisplayErrorMessage(string message)
        {
            var taskDialog = new TaskDialog
            {
                WindowTitle = "Error",
                Buttons =
                {
                    new TaskDialogButton(ButtonType.Ok)
                }
            };

            taskDialog.Content = "Login Error : " + message;
            taskDialog.ShowDialog(_window);
        }
    }
}
