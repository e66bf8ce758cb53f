/*
 * Shows the program's message dialogs, either modal or non-modal. Each Show… wrapper reads a text
 * from the application resources, fills any {0}/{1} placeholders and calls Show with a button set
 * and an icon kind. Show puts the text, icon and buttons into the window and then displays it. A
 * clicked button stores its MessageBoxResult in the dialog only when the dialog is modal.
 * ShowError, and every wrapper that goes through it, sets the static PendingShutdown flag and
 * shuts the application down after the dialog, and from then on every Show call on any instance
 * returns without displaying anything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DorroVan.Converters;

namespace DorroVan
{
    [SuppressMessage("Maintainability", "CA1812:Rimuovere classi interne non utilizzate", Justification = "<In sospeso>")]
    public partial class CustomMessageBox : Window
    {
        // When shutdown is requested discard all the pending alerts
        public static bool PendingShutdown { get; set; } = false;
        /// <summary>
        /// Stays MessageBoxResult.None, the enum's default, unless a button of a modal dialog sets
        /// it. Non-modal dialogs and dialogs skipped during shutdown return this value.
        /// </summary>
        protected MessageBoxResult Result { get; set; }
        /// <summary>
        /// Decides between ShowDialog and Show, and whether the buttons may set DialogResult, which
        /// WPF allows only on a window opened with ShowDialog.
        /// </summary>
        protected Boolean Modal { get; set; } = true;

        // MessageBox-like constructor (pass MessageBoxResult as dialog result)
        internal CustomMessageBox(Window owner = null, bool modal = true)
        {
            // Builds the XAML elements (MessageText, IconImage, ButtonPanel), which Show fills
            // later.
            InitializeComponent();
            // A null owner leaves the window unowned, and Show then skips activating an owner.
            this.Owner = owner;
            this.Modal = modal;
        }
        #region BUTTONS

        /// <summary>
        /// Each nested button class sets its caption, width and spacing and the shared Button
        /// style, and on click records its result (modal only) before closing the dialog. The four
        /// classes differ only in caption and result.
        /// </summary>
        internal class ButtonOk : Button
        {
            internal ButtonOk(CustomMessageBox dialog)
            {
                Content = "OK";
                Width = 80;
                Margin = new Thickness(5);
                Padding = new Thickness(5);
                // Applies the Button style registered in the application resources under the
                // Button type key, if one exists, so these code-built buttons share it.
                if (Application.Current.Resources.Contains(typeof(Button)))
                {
                    Style = (Style)Application.Current.Resources[typeof(Button)];
                }
                Click += (s, e) =>
                {
                    // Setting DialogResult throws on a window not opened with ShowDialog, hence
                    // the guard. A non-modal dialog keeps Result at None and the button only
                    // closes the window.
                    if (dialog.Modal)
                    {
                        dialog.Result = MessageBoxResult.OK;
                        // Setting DialogResult on a dialog also closes it and ends ShowDialog, so
                        // control returns to Show.
                        dialog.DialogResult = true;
                    }
                    dialog.Close();
                };
            }
        }

        /// <summary>
        /// Same pattern as ButtonOk, recording MessageBoxResult.Cancel.
        /// </summary>
        internal class ButtonCancel : Button
        {
            internal ButtonCancel(CustomMessageBox dialog)
            {
                Content = "Cancel";
                Width = 80;
                Margin = new Thickness(5);
                Padding = new Thickness(5);
                if (Application.Current.Resources.Contains(typeof(Button)))
                {
                    Style = (Style)Application.Current.Resources[typeof(Button)];
                }
                Click += (s, e) => {
                    if (dialog.Modal)
                    {
                        dialog.Result = MessageBoxResult.Cancel;
                        dialog.DialogResult = true;
                    }
                    dialog.Close();
                };
            }
        }

        /// <summary>
        /// Same pattern as ButtonOk, recording MessageBoxResult.Yes.
        /// </summary>
        internal class ButtonYes : Button
        {
            internal ButtonYes(CustomMessageBox dialog)
            {
                Content = "Yes";
                Width = 80;
                Margin = new Thickness(5);
                Padding = new Thickness(5);
                if (Application.Current.Resources.Contains(typeof(Button)))
                {
                    Style = (Style)Application.Current.Resources[typeof(Button)];
                }
                Click += (s, e) =>  {
                    if (dialog.Modal)
                    {
                        dialog.Result = MessageBoxResult.Yes;
                        dialog.DialogResult = true;
                    }
                    dialog.Close();
                };
            }
        }

        /// <summary>
        /// Same pattern as ButtonOk, recording MessageBoxResult.No.
        /// </summary>
        internal class ButtonNo : Button
        {
            internal ButtonNo(CustomMessageBox dialog)
            {
                Content = "No";
                Width = 80;
                Margin = new Thickness(5);
                Padding = new Thickness(5);
                if (Application.Current.Resources.Contains(typeof(Button)))
                {
                    Style = (Style)Application.Current.Resources[typeof(Button)];
                }
                Click += (s, e) => {
                    if (dialog.Modal)
                    {
                        dialog.Result = MessageBoxResult.No;
                        dialog.DialogResult = true;
                    }
                    dialog.Close();
                };
            }
        }
        #endregion

        /// <summary>
        /// Maps the standard MessageBoxButton set to buttons in left-to-right order; for example,
        /// YesNoCancel gives Yes, No, Cancel. Any value outside the four cases adds no button. The
        /// buttons are appended to ButtonPanel, and its earlier children are kept.
        /// </summary>
        private void SetButtons(MessageBoxButton btn)
        {
            List<Button> buttons = new List<Button>();

            switch (btn)
            {
                case MessageBoxButton.OK:
                    buttons.Add(new ButtonOk(this));
                    break;
                case MessageBoxButton.OKCancel:
                    buttons.Add(new ButtonOk(this));
                    buttons.Add(new ButtonCancel(this));
                    break;
                case MessageBoxButton.YesNo:
                    buttons.Add(new ButtonYes(this));
                    buttons.Add(new ButtonNo(this));
                    break;
                case MessageBoxButton.YesNoCancel:
                    buttons.Add(new ButtonYes(this));
                    buttons.Add(new ButtonNo(this));
                    buttons.Add(new ButtonCancel(this));
                    break;
            }

            foreach (var button in buttons)
                ButtonPanel.Children.Add(button);
        }

        /// <summary>
        /// Hand (also named Error), Exclamation (Warning) and Question get an image path under
        /// Resources. Asterisk (Information) and every other value get an empty path, so nothing is
        /// loaded and IconImage keeps whatever source and visibility the XAML gave it.
        /// </summary>
        private void SetImage(MessageBoxImage image)
        {
            string url;
            switch (image)
            {
                case MessageBoxImage.Hand:
                    url = "Resources/fup_error.png";
                    break;
                case MessageBoxImage.Asterisk:
                    url = "";
                    break;
                case MessageBoxImage.Exclamation:
                    url = "Resources/status_error.png";
                    break;
                case MessageBoxImage.Question:
                    url = "Resources/status_unknown.png"; 
                    break;
                default:
                    url = "";
                    break;
            }
            if (string.IsNullOrEmpty(url) == false)
            {
                IconImage.Source = new BitmapImage(new Uri(url, UriKind.RelativeOrAbsolute));
                IconImage.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns the button the user chose in a modal dialog. A non-modal dialog returns as soon
        /// as the window appears, still with None.
        /// </summary>
        protected MessageBoxResult Show(string text, MessageBoxButton btn, MessageBoxImage image, bool shutdown = false)
        {
            // Once a shutdown dialog has started, every later alert is dropped and returns this
            // instance's Result, which is None unless a button already set it.
            if (PendingShutdown == true)
            {
                return Result;
            }
            // The flag is raised before the dialog opens, so alerts requested while this one is
            // still open are discarded too.
            if (shutdown == true)
            {
                PendingShutdown = true;               
            }

            MessageText.Text = text;
            SetImage(image);
            SetButtons(btn);
            // Activates the owner first, bringing the application window forward together with the
            // dialog it owns.
            Owner?.Activate();
            if (Modal == true)
            {
                this.ShowDialog();
            }
            else
            {
                this.Show();
            }
            // For a modal dialog this runs after the user dismisses it. For a non-modal one it
            // runs right after the window is shown.
            if (shutdown == true)
            {
                // Null-conditional because Application.Current is null when no WPF Application
                // exists.
                Application.Current?.Shutdown();
            }
            return Result;
        }

        /// <summary>
        /// The only caller that passes shutdown true. The result is an OK-only error dialog, after
        /// which the application closes and further alerts are suppressed.
        /// </summary>
        internal MessageBoxResult ShowError(string message)
        {
            return Show(message, MessageBoxButton.OK, MessageBoxImage.Hand, true);
        }

        /// <summary>
        /// Builds one line per entry as "- count x key" followed by Environment.NewLine; for
        /// example, {"A": 2} gives "- 2 x A". An empty map gives an empty string, and a null map
        /// throws at Keys.
        /// </summary>
        private string ToString(Dictionary<String, int> selectionMap)
        {
            string result = String.Empty;
            foreach (var key in selectionMap.Keys)
            {
                result += "- " + selectionMap[key].ToString() + " x " + key + Environment.NewLine;
            }
            return result;
        }

        internal MessageBoxResult ShowProcessConflict(string processName)
        {
            // The resource text holds a literal {0} that plain string Replace fills, not
            // string.Format, so any other braces in the text stay as they are.
            string message = (string)Application.Current.Resources["ProcessConflict"];
            message=message.Replace("{0}", processName);
            return Show(message, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
        }

        internal MessageBoxResult ShowFirewallAlert()
        {
            string message = (string)Application.Current.Resources["FirewallAlert"];
            return Show(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        internal MessageBoxResult ShowVersionInfo(string toolVersion, string uptkVersion)
        {
            // {0} takes the tool version and {1} the second version string.
            string message = (string)Application.Current.Resources["VersionInfo"];
            message = message.Replace("{0}", toolVersion);
            message = message.Replace("{1}", uptkVersion);
            return Show(message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        internal MessageBoxResult ShowNetworkUnavailable()
        {
            // The numbered network errors go through ShowError, so the application shuts down once
            // OK is pressed.
            return ShowError((string)Application.Current.Resources["VK_Error101"]);
        }

        internal MessageBoxResult ShowNetworkDisconnected()
        {
            return ShowError((string)Application.Current.Resources["VK_Error102"]);
        }

        internal MessageBoxResult ShowUPTKSocketBusy()
        {
            return ShowError((string)Application.Current.Resources["VK_Error103"]);
        }

        /// <summary>
        /// Unlike its neighbours, the subnet warning calls Show directly and does not request
        /// shutdown.
        /// </summary>
        internal MessageBoxResult ShowSubnetCheckWarning()
        {
            string message = (string)Application.Current.Resources["VK_Error104"];
            return Show(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        internal MessageBoxResult ShowSubnetCheckError()
        {
            return ShowError((string)Application.Current.Resources["VK_Error105"]);
        }

        internal MessageBoxResult ShowGuiModeMessage(MainWindow.eGuiMode guiMode)
        {
            // Undefined and disabled modes are errors that end the application, while passive,
            // active and full modes only inform. Any other value shows nothing and returns Result.
            switch(guiMode)
            {
                case MainWindow.eGuiMode.UNDEFINED_MODE:
                {
                    return ShowError((string)Application.Current.Resources["UndefinedModeMessage"]);
                }

                case MainWindow.eGuiMode.DISABLED_MODE:
                {
                    return ShowError((string)Application.Current.Resources["DisabledModeMessage"]);
                }

                case MainWindow.eGuiMode.PASSIVE_MODE:
                {
                    string message = (string)Application.Current.Resources["PassiveModeMessage"];
                    return Show(message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                case MainWindow.eGuiMode.ACTIVE_MODE:
                {
                    string message = (string)Application.Current.Resources["ActiveModeMessage"];
                    return Show(message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                case MainWindow.eGuiMode.FULL_MODE:
                {
                    string message = (string)Application.Current.Resources["FullModeMessage"];
                    return Show(message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            return Result;
        }


        internal MessageBoxResult ShowGuiModeSwitchFailed(MainWindow.eGuiMode targetGuiMode, MainWindow.eGuiMode newMode)
        {
            string message = "";
            // A passive target has its own fixed text. Any other target is named in the text
            // through GuiModeStringConverter, called directly with no parameter or culture.
            if (targetGuiMode == MainWindow.eGuiMode.PASSIVE_MODE)
            {
                message = (string)Application.Current.Resources["SwitchToPassiveModeFailed"];
            }
            else
            {
                message = (string)Application.Current.Resources["GuiModeSwitchFailed"];
                GuiModeStringConverter converter = new GuiModeStringConverter();
                string targetModeStr= (string)converter.Convert(targetGuiMode, typeof(string), null, null);
                message = message.Replace("{0}", targetModeStr);
            }
            return Show(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        internal MessageBoxResult ShowInvalidMupFile()
        {
            string message = (string)Application.Current.Resources["InvalidMupFile"];
            return Show(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        internal MessageBoxResult ShowImportNotAllowed()
        {
            string message = (string)Application.Current.Resources["ImportNotAllowed"];
            return Show(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        internal MessageBoxResult ShowConfirmMupDownload()
        {
            string message = (string)Application.Current.Resources["ConfirmMupDownload"];
            return Show(message, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }
        internal MessageBoxResult ShowMupDownloadFailed()
        {
            string message = (string)Application.Current.Resources["MupDownloadFailed"];
            return Show(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
        internal MessageBoxResult ShowMupProcessingFailed(string error)
        {
            string message = (string)Application.Current.Resources["MupProcessingFailed"];
            message=message.Replace("{0}", error);
            return Show(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        internal MessageBoxResult ShowConfirmUpdate(Dictionary<String, int> selectionMap=null)
        {
            string message;
            // A null map selects the whole-plant confirmation. Otherwise the text lists each
            // selected item with its count via ToString.
            if (selectionMap == null)
            {
                message = (string)Application.Current.Resources["ConfirmPlantUpdate"];
            }
            else
            {
                message = (string)Application.Current.Resources["ConfirmDeviceUpdate"];
                message = message.Replace("{0}", ToString(selectionMap));
            }
            return Show(message, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        internal MessageBoxResult ShowMissingFupAlert(bool anyUpdatableDevice)
        {
            // Both branches show a warning with OK; only the resource text depends on whether any
            // device can still be updated.
            if (anyUpdatableDevice == true)
            {
                string message = (string)Application.Current.Resources["MissingFupAlert_CanUpdate"];
                return Show(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                string message = (string)Application.Current.Resources["MissingFupAlert_NoUpdate"];
                return Show(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        internal MessageBoxResult ShowPlantAlreadyUpdated()
        {
            string message = (string)Application.Current.Resources["PlantAlreadyUpdated"];
            return Show(message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        internal MessageBoxResult ShowClearWarningAlert()
        {
            string message = (string)Application.Current.Resources["ClearWarningAlert"];
            return Show(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        internal MessageBoxResult ShowConfirmFlexOptions(Dictionary<String, int> selectionMap)
        {
            string message = (string)Application.Current.Resources["ConfirmFlexOptions"];
            // This variant has no null fallback, so the map is passed straight to ToString.
            message = message.Replace("{0}", ToString(selectionMap));
            return Show(message, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        internal MessageBoxResult ShowConfirmStopAutomation()
        {
            string message =  (string)Application.Current.Resources["ConfirmStopAutomation"];
            return Show(message, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        internal MessageBoxResult ShowAlertFromIdle()
        {
            string message = (string)Application.Current.Resources["AlertFromIdle"];
            return Show(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        internal MessageBoxResult ShowAlertFromUpdate()
        {
            string message = (string)Application.Current.Resources["AlertFromUpdate"];
            return Show(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        internal MessageBoxResult ShowAlertFromSetFlex()
        {
            string message = (string)Application.Current.Resources["AlertFromSetFlex"];
            return Show(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        internal MessageBoxResult ShowAlertFromClearWarning()
        {
            string message = (string)Application.Current.Resources["AlertFromClearWarning"];
            return Show(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
        internal MessageBoxResult ShowFtpDownloadWarning()
        {
            string message = (string)Application.Current.Resources["FtpDownloadWarning"];
            return Show(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        internal MessageBoxResult ShowRemoteMacNotFound()
        {
            string message = (string)Application.Current.Resources["RemoteMacNotFound"];
            return Show(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }
}
