namespace FileSureCommon
{
    public static class LogDisplay
    {
        /// <summary>
        /// The IRP major function numbers stored in the majorFunction column.
        /// </summary>
        public enum OP_IRPS
        {
            IRP_MJ_CREATE = 0,
            IRP_MJ_SET_INFORMATION = 6,
            IRP_MJ_SET_SECURITY = 21
        }
    }
}
