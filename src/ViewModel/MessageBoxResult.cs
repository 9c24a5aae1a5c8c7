namespace NationalInstruments.WebConfiguration.ViewModel
{
    /// <summary> Identifies the option a user selected in a message box. </summary>
    public enum MessageBoxResult
    {
        /// <summary> User selected Yes option </summary>
        Yes = 0,
        /// <summary> User selected No option </summary>
        No = 1,
        /// <summary> User selected Cancel option </summary>
        Cancel = 2,
    }
}
