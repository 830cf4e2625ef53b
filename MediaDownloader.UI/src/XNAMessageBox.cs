/*
 * Shows a message box through the XNA Guide, mapping this app's icon enum to the XNA one and
 * turning the pressed button index into an OK or Cancel result for an optional callback.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Microsoft.Xna.Framework.GamerServices;

namespace MediaDownloader.UI.Controls
{
    public static class XNAMessageBox
    {
        public static void ShowAsync(String title, String text, IEnumerable<String> buttons, Int32 focusButton, XNAMessageBoxIcon icon, Action<MessageBoxResult, Object> callback = null, Object state = null)
        {
            MessageBoxIcon messageBoxIcon = MessageBoxIcon.None;
            // Adult and Question have no case, so they show no icon.
            switch (icon)
            {
                case XNAMessageBoxIcon.Alert:
                    messageBoxIcon = MessageBoxIcon.Alert;
                    break;
                case XNAMessageBoxIcon.Error:
                    messageBoxIcon = MessageBoxIcon.Error;
                    break;
                case XNAMessageBoxIcon.None:
                    messageBoxIcon = MessageBoxIcon.None;
                    break;
                case XNAMessageBoxIcon.Warning:
                    messageBoxIcon = MessageBoxIcon.Warning;
                    break;
            }

            try
            {
                // Polls every 400 ms, blocking the calling thread until any Guide UI already on
                // screen is gone.
                while (Guide.IsVisible)
                {
                    Thread.Sleep(400);
                }

                if (Guide.IsVisible)
                {
                    return;
                }

                // Text is cut to 255 characters: a 300-character message shows its first 255.
                Guide.BeginShowMessageBox(title, text.Length < 256 ? text : text.Substring(0, 255), buttons, focusButton, messageBoxIcon, asyncResult =>
                {
                    Int32? result = Guide.EndShowMessageBox(asyncResult);
                    if (callback != null)
                    {
                        // Only the first button (index 0) counts as OK; any other button, or a
                        // dismissal that returns null, gives Cancel.
                        callback(result.HasValue && result == 0 ? MessageBoxResult.OK : MessageBoxResult.Cancel, state);
                    }
                }, state);
            }
            catch (ThreadAbortException)
            {
                // Just ignore it
            }
        }
    }

    public enum XNAMessageBoxIcon
    {
        Alert,
        Error,
        None,
        Warning,
        Adult,
        Question
    }
}
