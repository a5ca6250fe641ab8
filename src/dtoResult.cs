namespace FileSureCommon
{
    /// <summary>
    /// JSON body exchanged with the local cloud agent: the request names its command in String1,
    /// and the answer says whether it worked.
    /// </summary>
    public class dtoResult
    {
        public string String1 { get; set; }
        public bool Success { get; set; }
    }
}
