namespace FileSureCommon
{
    public static class CreateRedirectDB
    {
        /// <summary>
        /// Bits of the operationContext column.
        /// </summary>
        public enum CreateContext
        {
            MOVE_OPERATION = 1
        }
    }
}
