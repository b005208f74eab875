namespace Primary.Models.Variable
{
    /// <summary>
    /// Flags of the inbound scan's InputType: which columns a scanned number is matched against
    /// (the default 3 matches both numbers), and whether the chosen client limits the match.
    /// </summary>
    public enum EnmInputType
    {
        MailNum = 1,
        WayBillNum = 2,
        Client = 4
    }
}
