// Stands in for Acr.UserDialogs (7.x): dialogs have no screen here, so each prints what it shows and records it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
        None
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
    }

    public interface IUserDialogs
    {
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        Task AlertAsync(string message, string title = null, string okText = null);
        Task<bool> ConfirmAsync(ConfirmConfig config);
    }

    public static class UserDialogs
    {
        static readonly object gate = new object();
        static readonly List<string> shown = new List<string>();

        public static IUserDialogs Instance { get; } = new ConsoleUserDialogs();

        // Android passes its Activity; this stand-in cannot see Android types, so it takes an object and needs nothing from it.
        public static void Init(object activity)
        {
        }

        // The messages of the alerts and confirms shown so far, in order.
        public static IReadOnlyList<string> Shown
        {
            get { lock (gate) { return shown.ToArray(); } }
        }

        // Whether the loading overlay is showing.
        public static bool IsLoading { get; private set; }

        // What the user answers to a confirm (true = OK); false unless a test or the example sets it.
        public static bool ConfirmAnswer { get; set; }

        class ConsoleUserDialogs : IUserDialogs
        {
            public void ShowLoading(string title = null, MaskType? maskType = null)
            {
                IsLoading = true;
                Console.WriteLine("[loading] " + title);
            }

            public void HideLoading()
            {
                if (IsLoading)
                {
                    IsLoading = false;
                    Console.WriteLine("[loading hidden]");
                }
            }

            public Task AlertAsync(string message, string title = null, string okText = null)
            {
                Record("[alert] " + (title == null ? "" : title + ": ") + message + " [" + (okText ?? "OK") + "]", message);
                return Task.CompletedTask;
            }

            public Task<bool> ConfirmAsync(ConfirmConfig config)
            {
                bool answer = ConfirmAnswer;
                Record("[confirm] " + (config.Title == null ? "" : config.Title + ": ") + config.Message
                    + " [" + config.OkText + " / " + config.CancelText + "] -> " + (answer ? config.OkText : config.CancelText), config.Message);
                return Task.FromResult(answer);
            }

            static void Record(string line, string message)
            {
                Console.WriteLine(line);
                lock (gate)
                {
                    shown.Add(message);
                }
            }
        }
    }
}
