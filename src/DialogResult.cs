namespace Predestination
{
    /// <summary>
    /// What a dialog or tooltip window answered.
    /// </summary>
    public enum DialogResult
    {
        NONE,
        CLOSE,
        CONFIRM,
        CANCEL,
        DECLINE
    }
}
