/*
 * A fixed piece of text in a rule, returned unchanged for every file and always valid. Each change
 * to the text or to an optional flag is sent through the MVVM Light default messenger with this
 * object as the message. A "?" at the start or end of the given text marks that side as optional.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using ManagedInterfaces;
using MediaManager.Model;


namespace MediaManager.Reorganize
{
    public class TextOnlyAttribute : BindableObject, IRuleAttribute
    {
        #region Private fields

        private string text;
        private bool isOptionalStart;
        private bool isOptionalEnd;

        #endregion //Private fields

        #region Construction
        public TextOnlyAttribute(string plainText)
        {
            IsOptionalStart = plainText.StartsWith("?");
            IsOptionalEnd = plainText.EndsWith("?");
            // Trim removes every leading and trailing "?". For example, "?- ?" gives the text "- "
            // with both optional flags set.
            plainText = plainText.Trim('?');

            Text = plainText;
        }
        #endregion //Construction

        #region Properties

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                if (SetAndNotify(ref text, value, nameof(Text)))
                {
                    Messenger.Default.Send(this);
                }
            }
        }

        public bool IsOptionalStart
        {
            get
            {
                return isOptionalStart;
            }
            set
            {
                if (SetAndNotify(ref isOptionalStart, value, nameof(IsOptionalStart)))
                {
                    Messenger.Default.Send(this);
                }
            }
        }

        public bool IsOptionalEnd
        {
            get
            {
                return isOptionalEnd;
            }
            set
            {
                if (SetAndNotify(ref isOptionalEnd, value, nameof(IsOptionalEnd)))
                {
                    Messenger.Default.Send(this);
                }
            }
        }

        public bool IsValid => true;

        public string ErrorMessage => null;
        #endregion //Properties

        #region Methods

        public string GetText(FileBase file) => Text;

        #endregion
    }
}
