namespace Primary.ViewModels
{
    /// <summary>
    /// Flags of the re-weighing scan's InputType: which columns a scanned number is matched
    /// against (the default 3 matches both numbers), and whether the chosen client limits the match.
    /// </summary>
    public enum InputTypeEnum
    {
        WAYBILLNUMBER = 1,
        TRANSFERNUMBER = 2,
        CLIENTID = 4
    }
}
