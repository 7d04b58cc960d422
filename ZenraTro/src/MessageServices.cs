namespace ZenraTro
{
    /// <summary>
    /// Message keys that pages subscribe to and send.
    /// </summary>
    public static class MessageServices
    {
        public const string FocusCommentsTextBox = "FocusCommentsTextBox";

        public const string DefaultToolbarTitleMessage = "DefaultToolbarTitleMessage";
    }
}
