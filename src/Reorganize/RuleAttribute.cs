/*
 * Turns one named file attribute into text for a rule. The attribute is looked up by Name on first
 * use. Changes to the string format or fallback value are broadcast with this object as the
 * message through the MVVM Light default messenger. Validation runs lazily when ErrorMessage is
 * read and is cached until StringFormat changes.
 */
using ManagedInterfaces;
using MediaManager.Model;
using MediaManager.Utils;
using BelsaTra.Utils;
using System;


namespace MediaManager.Reorganize
{
    public class RuleAttribute : BindableObject, IRuleAttribute
    {
        #region Private Fields

        private FileAttribute fileAttribute;
        private string stringFormat;
        private string fallbackValue;
        private bool wasValidated;
        private string errorMessage;

        #endregion //Private Fields

        #region Construction

        public RuleAttribute() {
        }

        public RuleAttribute(string alias, string fallbackValue = null, string stringFormat = null, string name = null)
        {
            // The name defaults to the alias when none is given.
            name = name ?? alias;

            Name = name;
            Alias = alias;
            this.stringFormat = stringFormat;
            this.fallbackValue = fallbackValue;
        }

        #endregion //Construction

        #region Properties

        /// <summary>
        /// A failed lookup leaves the field null, so it is looked up again on the next access.
        /// </summary>
        public FileAttribute FileAttribute => fileAttribute ?? (fileAttribute = FileAttribute.GetFileAttribute(Name));

        public string Name { get; set; }

        public string Alias { get; set; }

        public string StringFormat
        {
            get
            {
                return stringFormat;
            }
            set
            {
                if (SetAndNotify(ref stringFormat, value, nameof(StringFormat)))
                {
                    // Clearing the flag makes the next ErrorMessage read validate again with the
                    // new format.
                    wasValidated = false;
                    Notify(nameof(IsValid));
                    Notify(nameof(ErrorMessage));
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(this);
                }
            }
        }

        public string FallbackValue
        {
            get
            {
                return fallbackValue;
            }
            set
            {
                if (SetAndNotify(ref fallbackValue, value, nameof(FallbackValue)))
                {
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(this);
                }
            }
        }


        public bool IsValid => string.IsNullOrEmpty(ErrorMessage);

        public string ErrorMessage
        {
            get
            {
                Validate();

                return errorMessage;
            }
            private set
            {
                SetAndNotify(ref errorMessage, value, nameof(ErrorMessage), nameof(IsValid));
            }
        }
        #endregion //Properties

        #region Methods

        /// <summary>
        /// Runs at most once until the format changes. An exception becomes the error message, so
        /// the attribute then reads as invalid.
        /// </summary>
        internal void Validate()
        {
            if (wasValidated)
            {
                return;
            }

            wasValidated = true;

            try
            {
                ErrorMessage = OnGetErrorMessage();
            }
            catch (Exception e)
            {
                LogHelper.Error("RuleAttribute.Validate", e);
                ErrorMessage = e.Message;
            }
        }

        private string OnGetErrorMessage()
        {
            if (FileAttribute == null)
            {
                return string.Format(GUIUtils.GetStringResource("RuleEditor_Error_AttributeNotFound_StringFormat"), Alias);
            }

            // An unknown attribute is reported before this point. An empty format is valid and
            // means the value's plain text is used.
            if (string.IsNullOrEmpty(StringFormat))
            {
                return null;
            }

            FileAttribute.CheckStringFormat(StringFormat, out string errorMessage);
            return errorMessage;
        }

        public string GetText(FileBase file)
        {
            string result;
            object value = FileAttribute.GetValue(file);

            // A value equal to the attribute's default uses FallbackValue, even when a format is
            // set. A format that yields null also falls back.
            if (Equals(value, FileAttribute.DefaultValue))
            {
                result = FallbackValue;
            }
            else if (!string.IsNullOrEmpty(StringFormat))
            {
                result = FileAttribute.Format(StringFormat, value) ?? FallbackValue;
            }
            else
            {
                result = value.ToString();
            }

            return result.AssureValidName();
        }

        #endregion // Methods
    }
}
