namespace PrivoRia.Menu
{
    /// <summary>
    /// The send state of one item of a desktop mail merge.
    /// </summary>
    public enum DesktopMailMergeStatus
    {
        WaitingForSend,
        Sent
    }
}
