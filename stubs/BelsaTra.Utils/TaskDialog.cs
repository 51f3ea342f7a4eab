// Stand-in for the maker's task dialogs: nothing is shown; each dialog is traced and answered with its cancel/default choice at once.
using System.Diagnostics;
using AudialsComponents.Common;

namespace BelsaTra.Utils
{
    [System.Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        OK = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32,
        OKCancel = OK | Cancel,
        YesNo = Yes | No,
    }

    public enum TaskDialogIcon
    {
        None,
        Information,
        Info = Information,
        Warning,
        Error,
        ShieldBlueBar,
    }

    public enum TaskDialogSimpleResult
    {
        None,
        OK,
        Yes,
        No,
        Cancel,
        Retry,
        Close,
    }

    public enum TaskDialogNotificationType
    {
        Created,
        Destroyed,
    }

    /// <summary>
    /// An open dialog, as handed to the callback.
    /// </summary>
    public interface IActiveTaskDialog
    {
        void SetMainInstruction(string mainInstruction);
    }

    public class TaskDialogNotificationArgs
    {
        public TaskDialogNotificationType Notification { get; set; }

        public IActiveTaskDialog Dialog { get; set; }
    }

    public class TaskDialogCallbackResult
    {
    }

    public delegate TaskDialogCallbackResult TaskDialogCallback(TaskDialogNotificationArgs e);

    public class TaskDialogOptions
    {
        /// <summary>
        /// A new set of options with nothing set.
        /// </summary>
        public static TaskDialogOptions Default => new TaskDialogOptions();

        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public string Content { get; set; }
        public TaskDialogIcon MainIcon { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }

        /// <summary>
        /// Large buttons, answered by index in CommandButtonResult.
        /// </summary>
        public string[] CommandButtons { get; set; }

        /// <summary>
        /// Buttons with own texts, answered by index in CustomButtonResult.
        /// </summary>
        public string[] CustomButtons { get; set; }

        public string VerificationText { get; set; }

        /// <summary>
        /// Told when the dialog is created and when it is destroyed.
        /// </summary>
        public TaskDialogCallback Callback { get; set; }
    }

    public class TaskDialogResult
    {
        public TaskDialogSimpleResult Result { get; set; }

        /// <summary>
        /// Index of the chosen command button, null when none was chosen.
        /// </summary>
        public int? CommandButtonResult { get; set; }

        /// <summary>
        /// Index of the chosen custom button, null when none was chosen.
        /// </summary>
        public int? CustomButtonResult { get; set; }

        public bool? VerificationChecked { get; set; }
    }

    public static class TaskDialog
    {
        /// <summary>
        /// Shows nothing: the dialog is traced, its callback sees it created and destroyed, and
        /// the answer is Cancel when offered, else No, Close or OK. No command or custom button is
        /// chosen and the verification box stays unchecked.
        /// </summary>
        public static TaskDialogResult Show(TaskDialogOptions options, object owner = null)
        {
            Trace.WriteLine($"TaskDialog (not shown): {options.Title} | {options.MainInstruction} | {options.Content}");
            if (options.Callback != null)
            {
                var dialog = new SilentDialog();
                options.Callback(new TaskDialogNotificationArgs { Notification = TaskDialogNotificationType.Created, Dialog = dialog });
                options.Callback(new TaskDialogNotificationArgs { Notification = TaskDialogNotificationType.Destroyed, Dialog = dialog });
            }
            return new TaskDialogResult
            {
                Result = GetDefaultAnswer(options.CommonButtons),
                VerificationChecked = false,
            };
        }

        public static TaskDialogSimpleResult Show(MainInstructionAndContent text, TaskDialogCommonButtons buttons, TaskDialogIcon icon)
        {
            return Show(new TaskDialogOptions
            {
                MainInstruction = text.MainInstruction,
                Content = text.Content,
                CommonButtons = buttons,
                MainIcon = icon,
            }).Result;
        }

        public static TaskDialogSimpleResult ShowMessage(string text, TaskDialogCommonButtons buttons = TaskDialogCommonButtons.OK)
        {
            return Show(new TaskDialogOptions { Content = text, CommonButtons = buttons }).Result;
        }

        public static TaskDialogSimpleResult ShowMessage(string text, string title, TaskDialogCommonButtons buttons = TaskDialogCommonButtons.OK, TaskDialogIcon icon = TaskDialogIcon.None)
        {
            return Show(new TaskDialogOptions { Content = text, Title = title, CommonButtons = buttons, MainIcon = icon }).Result;
        }

        /// <summary>
        /// The answer of a dialog closed without a choice: Cancel when offered, else the safe or
        /// only button; Cancel when there are no common buttons at all.
        /// </summary>
        private static TaskDialogSimpleResult GetDefaultAnswer(TaskDialogCommonButtons buttons)
        {
            if (buttons.HasFlag(TaskDialogCommonButtons.Cancel) || buttons == TaskDialogCommonButtons.None)
            {
                return TaskDialogSimpleResult.Cancel;
            }
            if (buttons.HasFlag(TaskDialogCommonButtons.No))
            {
                return TaskDialogSimpleResult.No;
            }
            if (buttons.HasFlag(TaskDialogCommonButtons.Close))
            {
                return TaskDialogSimpleResult.Close;
            }
            if (buttons.HasFlag(TaskDialogCommonButtons.OK))
            {
                return TaskDialogSimpleResult.OK;
            }
            return buttons.HasFlag(TaskDialogCommonButtons.Retry) ? TaskDialogSimpleResult.Retry : TaskDialogSimpleResult.Yes;
        }

        private class SilentDialog : IActiveTaskDialog
        {
            public void SetMainInstruction(string mainInstruction)
            {
                Trace.WriteLine($"TaskDialog (not shown): {mainInstruction}");
            }
        }
    }
}
