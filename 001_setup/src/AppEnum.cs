namespace VelsaZo
{
    public enum InstallerTypeEnum
    {
        First,
        Update
    }

    /// <summary>
    /// Enumeration of operation state after wizard exited.
    /// </summary>
    public enum WizardResult
    {
        Finished,
        /// <summary>
        /// Returned when the user confirms quitting from the welcome page.
        /// </summary>
        Canceled
    }
}
