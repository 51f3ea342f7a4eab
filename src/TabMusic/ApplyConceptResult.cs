using MediaManager.ViewModel;

namespace MediaManager.TabMusic
{
    /// <summary>
    /// structure keeping result of ApplyConcept routine
    /// </summary>
    public struct ApplyConceptResult
    {
        /// <summary>
        /// A default struct has every flag false and a null message, and that state serves as the
        /// invalid result.
        /// </summary>
        private static readonly ApplyConceptResult invalidResult = new ApplyConceptResult();
        /// <summary>
        /// A struct, so every read returns a copy. Changing a flag on that copy leaves this shared
        /// value unchanged.
        /// </summary>
        public static ApplyConceptResult ValidResult { get; } = new ApplyConceptResult() { IsValid = true };

        /// <summary>
        /// invalid result
        /// </summary>
        public static ApplyConceptResult InvalidResult
        {
            get { return invalidResult; }
        }

		/// <summary>
		/// if the value is valid, and the concept is applied
		/// </summary>
		public bool IsValid { get; set; }


        /// <summary>
        /// the value is valid, and there are no further modifications of devices and grids
        /// </summary>
        public bool IsReallyValid
        {
            // True only when valid and no follow-up action is requested: no genre column, no
            // filter hiding and no device switch.
            get { return IsValid && !IsGenreColumnRequested && !HideFilterRequested && DeviceToChange == null; }
        }

        /// <summary>
        /// shows if Genre column requested
        /// </summary>
        public bool IsGenreColumnRequested { get; set; }


		/// <summary>
		/// <c>true</c> if you wish to hide filter here.
		/// </summary>
		public bool HideFilterRequested { get; set; }

        /// <summary>
        /// a device to change to automatically
        /// </summary>
        public DeviceVm DeviceToChange { get; set; }

        /// <summary>
        /// a message in case invalid
        /// </summary>
        public string InvalidMessage { get; set; }

        /// <summary>
        /// returns <see cref="ApplyConceptResult.ValidResult"/> or <see cref="ApplyConceptResult.InvalidResult"/>
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static ApplyConceptResult FromResult(bool result)
        {
            // Both results carry no message or device. Set InvalidMessage on the returned copy
            // when it is needed.
            return result ? ValidResult : InvalidResult;
        }
    }
}
