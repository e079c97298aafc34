// Stands in for the dialogs Forms' Android renderer opens for Page.DisplayAlert,
// DisplayActionSheet and DisplayPromptAsync (the MessagingCenter signals "Xamarin.SendAlert",
// "Xamarin.ShowActionSheet" and "Xamarin.SendPrompt" a page sends once it is shown). Each dialog is
// recorded; the user's answer comes from Responder, on the main thread after the asking code has
// run. With no responder (or a null answer) the user cancels: false / the Cancel button / null.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidStandIn
{
    public enum DialogKind
    {
        Alert,
        ActionSheet,
        Prompt
    }

    public sealed class Dialog
    {
        private readonly Action<object> _setResult;

        internal Dialog(DialogKind kind, Page page, Action<object> setResult)
        {
            Kind = kind;
            Page = page;
            _setResult = setResult;
        }

        public DialogKind Kind { get; }
        /// <summary>The page that asked.</summary>
        public Page Page { get; }
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public string Accept { get; internal set; }
        public string Cancel { get; internal set; }
        public string Destruction { get; internal set; }
        public IReadOnlyList<string> Buttons { get; internal set; } = Array.Empty<string>();
        public string Placeholder { get; internal set; }
        public string InitialValue { get; internal set; }
        public int MaxLength { get; internal set; }
        public Keyboard Keyboard { get; internal set; }

        public bool IsAnswered { get; private set; }
        /// <summary>What the user answered: bool for an alert, the button text (or null) for an
        /// action sheet, the text (or null) for a prompt.</summary>
        public object Answer { get; private set; }

        /// <summary>Answers an open dialog, from any thread. An alert takes a bool or the text of one
        /// of its buttons; an action sheet one of its buttons' texts; a prompt any text; null cancels.</summary>
        public void Respond(object answer)
        {
            object result = Resolve(answer);
            MainThread.Run(() =>
            {
                if (IsAnswered)
                    throw new InvalidOperationException($"The dialog \"{Title}\" is already answered.");
                IsAnswered = true;
                Answer = result;
                _setResult(result);
            });
            Dialogs.OnAnswered(this);
        }

        private object Resolve(object answer)
        {
            switch (Kind)
            {
                case DialogKind.Alert:
                    if (answer == null) return false;
                    if (answer is bool b) return Accept != null && b;
                    if ((string)answer == Accept) return true;
                    if ((string)answer == Cancel) return false;
                    break;
                case DialogKind.ActionSheet:
                    if (answer == null) return Cancel;
                    if (Buttons.Contains((string)answer) || (string)answer == Cancel || (string)answer == Destruction)
                        return answer;
                    break;
                case DialogKind.Prompt:
                    return answer == null ? null : (string)answer;
            }
            throw new ArgumentException($"\"{answer}\" is not a button of the dialog \"{Title}\".");
        }

        public override string ToString()
        {
            var buttons = new[] { Accept, Destruction }.Concat(Buttons).Append(Cancel).Where(t => t != null);
            return $"{Kind} \"{Title}\": {Message} [{string.Join(" | ", buttons)}]";
        }
    }

    public static class Dialogs
    {
        /// <summary>A responder's answer that leaves the dialog open, to be answered later with
        /// Dialog.Respond.</summary>
        public static readonly object KeepOpen = new object();

        private static readonly List<Dialog> s_all = new List<Dialog>();
        // MessagingCenter holds its subscribers weakly: this static field keeps ours alive.
        private static readonly object s_owner = new object();
        private static bool s_listening;

        /// <summary>Plays the user: gets each dialog and returns the answer (see Dialog.Respond), or
        /// KeepOpen. Null (the default) cancels every dialog.</summary>
        public static Func<Dialog, object> Responder { get; set; }

        public static IReadOnlyList<Dialog> All
        {
            get { lock (s_all) return s_all.ToArray(); }
        }

        public static IReadOnlyList<Dialog> Open
        {
            get { lock (s_all) return s_all.Where(d => !d.IsAnswered).ToArray(); }
        }

        public static event Action<Dialog> Shown;

        public static event Action<Dialog> Answered;

        /// <summary>Forgets the recorded dialogs.</summary>
        public static void Clear()
        {
            lock (s_all)
                s_all.Clear();
        }

        internal static void OnAnswered(Dialog dialog) => Answered?.Invoke(dialog);

        internal static void Listen()
        {
            if (s_listening)
                return;
            s_listening = true;
            var owner = s_owner;
            MessagingCenter.Subscribe<Page, AlertArguments>(owner, Page.AlertSignalName, (page, a) =>
                Show(new Dialog(DialogKind.Alert, page, r => a.SetResult((bool)r))
                {
                    Title = a.Title, Message = a.Message, Accept = a.Accept, Cancel = a.Cancel
                }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(owner, Page.ActionSheetSignalName, (page, a) =>
                Show(new Dialog(DialogKind.ActionSheet, page, r => a.SetResult((string)r))
                {
                    Title = a.Title, Cancel = a.Cancel, Destruction = a.Destruction,
                    Buttons = (a.Buttons ?? Enumerable.Empty<string>()).ToArray()
                }));
            MessagingCenter.Subscribe<Page, PromptArguments>(owner, Page.PromptSignalName, (page, a) =>
                Show(new Dialog(DialogKind.Prompt, page, r => a.SetResult((string)r))
                {
                    Title = a.Title, Message = a.Message, Accept = a.Accept, Cancel = a.Cancel,
                    Placeholder = a.Placeholder, InitialValue = a.InitialValue, MaxLength = a.MaxLength,
                    Keyboard = a.Keyboard
                }));
        }

        private static void Show(Dialog dialog)
        {
            lock (s_all)
                s_all.Add(dialog);
            Shown?.Invoke(dialog);
            MainThread.Post(() =>
            {
                try
                {
                    var responder = Responder;
                    object answer = responder == null ? null : responder(dialog);
                    if (answer != KeepOpen && !dialog.IsAnswered)
                        dialog.Respond(answer);
                }
                catch
                {
                    // A responder that fails (or answers with no button of the dialog) cancels it.
                    if (!dialog.IsAnswered)
                        dialog.Respond(null);
                    throw;
                }
            });
        }
    }
}
